/*
 * Builds search URLs for a classifieds site and parses its results pages and detail pages into
 * Item records. ExtractCarsAsync cuts the results HTML into one chunk per car and reads each field
 * with ExtractKeyword. It takes make, model and badge from the underscore-separated slug of the
 * detail link. ExtractItem later adds fuel, comments, a description and an image entry to an
 * existing Item from its detail page. GetCarFoundCount reads the total from the results counter.
 * Cars are kept in the static items list, which ExtractCarsAsync clears on each call while also
 * storing the query URL and fast flag in static fields.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoDex
{
    class MotorFindDecoder
    {
        /// <summary>
        /// Markers searched for in the results HTML. Each value is read from just after its marker
        /// up to a given end text.
        /// </summary>
        const string carsSeperatorString = "<div class=\"half left\">";
        const string locationSperatorString = "/suburb-";
        const string locationStartString = "f-location listing_list_detail\">";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "<span class=\"item_year\">";
        const string priceString = "item_price\">$";
        const string bodyString = "body='";
        const string colorString = "colour\" value=";
        const string odometerString = "item_mileage\">";
        const string urlString = "<h4><a href=\"";
        const string urlStartString = "https://www.motorfind.com.au";
        const string imageString = "src=\"";
        const string titleStartString = "detail/";
        const string titleEndString = ".html";

        const string transString = "item_transimition\">";


        /// <summary>
        /// The count sits between " of " and " results" after "Viewing ", so "Viewing 1 to 20 of
        /// 345 results" gives 345.
        /// </summary>
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";

        /// <summary>
        /// Static state written by ExtractCarsAsync and shared by all instances.
        /// </summary>
        private static string _quaryUrl = "";
        private static bool isFast = false;
        public static List<Item> items = new List<Item>();
        const string itemImagesSeprator = "<img src=";
        const string itemTitle = "<title>";
        const string itemKm = "Kilometres:";
        const string itemFuel = "item_fuel\">";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        const string itemImageUrl = "https";

        /// <summary>
        /// Skips one extra character after keyword, such as the opening quote after value=, and
        /// reads up to the next double quote. It then cuts at the first "?", so 'make"
        /// value="abc?x=1"' gives "abc". A match at index 0 counts as not found.
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            string startString = "";
            int startIndex = 0;
            int endIndex = 0;

            startIndex = data.IndexOf(keyword);
            if (startIndex > 0)
            {
                startString = data.Substring(startIndex + keyword.Length+1);
                endIndex = startString.IndexOf("\"");
                if (endIndex > 0)
                {
                    startString = startString.Substring(0, endIndex);
                }
            }
            endIndex = startString.IndexOf("?");
            if (endIndex > 0)
            {
                startString = startString.Substring(0, endIndex);
            }

            return startString;
        }

        /// <summary>
        /// Reads the text after keyword up to "&lt;" and keeps only its first word, so "GL
        /// Sedan&lt;" gives "GL". It returns "UNKNOWN" when no "&lt;" follows or when "&lt;"
        /// follows immediately, and an empty string when keyword is missing.
        /// </summary>
        string CarGetBadge(string data, string keyword)
        {
            string startString = "";
            int startIndex = 0;
            int endIndex = 0;

            startIndex = data.IndexOf(keyword);
            if (startIndex > 0)
            {
                startString = data.Substring(startIndex + keyword.Length);
                endIndex = startString.IndexOf("<");
                if (endIndex > 0)
                {
                    startString = startString.Substring(0, endIndex);
                }
                else
                {
                    return "UNKNOWN";
                }

                string[] badgeWords = startString.Split(' ');
                if (badgeWords.Count() > 1)
                {
                    startString = badgeWords[0];
                }

            }

            return startString;
        }
        /// <summary>
        /// Lower-cases the whole string and then capitalises the first character, so "HELLO world"
        /// gives "Hello world". Null or empty input gives an empty string.
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLower();

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }
        /// <summary>
        /// Returns the first state code, in array order, that appears after a comma and space
        /// anywhere in the chunk, so "Parramatta, NSW" gives "NSW". The order matters only when a
        /// chunk holds more than one state.
        /// </summary>
        private string GetLocation(string html)
        {
            string[] states = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };

            for (int n = 0; n < states.Length; n++)
            {
                if (html.Contains(", " + states[n]))
                {
                    return states[n];
                }
            }

            return "";
        }

        /// <summary>
        /// Builds q with later steps replacing earlier ones: model, then model+badge, then keyword
        /// replaces both, and trans is appended last. For example, model "X3", badge "M40i" and
        /// trans "auto" give "X3+M40i+auto". The minimum price defaults to 0.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int n;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            string temp = "";

            if (priceMin != "" && priceMin != null)
            {
                n = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out n);
                priceMinInt = n;
            }

            if (priceMax != "" && priceMax != null)
            {
                n = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out n);
                priceMaxInt = n;
            }

            //Model Search
            if (model != "" && model != null)
            {
                temp = model;
            }

            //Model badge search
            if (model != "" && model != null && badge != "" && badge != null)
            {
                temp = model+"+"+badge;
            }

            //Keyword Search
            if (keyword != "" && keyword != null)
            {
                temp = keyword;
            }

            if (trans != "" && trans != null )
            {
                temp = temp + "+" + trans;
            }

                // make, body and location are inserted as given, category is always empty, and
                // results are ordered lowest price first.
                return "https://www.motorfind.com.au/search.php?formOrderBy=price-low&make=" + make + "&q=" + temp + "&category=" + "" + "&body=" + body + "&over="+priceMinInt.ToString()+"&under="+priceMaxInt.ToString()+"&location="+location;
        }

        /// <summary>
        /// Each step requires its marker at an index above 0. A miss at any step, or text that does
        /// not parse, returns 0.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int startIndex = 0;
            int endIndex = 0;
            string startString = "";
            int n = 0;

            startIndex = html.IndexOf(carCountString);
            if (startIndex > 0)
            {
                startString = html.Substring(startIndex + carCountString.Length);

                startIndex = startString.IndexOf(carCountStartString);
                if(startIndex > 0)
                {
                    startString = startString.Substring(startIndex + carCountStartString.Length);

                    endIndex = startString.IndexOf(carCountEndString);
                    if (endIndex > 0)
                    {
                        startString = startString.Substring(0, endIndex);

                        Int32.TryParse(startString, out n);
                        return n;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the text between keyword and the next endKeyword. It returns an empty string
        /// when either is missing, when keyword starts at index 0, or when endKeyword follows
        /// keyword immediately.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string output = "";
            int startIndex = 0;
            int endIndex = 0;

            startIndex = data.IndexOf(keyword);
            if (startIndex > 0)
            {
                output = data.Substring(startIndex + keyword.Length);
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
        /// Changes and returns the Item passed in rather than a copy. The description is the page
        /// title up to the first "|", with "Used " and "Buy " removed and hyphens turned into
        /// spaces.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "MotorFind";
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n",string.Empty).Replace(" ",string.Empty).Replace("<td>",string.Empty);
            item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t",string.Empty).Replace("<br/>",string.Empty).Replace("<ol><li>",string.Empty).Replace("</li></ol>",string.Empty);
            item.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ",string.Empty).Replace("-"," ").Replace("Buy ", string.Empty).Replace("-", " "); ;

            // The image from the results page becomes an Images entry. Calling this again on the
            // same Item adds another entry.
            ImageItem imgItem = new ImageItem();
            imgItem.Source = item.Image;
            item.Images.Add(imgItem);

            return item;
        }

        public List<Item> ExtractCarsAsync(string html, string fileName,string _location, string quaryUrl, bool fast = false)
        {
            string[] carsArray = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            string[] itemArray = null;
            string temp = "";
            int n;

            _quaryUrl = quaryUrl;
            isFast = fast;
            items.Clear();

            // Every chunk after the first is treated as a car, including the last one.
            for (int n2 = 1; n2 < carsArray.Length; n2++)
            {
                Item item = new Item();

                item.Site = "MotorFind";

                temp = carsArray[n2];

                ExtractKeyword(temp, locationStartString, "<");

                // Location comes from the state-code scan of the whole chunk.
                item.Location = GetLocation(temp);
                Int32.TryParse(ExtractKeyword(temp, yearString, "</span>"), out n);
                item.YearInt = n;
                // A price of 600 or less is not stored, so the item keeps its default price. A
                // failed parse of the year or km text gives 0.
                Int32.TryParse(ExtractKeyword(temp, priceString, "</span>"), out n);
                if (n > 600)
                {
                    item.PriceInt = n;
                }
                // Reads up to " kms" and strips commas, so "45,000 kms" gives 45000.
                Int32.TryParse(ExtractKeyword(temp, odometerString, " kms").Replace(",",string.Empty), out n);
                item.KmInt = n;
                // Relative paths from the page are prefixed with the site root. When a marker is
                // missing, the field holds only the root.
                item.Url = urlStartString + ExtractKeyword(temp, urlString, "\"");
                item.Image = urlStartString + ExtractKeyword(temp, imageString, "\" ");
                item.Source = "sites/motorfind.png";

                // The link slug between "detail/" and ".html" is split on underscores, such as
                // "2018_make_model_badge-x". A leading non-zero number is treated as the year part
                // and skipped.
                itemArray = ExtractKeyword(temp, titleStartString, titleEndString).Split(new[] { "_" }, StringSplitOptions.None);

                if (itemArray.Length >= 3)
                {
                    int index = 0;
                    Int32.TryParse(itemArray[index], out n);
                    if (n != 0)
                    {
                        index++;
                    }

                    item.Make = itemArray[index++];
                    // This make name spans two slug parts, so it is stored in joined form and the
                    // second part is skipped.
                    if (item.Make == "Mercedes")
                    {
                        item.Make = "Mercedes-Benz";
                        index++;
                    }

                    item.Model = index < itemArray.Length ? itemArray[index++] : "";

                    // The badge is the text before the first hyphen of the next part, so
                    // "sport-auto" gives "sport". It is set only when that part contains a hyphen.
                    string[] badgeParts = (index < itemArray.Length ? itemArray[index++] : "").Split(new[] { "-" }, StringSplitOptions.None);
                    if (badgeParts.Length > 1)
                    {
                        item.Badge = badgeParts[0];
                    }
                }

                item.Transmission = ExtractKeyword(temp, transString, "</span>");
                item.Id = "-1";
                // Cars whose badge or model is longer than 20 characters are skipped entirely.
                if (item.Badge.Length > 20 || item.Model.Length > 20)
                {
                    continue;
                }
                // The count is checked before each add, so up to 13 cars are kept.
                if (items.Count <= 12)
                {
                    items.Add(item);
                }
            }

            
            return items;
        }
    }
}
