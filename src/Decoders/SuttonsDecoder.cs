/*
 * Turns the HTML of a used-car dealer's search results and vehicle pages into Item objects, and
 * builds that dealer's search URL from filter strings. GetCarUrlFromSearch assembles the query,
 * GetCarFoundCount reads the total count from the results page, ExtractCarsAsync cuts the same
 * page into per-card chunks and fills one Item per card, and ExtractItem adds detail-page fields
 * to an Item it is handed. Nearly every value is found by locating fixed HTML marker strings, so a
 * markup change leaves fields empty or zero. Results live in the static items list, which each
 * ExtractCarsAsync call clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using EvvoDex.Models;
using Xamarin.Forms;
using System.Linq;
using Plugin.Settings.Abstractions;
using Plugin.Settings;


namespace EvvoDex
{
    class SuttonsDecoder
    {
        static string _quaryUrl = "";
        static bool isFast = false;
        /// <summary>
        /// Shared by every instance; ExtractCarsAsync clears it and returns this same list, so a
        /// list obtained from an earlier call is emptied and refilled by the next one.
        /// </summary>
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// ExtractCarsAsync splits the results page on this marker; piece 0, the text before the
        /// first occurrence, is skipped and each later piece runs up to the next occurrence.
        /// </summary>
        const string carsSeperatorString = "card__footer";
        const string locationSperatorString = "/suburb-";
        const string locationStartString = "located at: <span>";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "Year</span> ";
        const string priceString = "card__price\">$";
        const string bodyString = "body='";
        const string colorString = "colour\" value=";
        const string odometerStartString = "list__text\">";
        const string odometerEndString = " kms</p>";
        const string urlString = "card--clickable\" href=\"";
        const string urlStartString = "https://www.suttons.com.au";
        const string imageString = "data-background-image=\"";
        const string fuelString = "Fuel Type</span> ";
        const string titleStartString = "<div class=\"card__title\">";
        const string titleEndString = "</div>";
        const string transString = "Transmission</span> ";

        /// <summary>
        /// The count is the number between " of " and " results" after this marker, e.g. Viewing 1
        /// - 12 of 345 results gives 345; the marker includes a newline, so the page text must
        /// match it exactly.
        /// </summary>
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";

        /// <summary>
        /// ExtractItem splits the detail page on this tag and ignores the first three pieces.
        /// </summary>
        const string itemImagesSeprator = "<img src=";
        const string itemTitle = "<title>";
        const string itemKm = "Kilometres:<!--F/--></span><!--F/--><!--F/--><!--F/--></div></div></div><div class=ux-labels-values__values><div class=ux-labels-values__values-content><!--F#f_7--><!--F#f_8--><div><!--F#0--><!--F#f_1--><!--F#1[0]--><span><!--F#f_5[0]-->";
        const string itemFuel = "<th>Fuel Type</th>";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        /// <summary>
        /// Serves both as the search start inside each image piece and as the prefix put back on,
        /// because ExtractKeyword returns only the text after the keyword.
        /// </summary>
        const string itemImageUrl = "https";

        /// <summary>
        /// Returns the text after keyword, skipping one extra character (the opening quote after
        /// value=), up to the next double quote, then cuts at the first '?' to drop a query string.
        /// Example: make" value="Sedan"... with keyword make" value= gives Sedan. A missing
        /// keyword, or one at position 0, gives an empty string.
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            var output = "";
            var index = 0;
            var endIndex = 0;
                index = data.IndexOf(keyword);
           
            if (index > 0)
            {
                output = data.Substring(index + keyword.Length + 1);
                
                endIndex = output.IndexOf("\"");
                if (endIndex > 0)
                {
                    output = output.Substring(0, endIndex);
                }
            }
            endIndex = output.IndexOf("?");
            if (endIndex > 0)
            {
                output = output.Substring(0, endIndex);
            }

            return output;
        }

        /// <summary>
        /// Takes the text after keyword up to the next '&lt;' and keeps only its first
        /// space-separated word, so Badge&lt;/span&gt; GT Line&lt; gives GT. If the keyword is
        /// found but no '&lt;' follows at a positive offset, the result is UNKNOWN; if the keyword
        /// is absent the result is empty.
        /// </summary>
        string CarGetBadge(string data, string keyword)
        {
            var output = "";
            var index = 0;
            var endIndex = 0;
            index = data.IndexOf(keyword);
           
            if (index > 0)
            {
                output = data.Substring(index + keyword.Length);
                endIndex = output.IndexOf("<");
                if (endIndex > 0)
                {
                    output = output.Substring(0, endIndex);
                }
                else
                {
                    //return badge code
                    return "UNKNOWN";
                }
            }
            var spaceArray = output.Split(' ');
            if (spaceArray.Count() > 1)
            {
                output = spaceArray[0];
            }
            return output;
        }

        /// <summary>
        /// Lowercases the whole string before raising the first character, so sEDAN becomes Sedan;
        /// null or empty gives an empty string.
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLower();
            char[] letters = s.ToCharArray();
            letters[0] = char.ToUpper(letters[0]);
            return new string(letters);
        }


        /// <summary>
        /// Order matters: GetState treats each entry containing an upper-case state code as the
        /// start of a group, and every branch name after it, up to the next such entry, belongs to
        /// that state.
        /// </summary>
        string[] branches = new string[] { "NSW",
            "Alto Artarmon",
            "Mosman",
            "Parramatta",
            "Sydney",
            "Alessi",

            "Bellbowrie",
            "Wollongong",
                "Newcastle",
                "Five Dock",
                "Orange",
                "Alto Central Coast",
                "Sutherland",
                "Alto Pennant Hills",
                "Wagga",
                "New England",
                "Alto Macarthur",

            "NT",
           "Darwin",

            "VIC",
           "Penfold Burwood",
                "Doncaster",
                "Melbourne",
                "Brighton","Geelong",
                "Richmond",
                "Mornington",
                "Barry Bourke",
                "Bendigo",
                "Ballarat",
                "Shepparton",
                "Waverley",

            "QLD",
           "Brisbane",
                "Sunshine Coast",
                "Gold Coast",
                "Townsville",
                "Cairns",
                "Indooroopilly",
                "Toowoomba",
                "South Brisbane",

           "TAS",

           "Launceston",
                "Hobart",

            "WA",
           "Perth",

            "SA",
            "Solitaire"};

        /// <summary>
        /// Walks branches in order, remembering the last state code seen, and returns it when an
        /// entry equals branch ignoring case; e.g. Darwin follows NT, so it gives NT. A state code
        /// passed directly matches its own entry and returns itself. No match gives an empty
        /// string.
        /// </summary>
        string GetState(string branch)
        {
            var states = new string[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            string state = "";

            // Removes the listed fragments first, so a name such as Mosman Preowned matches the
            // Mosman entry.
            branch = branch.Replace("Centre ", string.Empty).Replace("Audi ", string.Empty).Replace(" Preowned", string.Empty);

            for (int i = 0; i < branches.Length; i++)
            {
                for (int j = 0; j < states.Length; j++)
                {
                    if (branches[i].Contains(states[j]))
                    {
                        state = states[j];
                    }
                }

                if (branches[i].ToLower() == branch.ToLower())
                {
                    return state;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the results URL from filter strings. Price and km maxima default to 100000 and
        /// 200000 and the year maximum to the current year when left empty; a supplied maximum that
        /// fails to parse becomes 0. Minima are inserted as cleaned text: $ and commas are removed
        /// from prices, commas and " km" from distances, so $25,000 becomes 25000.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model,
                                                 string badge, string kmMin, string kmMax, string location, string category,
                                                 string body, string priceMin, string priceMax, string trans, string seats, string keyword,int page = 0)
        {
            var parsed = 0;
            var priceIntMax = 100000;

            var yearIntMax = DateTime.Now.Year;
            var kmIntMax = 200000;

            var makeUrl = "";
            var seatsUrl = "";
            var bodyUrl = "";
            var transUrl = "";

            if (priceMin != "" && priceMin != null)
            {
                parsed = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out parsed);
            }

            if (priceMax != "" && priceMax != null)
            {
                parsed = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out parsed);

                priceIntMax = parsed;
            }

            if (yearMin != "" && yearMin != null)
            {
                parsed = 0;
                Int32.TryParse(yearMin, out parsed);
            }

            if (yearMax != "" && yearMax != null)
            {
                parsed = 0;
                Int32.TryParse(yearMax, out parsed);

                yearIntMax = parsed;
            }

            if (kmMin != "" && kmMin != null)
            {
                parsed = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out parsed);
            }

            if (kmMax != "" && kmMax != null)
            {
                parsed = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out parsed);

                kmIntMax = parsed;
            }

            // The three make checks run in order and each overwrites makeUrl, so only the most
            // complete combination is sent; a badge is used only when make and model are both
            // present.
            if (make != "" && make != null)
            {
                makeUrl = "&makes=" + make;
            }

            if (make != "" && make != null && model != "" && model != null)
            {
                makeUrl = "&makes=" + make + "," + model;
            }

            if (make != "" && make != null && model != "" && model != null && badge != "" && badge != null)
            {
                makeUrl = "&makes=" + make + "," + model + "&fullVehicleDescription=" + badge;
            }

            if (body != "" && body != null)
            {
                bodyUrl = "&bodyType=" + body;
            }

            if (trans != "" && trans != null)
            {
                transUrl = "&transmission=" + trans;
            }

            if(seats != "" && seats != null)
            {
                // One seat count is sent as a range whose two ends are equal, e.g. 5 becomes 5,5.
                seatsUrl = "&seats=" + seats + "," + seats;
            }

            if(keyword != "" && keyword != null)
            {
                keyword = "&fullVehicleDescription=" + keyword;
            }

            // Each range is written as min,max; an empty minimum leaves the left side blank, e.g.
            // odometer=,200000.
            return "https://www.suttons.com.au/inventory/cars?sort=displayPrice;asc" + makeUrl + bodyUrl + transUrl + seatsUrl + "&displayPrice=" + priceMin + "," + priceIntMax.ToString() + "&odometer=" + kmMin + "," + kmIntMax.ToString() + "&vehicleYear=" + yearMin + "," + yearIntMax.ToString() + keyword;
        }

        /// <summary>
        /// Returns 0 when any marker is missing or when the text between them is not a plain
        /// integer, which includes a count written with a thousands separator.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            var index = 0;
            var endIndex = 0;
            var data = "";
            var result = 0;

            index = html.IndexOf(carCountString);

            if (index > 0)
            {
                data = html.Substring(index + carCountString.Length);
                index = data.IndexOf(carCountStartString);
                if (index > 0)
                {
                    data = data.Substring(index + carCountStartString.Length);
                    endIndex = data.IndexOf(carCountEndString);

                    if (endIndex > 0)
                    {
                        data = data.Substring(0, endIndex);
                        Int32.TryParse(data, out result);
                        return result;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the text strictly between the first keyword and the next endKeyword after it,
        /// e.g. keyword &lt;b&gt; and end &lt; on x&lt;b&gt;12&lt;/b&gt; give 12. An empty string
        /// results when the keyword is absent or at position 0, when endKeyword is absent, or when
        /// endKeyword follows the keyword immediately.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            var output = "";
            var index = 0;
            var endIndex = 0;
            index = data.IndexOf(keyword);
            if (index > 0)
            {
                output = data.Substring(index + keyword.Length);
                endIndex = output.IndexOf(endKeyword);
                if (endIndex > 0)
                {
                    output = output.Substring(0, endIndex);
                    return output;
                }
            }
            return "";
        }


        /// <summary>
        /// Adds detail-page fields to the Item passed in and returns that same object, so the
        /// caller's Item is changed; its Images list must already exist. Description is the page
        /// title up to '|' with Used removed and hyphens turned into spaces.
        /// </summary>
        public static Item ExtractItem(string html, string url,Item itemIn)
        {
            var output = "";

            Item item = itemIn;
            item.Site = "Suttons";

            output = ExtractKeyword(html, itemKm, "<");
            item.Km = output;
            output = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.FuelType = output;
            output = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            item.Comments = output;
            output = ExtractKeyword(html, itemTitle, "|").Replace("Used ", string.Empty).Replace("-", " ");
            item.Description = output;
            var images = html.Split(new[] { itemImagesSeprator }, StringSplitOptions.None);

            // With three or fewer pieces there are no image tags beyond the skipped ones, so the
            // listing image already stored in Image is used instead.
            if (images.Length <= 3)
            {
                var img = new ImageItem();
                img.Source = item.Image;
                item.Images.Add(img);
            }

            // Each piece yields https plus the text after its first https up to a quote; a source
            // already in Images, including ones added before this call, is not added again.
            for (int i = 3; i < images.Length; i++)
            {
                var img = new ImageItem();
                img.Source = itemImageUrl + ExtractKeyword(images[i], itemImageUrl, "\"");
                bool skip = false;

                foreach (var dupe in item.Images)
                {
                    if (dupe.Source == img.Source)
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    item.Images.Add(img);
                }
            }
            return item;
        }



        /// <summary>
        /// Builds one Item per card chunk from the price, odometer, link, image, title and
        /// transmission markers, and returns the static items list after clearing and refilling it.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            var cars = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            var stringSplit = new[] { "" };
            var data = "";
            var parsed = 0;
            var endIndex = 0;
            items.Clear();

            for (int i = 1; i < cars.Length; i++)
            {
                Item item = new Item();
                item.Site = "Suttons";
                item.Catagory = "Dealer";

                data = cars[i];
                item.Location = "NSW";

                // Price is the text between the price marker and </span> with commas removed, e.g.
                // 24,990 becomes 24990; a missing or unparseable price leaves parsed at 0 and is
                // stored as -1.
                Int32.TryParse(ExtractKeyword(data, priceString, "</span>").Replace(",", string.Empty), out parsed);
                if (parsed == 0)
                {
                    item.PriceInt = -1;
                }
                else
                {
                    item.PriceInt = parsed;
                }

                // The odometer is read from list__text"> to " kms</p>" inside a window starting 50
                // characters before the end marker, so an earlier list__text element in the card
                // is not picked up; the end marker must sit at least 50 characters into the chunk
                // or Substring throws.
                endIndex = data.IndexOf(odometerEndString);

                if (endIndex > 0)
                {
                    Int32.TryParse(ExtractKeyword(data.Substring(endIndex - 50), odometerStartString, odometerEndString).Replace(",", string.Empty), out parsed);
                    item.KmInt = parsed;
                }

                item.Url = urlStartString + ExtractKeyword(data, urlString, "\"");
                item.Image = ExtractKeyword(data, imageString, "\"");

                item.Source = "sites/suttons.png";


                // Double spaces and newlines are removed and the title split on single spaces;
                // with at least three words, a leading number becomes YearInt and the next words
                // become Make, Model and, if present, Badge, e.g. 2019 Make Model GT. Without a
                // leading number, Make is the first word.
                stringSplit = ExtractKeyword(data, titleStartString, titleEndString).Replace("  ", string.Empty).Replace("\n", string.Empty).Split(new[] { " "}, StringSplitOptions.None);

                if (stringSplit.Length >= 3)
                {
                    var arrayIndex = 0;
                    Int32.TryParse(stringSplit[arrayIndex], out parsed);
                    if (parsed != 0)
                    {
                        item.YearInt = parsed;
                        arrayIndex++;
                    }
                    item.Make = stringSplit[arrayIndex++];
                    item.Model = stringSplit[arrayIndex++];
                    item.Badge = arrayIndex < stringSplit.Length ? stringSplit[arrayIndex] : string.Empty;
                }
                              


                // Transmission is taken from either word anywhere in the chunk; Automatic is
                // tested first, and when neither appears the field keeps its prior value.
                if (data.Contains("Automatic"))
                {
                    item.Transmission = "Automatic";
                }
                else if (data.Contains("Manual"))
                {
                    item.Transmission = "Manual";
                }

                item.Id = "-1";

                // A Model or Badge longer than 20 characters drops the card.
                if (item.Badge.Length > 20 || item.Model.Length > 20)
                {
                    //not a real vehicle
                    continue;
                }
                // Cards whose YearInt is still -1 are dropped, and adding stops once the list
                // holds 13 items, since the check allows a count of 12 before adding.
                if (item.YearInt != -1 && items.Count <= 12)
                {
                    items.Add(item);
                }
            }

            return items;
        }

    }
}
