/*
 * Builds cars24 search URLs and turns search-result HTML into Item objects. ExtractCarsAsync
 * splits the page on each listing's image alt attribute and reads price and odometer with
 * ExtractKeyword. It takes year, make and model from the first words of the alt text and collects
 * the cars in the static items list, which every instance shares and each call clears. ExtractItem
 * then adds comments, a description and the image to an Item, using another page's HTML passed in.
 * GetCarFoundCount reads the total result count from a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

using Xamarin.Forms;

namespace EvvoDex
{
    class Cars24Decoder
    {
        /// <summary>
        /// Skips keyword plus one more character, the opening quote, takes the text up to the next
        /// quote, then cuts at any ?. For example, make" value="TOYOTA" gives TOYOTA. A keyword
        /// that is absent or at position 0 gives an empty string.
        /// </summary>
        private string CarGetItem(string data, string keyword)
        {
            string item = "";
            int inx = 0;
            int endInx = 0;
            inx = data.IndexOf(keyword);
            if (inx > 0)
            {
                item = data.Substring(inx + keyword.Length + 1);
                endInx = item.IndexOf("\"");
                if(endInx > 0)
                {
                    item = item.Substring(0, endInx);
                }
            }
            endInx = item.IndexOf("?");
            if(endInx > 0)
            {
                item = item.Substring(0, endInx);
            }
            return item;
        }

        /// <summary>
        /// Returns the first word of the text between keyword and the next &lt;. If keyword is
        /// found but no &lt; follows, or the &lt; comes right after it, the result is UNKNOWN. If
        /// keyword is absent or at position 0, the result is empty.
        /// </summary>
        private string CarGetBadge(string data, string keyword)
        {
            string item = "";
            int inx = 0;
            int endInx = 0;
            inx = data.IndexOf(keyword);
            if (inx > 0)
            {
                item = data.Substring(inx + keyword.Length);
                endInx = item.IndexOf("<");
                if (endInx > 0)
                {
                    item = item.Substring(0, endInx);
                }else
                {
                    return "UNKNOWN";
                }
            }
            string[] words = item.Split(' ');
            if (words.Count() > 1)
            {
                item = words[0];
            }
            return item;
        }

        /// <summary>
        /// Lowercases s and capitalizes its first character, so TOYOTA becomes Toyota. Null or
        /// empty input gives an empty string.
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLower();

            var charArray = s.ToCharArray();
            charArray[0] = char.ToUpper(charArray[0]);
            return new string(charArray);
        }

        /// <summary>
        /// Returns the shared static list from the most recent ExtractCarsAsync, not a copy.
        /// </summary>
        public List<Item> GetCarsFound()
        {
            return items;
        }

        /// <summary>
        /// These statics, like items below, are shared by all instances; ExtractCarsAsync
        /// overwrites them and clears items on every call.
        /// </summary>
        private static string _quaryUrl = "";
        private static bool isFast = false;
        static public List<Item> items = new List<Item>();
        /// <summary>
        /// Looks for a state code written as whole element text, such as &gt;VIC&lt;, testing in
        /// the listed order. Returns the first match, or an empty string when none appears.
        /// </summary>
        private string GetLocation(string html)
        {
            string[] locations = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            for (int i = 0; i < locations.Length; i++)
            {
                if (html.Contains(">" + locations[i] + "<"))
                {
                    return locations[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Price defaults to 600..200000 and km to 0..500000. Prices and km are cleaned of $,
        /// commas and " km" before parsing, and a value that fails to parse becomes 0. Years are
        /// inserted as given: an empty year becomes 1960 or 2021, but a null year is appended as
        /// empty text. With every input empty, the query reads
        /// rf=quotedPrice:600;200000&amp;rf=odometerReading:0;500000&amp;rf=year:1960;2021,
        /// followed by the fixed city filter.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax,  string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            var code = 0;
            int priceMinInt = 600;
            int priceMaxInt = 200000;
            int kmMinInt = 0;
            int kmMaxInt = 500000;
            string makeFilter = "";

            if (priceMin != "" && priceMin != null)
            {
                code = 0;
                priceMin = priceMin.Replace("$", string.Empty);
                priceMin = priceMin.Replace(",", string.Empty);
                int.TryParse(priceMin, out code);
                priceMinInt = code;
            }
            if (priceMax != "" && priceMax != null)
            {
                code = 0;
                priceMax = priceMax.Replace("$", string.Empty);
                priceMax = priceMax.Replace(",", string.Empty);
                int.TryParse(priceMax, out code);
                priceMaxInt = code;
            }
            if (kmMin != "" && kmMin != null)
            {
                code = 0;
                kmMin = kmMin.Replace(",", string.Empty);
                kmMin = kmMin.Replace(" km", string.Empty);
                int.TryParse(kmMin, out code);
                kmMinInt = code;
            }
            if (kmMax != "" && kmMax != null)
            {
                code = 0;
                kmMax = kmMax.Replace(",", string.Empty);
                kmMax = kmMax.Replace(" km", string.Empty);
                int.TryParse(kmMax, out code);
                kmMaxInt = code;
            }
            if (yearMax == "" && yearMax != null)
            {
                yearMax = "2021";
            }
            if (yearMin == "" && yearMin != null)
            {
                yearMin = "1960";
            }
            if (location != "" && location != null)
            {
                location = "/" + location.ToLower();
            }
            if (make != "" && make != null)
            {
                makeFilter = "sf=make:" + make.ToUpper() + "&";
            }
            // When a model is also given, it replaces the make-only filter; toyota and corolla
            // give sf=make:TOYOTA-sub-model:COROLLA&.
            if (make != "" && make != null && model != "" && model != null)
            {
                makeFilter = "sf=make:" + make.ToUpper() + "-sub-model:" + model.ToUpper() + "&";
            }
            return "https://www.cars24.com/au/buy-used-cars-australia?" + makeFilter+ "rf=quotedPrice:" + priceMinInt.ToString() + ";" + priceMaxInt.ToString() + "&rf=odometerReading:" + kmMinInt.ToString() + ";" + kmMaxInt.ToString()+ "&rf=year:" + yearMin+";"+ yearMax + "&sf=city:BNE100";
        }

        /// <summary>
        /// ExtractCarsAsync splits on this text. Each token after the first starts with the
        /// listing's alt text, whose leading words are read as year, make and model.
        /// </summary>
        const string carsSeperatorString = "itemProp=\"image\" alt=\"";
        // list car info delimiter to dertermine each car has complete

        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "img alt=\"";
        const string priceString = "a\">$";
        const string colorString = "colour\" value=";
        const string odometerString = "\"><li>";
        const string imageString = " src=\"";
        const string urlString = "<a href=\"";
        const string transString = "transmission\" value=";

        const string titleStartString = "\"";
        const string titleEndString = "\" ";

        const string itemImagesSeprator = "<img src=";
        const string itemTitle = "3\",\"name\":\"";
        const string itemKm = "Km:</th><td>";
        const string itemFuel = "<th>Fuel Type</th>";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "title\" content=\"";

        /// <summary>
        /// GetCarFoundCount reads the count that lies between " of " and " results" after this
        /// text.
        /// </summary>
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";
        const string siteBaseUrl = "https://www.drive.com.au";


        /// <summary>
        /// Text ending "of 340 results" gives 340. Commas are not removed before parsing, so a
        /// count written as 1,234 gives 0, as does any missing marker.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int stringPos = 0;
            int stringEndPos = 0;
            string tString = "";
            int tInt = 0;

            stringPos = html.IndexOf(carCountString);
            if (stringPos > 0)
            {
                tString = html.Substring(stringPos + carCountString.Length);
                stringPos = tString.IndexOf(carCountStartString);
                if (stringPos > 0)
                {
                    tString = tString.Substring(stringPos + carCountStartString.Length);
                    stringEndPos = tString.IndexOf(carCountEndString);
                    if (stringEndPos > 0)
                    {
                        tString = tString.Substring(0, stringEndPos);
                        int.TryParse(tString, out tInt);
                        return tInt;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns itemIn itself, changed in place. The fresh Item and its Site value are discarded
        /// by the assignment below, so Site keeps whatever itemIn already had. Comments come from
        /// the content attribute after title", with line breaks, tabs and list tags removed. The
        /// description comes from the name field with Used removed, and itemIn.Image is added once
        /// to Images.
        /// </summary>
        static public Item ExtractItem(string html, string url, Item itemIn)
        {
            Item newItem = new Item();
            newItem.Site = "Cars24";

            newItem = itemIn;
 
            newItem.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            newItem.Description = ExtractKeyword(html, itemTitle, "\"").Replace("Used ", string.Empty);

            // cars24 only gives us one picture per listing so we are duping it //
            string[] tokens = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);

            ImageItem newImage = new ImageItem();
            newImage.Source = itemIn.Image;
            newItem.Images.Add(newImage);
            return newItem;
        }

        /// <summary>
        /// Token 0 is the page before the first listing and is skipped. Each car gets the caller's
        /// location. Its price is parsed from the text after a"&gt;$ up to &lt;/, and 0 or
        /// unparsable text becomes -1. The odometer stays 0 when it is missing, and long.TryParse
        /// resets number on every parse, so values never carry between cars.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] tokens = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string token = "";
            long number = 0;
            items.Clear();
            _quaryUrl = quaryUrl;
            isFast = fast;

            for (int i = 1; i < tokens.Length; i++)
            {
                Item car = new Item();
                car.Site = "Cars24";

                token = tokens[i];
                car.Location =  _location;
                number = 0;
                long.TryParse(ExtractKeyword(token, priceString, "</").Replace(",", string.Empty), out number);
                if (number == 0)
                {
                    car.PriceInt = -1;
                }
                else
                {
                    car.PriceInt = (int)number;
                }

                long.TryParse(ExtractKeyword(token, odometerString, " km").Replace(",", string.Empty), out number);
                car.KmInt = (int)number;

                // Words come from the whole token split on spaces. If the first word parses as a
                // year, it is stored and skipped, so 2019 Toyota Corolla Ascent gives year 2019,
                // make Toyota and model Corolla. A token starting Toyota Corolla leaves YearInt
                // unset and takes Toyota as the make. Tokens with fewer than four words get no
                // make or model.
                string[] words = token.Split(' ');
                if (words.Length >= 4)
                {
                    int index = 0;
                    int year = 0;
                    int.TryParse(words[index], out year);

                    if(year != 0)
                    {
                        car.YearInt = year;
                        index++;
                    }
                    car.Make = words[index++];
                    car.Model = words[index++];
                   
                }

                car.Image = ExtractKeyword(token, imageString, "\"");
                ImageItem newImage = new ImageItem();
                newImage.Source = car.Image;
                car.Images.Add(newImage);

                car.Source = "sites/cars24.png";

                car.Url = ExtractKeyword(token, urlString, "\"");

                // A car is kept only when Badge and Model are each 20 characters or fewer; this
                // method sets no limit on how many cars are kept.
                if (car.Badge.Length <= 20 && car.Model.Length <= 20)
                {
                    items.Add(car);
                }
            }
            return items;
        }
        /// <summary>
        /// Returns the text strictly between the first keyword and the next endKeyword. Returns an
        /// empty string when keyword is absent or at position 0, or when endKeyword is missing or
        /// immediately follows keyword.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string token = "";
            int inx = 0;
            int endInx = 0;
            inx = data.IndexOf(keyword);
            if (inx > 0)
            {
                token = data.Substring(inx + keyword.Length);
                endInx = token.IndexOf(endKeyword);
                if (endInx > 0)
                {
                    token = token.Substring(0, endInx);
                    return token;
                }
            }
            return "";
        }
    }


}
