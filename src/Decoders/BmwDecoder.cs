/*
 * Scrapes a single-brand used-car site into Item objects and builds its query-string search URLs.
 * GetCarUrlFromSearch returns "" for any other make. ExtractCarsAsync splits a results page on
 * card headings into summary Items. ExtractItem fills detail fields from one car's page, and
 * GetItemFoundCount reads the total result count. As in the other decoder, parsing is fixed-marker
 * substring search, and the static items list is shared and cleared on each ExtractCarsAsync call.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoDex
{
    class BmwDecoder
    {
        /// <summary>
        /// Split marker for result cards. Each segment after the first starts just inside one
        /// card's heading tag.
        /// </summary>
        const string carsSeperatorString = "<h2 title";
        const string locationSperatorString = "/suburb-";
        const string locationStartString = "located at: <span>";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "Year</span> ";
        const string priceString = "t-large\">$";
        const string bodyString = "body='";
        const string colorString = "colour\" value=";
        /// <summary>
        /// The odometer has no own label in a card, so it is read as the text between the end of
        /// the fuel-economy item and "KM&lt;/li&gt;".
        /// </summary>
        const string odometerStartString = "L/100km</li>";
        const string odometerEndString = "KM</li>";
        const string urlString = "\"><a href=\"";
        const string urlStartString = "https://www.suttons.com.au";
        const string imageString = "<img class=\"lazy\" data-src=\"";
        const string fuelString = "Fuel Type</span> ";
        const string titleStartString = "\"";
        const string titleEndString = "\">";
        const string transString = "Transmission</span> ";
        /// <summary>
        /// The count marker includes a newline, so it matches only when the counter text starts on
        /// the next line.
        /// </summary>
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";

        /// <summary>
        /// Splits a detail page into gallery slides. Each slide after the first supplies one image
        /// URL.
        /// </summary>
        const string itemImagesSeprator = "</div><div class=\"embla__slide\">";
        const string itemTitle = "<title>";
        const string itemKm = "<li><b>Odometer</b> <span>";
        const string itemFuel = "<li><b>Fuel Type</b> <span>";
        const string itemTrans = "<li><b>Transmission</b> <span>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        const string itemImageUrl = "https";

        /// <summary>
        /// Skips one character after the keyword, such as an opening quote, reads to the next
        /// quote, and then cuts at the first "?". For example, "value=" followed by "X5?y" and a
        /// quote gives "X5". It returns "" when the keyword is missing or starts the text.
        /// </summary>
        private string ItemGetItem(string data, string keyword)
        {
            string value = "";
            int i = 0;
            int j = 0;

            // LOCATION
            i = data.IndexOf(keyword);
            if (i > 0)
            {
                value = data.Substring(i + keyword.Length + 1);
                j = value.IndexOf("\"");
                if (j > 0)
                {
                    value = value.Substring(0, j);
                }
            }
            j = value.IndexOf("?");
            if (j > 0)
            {
                value = value.Substring(0, j);
            }
            return value;
        }

        /// <summary>
        /// Takes the text after the keyword up to the next "&lt;" and keeps only its first word. It
        /// returns "UNKNOWN" when no "&lt;" follows, and "" when the keyword is missing or starts
        /// the text.
        /// </summary>
        private string ItemGetBadge(string data, string keyword)
        {
            string value = "";
            int i = 0;
            int j = 0;

            // LOCATION
            i = data.IndexOf(keyword);
            if (i > 0)
            {
                value = data.Substring(i + keyword.Length);
                j = value.IndexOf("<");
                if (j > 0)
                {
                    value = value.Substring(0, j);
                }
                else
                {
                    return "UNKNOWN";
                }
            }

            string[] words = value.Split(' ');

            if (words.Count() > 1)
            {
                value = words[0];
            }

            return value;
        }

        /// <summary>
        /// Lowercases the whole string before raising the first character, so "hELLO World" becomes
        /// "Hello world". Null or empty input gives an empty string.
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (String.IsNullOrEmpty(s))
                return String.Empty;

            s = s.ToLower();
            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);

            return new String(a);
        }


        /// <summary>
        /// Each state code is followed by that state's branch names. GetState depends on this order
        /// to map a branch to the code listed before it.
        /// </summary>
        string[] branches = new string[]
        {
            "NSW",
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
            "Brighton",
            "Geelong",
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
            "Solitaire"
        };

        /// <summary>
        /// Walks branches in order, remembering the last entry that contains a state code. When an
        /// entry matches the branch name case-insensitively, it returns the remembered code. For
        /// example, "Centre Darwin" is stripped to "Darwin", which follows "NT", so the result is
        /// NT. An unknown branch returns "".
        /// </summary>
        private string GetState(string branch)
        {
            string[] states = new string[]
            {
                "NSW",
                "VIC",
                "QLD",
                "WA",
                "NT", "SA", "ACT", "TAS"
            };
            string state = "";

            // Strip prefixes and suffixes such as "Centre ", "Audi " and " Preowned"
            branch = branch.Replace("Centre ", "").Replace("Audi ", "").Replace(" Preowned", "");


            for(int i = 0; i < branches.Length; i++)
            {
                for(int j = 0; j < states.Length; j++)
                {
                    if(branches[i].Contains(states[j]))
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

        static string _quaryUrl = "";
        static bool isFast = false;
        /// <summary>
        /// Shared result list, cleared by ExtractCarsAsync and returned as the same object.
        /// </summary>
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// Builds a search URL whose query string starts with the keywords. Each non-empty numeric
        /// filter is then appended as an "&amp;name=value" pair using its parsed integer, so text
        /// that fails to parse is sent as 0.
        /// </summary>
        public static string GetCarUrlFromSearch(   string yearMin,
                                                    string yearMax,
                                                    string make,
                                                    string model,
                                                    string badge,
                                                    string kmMin,
                                                    string kmMax,
                                                    string location,
                                                    string category,          // Private or Dealer
                                                    string body,
                                                    string priceMin,
                                                    string priceMax,
                                                    string trans,
                                                    string seats,
                                                    string keyword,
                                                    int page = 0)
        {
            string url = "";

            Int32 intValue = 0;

            // Any make other than the one compared here, except an empty one, stops the search for
            // this site.
            if (make.ToLower() != "bmw" && make != "")
            {
                return "";
            }

            // QUERY
            if (priceMin != "" && priceMin != null)
            {
                intValue = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out intValue);
                url += "&priceMin=" + intValue.ToString();
            }

            if (priceMax != "" && priceMax != null)
            {
                intValue = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out intValue);
                url += "&priceMax=" + intValue.ToString();
            }

            if (yearMin != "" && yearMin != null)
            {
                intValue = 0;
                Int32.TryParse(yearMin, out intValue);
                url += "&yearMin=" + intValue.ToString();
            }

            if (yearMax != "" && yearMax != null)
            {
                intValue = 0;
                Int32.TryParse(yearMax, out intValue);
                url += "&yearMax=" + intValue.ToString();
            }

            if (kmMin != "" && kmMin != null)
            {
                intValue = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out intValue);
                url += "&kmMin=" + intValue.ToString();
            }

            if (kmMax != "" && kmMax != null)
            {
                intValue = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out intValue);
                url += "&kmMax=" + intValue.ToString();
            }

            string bodyQ = "";
            if (body != "" && body != null)
            {
                bodyQ = "&bodyType=" + body;
            }

            string transQ = "";
            if (trans != "" && trans != null)
            {
                transQ = "&transmission=" + trans;
            }

            string seatsQ = "";
            if (seats != "" && seats != null)
            {
                // The seat count is sent as both ends of a range, so "5" gives "&seats=5,5".
                seatsQ = "&seats=" + seats + "," + seats;
            }

            // The keywords part supplies the "?", which is why every other parameter starts with
            // "&". Without an explicit keyword, make, model and badge are joined with spaces, even
            // when some are empty.
            if (keyword != "" && keyword != null)
            {
                keyword = "?keywords=" + keyword;
            }
            else
            {
                keyword = "?keywords=" + make + " " + model + " " + badge;
            }

            // Eg. https://usedcars.bmw.com.au/listing?keywords=X1&priceMax=10000
            url = "https://usedcars.bmw.com.au/listing" + keyword + url + bodyQ + transQ + seatsQ;

            return url;
        }

        /// <summary>
        /// Returns the total after " of " in the counter text and ignores the page range before it.
        /// It returns 0 when any marker is missing or the number does not parse.
        /// </summary>
        public static int GetItemFoundCount(string html)
        {
            int i = 0;
            int j = 0;
            string value = "";
            int count = 0;
            // GET CAR COUNT - PAGE

            //<div class="result-counter">Viewing 1 - 24 of 66 results</div>
            i = html.IndexOf(carCountString);
            if (i > 0)
            {
                value = html.Substring(i + carCountString.Length);
                i = value.IndexOf(carCountStartString);
                if (i > 0)
                {
                    value = value.Substring(i + carCountStartString.Length);
                    j = value.IndexOf(carCountEndString);
                    if (j > 0)
                    {
                        value = value.Substring(0, j);
                        Int32.TryParse(value, out count);
                        return count;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the text between the keyword and the next endKeyword. Unlike the other decoder,
        /// a keyword at position 0 counts as not found, and an empty or missing end also gives "".
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string value = "";
            int i = 0;
            int j = 0;

            // LOCATION - URL
            i = data.IndexOf(keyword);
            if (i > 0)
            {
                value = data.Substring(i + keyword.Length);

                j = value.IndexOf(endKeyword);
                if (j > 0)
                {
                    value = value.Substring(0, j);
                    return value;
                }
            }

            return "";
        }


        /// <summary>
        /// Updates the passed Item in place and returns it. It sets km text up to " KM", fuel with
        /// all spaces removed, transmission with its spaces kept, comments, and description. It
        /// then gathers gallery images, skipping any source already in Images.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            string odomStr = "";

            Item item = itemIn;
            item.Site = "BMW";

            odomStr = ExtractKeyword(html, itemKm, " KM");
            item.Km = odomStr;
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", "").Replace(" ", "").Replace("<td>", "");
            item.Transmission = ExtractKeyword(html, itemTrans, "<").Replace("\n", "").Replace("<td>", "");
            item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", "").Replace("\t", "").Replace("<br/>", "").Replace("<ol><li>", "").Replace("</li></ol>", "");

            item.Description = ExtractKeyword(html, itemTitle, "<").Replace("Used ", "").Replace("-", " ");

            string[] imageStr = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);

            // When the slide separator is absent, Split returns a single element, so the summary
            // image is added as the only gallery entry.
            if (imageStr.Length <= 1)
            {
                ImageItem ii = new ImageItem();
                ii.Source = item.Image;
                item.Images.Add(ii);
            }

            for (int i = 1; i < imageStr.Length; i++)
            {
                ImageItem ii = new ImageItem();
                ii.Source = itemImageUrl + ExtractKeyword(imageStr[i], itemImageUrl, "\"");
                bool found = false;
                foreach (ImageItem iix in item.Images)
                {
                    if (iix.Source == ii.Source)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    item.Images.Add(ii);
                }
            }

            return item;
        }

        /// <summary>
        /// Every card gets a fixed Dealer category and NSW location. Price, km, URL and image are
        /// read by marker, and year, make, model and badge come from the heading's title text.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName,
                                               string _location, string quaryUrl, bool fast = false)
        {
            string[] cars = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string[] stringArry = null;
            string data = "";
            int parsed = 0;

            items.Clear();

            for (int i = 1; i < cars.Length; i++)
            {
                Models.Item item = new Item();

                item.Site = "bmw";

                // CATAGORY
                item.Catagory = "Dealer";

                data = cars[i];

                // LOCATION
                item.Location = "NSW";

                //  PRICE
                //              <span class="t-large">$12,900</span>
                int.TryParse(ExtractKeyword(data, priceString, "</span>").Replace(",", string.Empty), out parsed);
                item.PriceInt = parsed;

                // KM
                int.TryParse(ExtractKeyword(data, odometerStartString, odometerEndString).Replace(",", string.Empty).Replace("<li>", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty), out parsed);
                item.KmInt = parsed;

                // URL
                item.Url = ExtractKeyword(data, urlString, "\"");

                // IMAGE
                item.Image = ExtractKeyword(data, imageString, "\"");
                item.Source = "sites/bmw.png";

                // TITLE
                stringArry = ExtractKeyword(data, titleStartString, titleEndString).Replace("  ", string.Empty).Replace("\n", string.Empty).Split(new string[] { " " }, StringSplitOptions.None);

                // Needs at least three words. If the first parses as a non-zero number, it is
                // taken as the year and the next words are make and model. For example, "2019 Make
                // Model" sets year, make and model and leaves Badge empty.
                if (stringArry.Length >= 3)
                {
                    int index = 0;
                    int.TryParse(stringArry[index], out parsed);

                    if (parsed != 0)
                    {
                        item.YearInt = parsed;
                        index++;
                    }

                    item.Make = stringArry[index++];
                    item.Model = stringArry[index++];
                    item.Badge = index < stringArry.Length ? stringArry[index++] : string.Empty;
                }

                // TRANS
                if (data.Contains("Automatic"))
                {
                    item.Transmission = "Automatic";
                }
                else if (data.Contains("Manual"))
                {
                    item.Transmission = "Manual";
                }

                item.Id = "-1";
                // Cards whose badge or model runs past 20 characters are skipped and not added.
                if (item.Badge.Length > 20)
                {
                    continue;
                }
                if (item.Model.Length > 20)
                {
                    continue;
                }

                // Adding continues while the list holds 12 or fewer items, so at most 13 are kept.
                // Later cards are parsed but dropped.
                if (items.Count <= 12)
                {
                    items.Add(item);
                }
            }
            return items;
        }
    }
}
