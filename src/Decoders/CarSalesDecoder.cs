/*
 * Turns carsales search-result HTML into Item objects, and builds carsales search URLs from form
 * values. ExtractCarsAsync splits the page at each listing's opening div and passes every piece
 * after the first two to ExtractCarAsync. ExtractCarAsync reads the data-webm attributes, the
 * details link and the odometer text through GetCarSpec, GetCarDetail, GetCarYear and GetCarBadge,
 * then appends accepted cars to the static items list. That list is shared by every instance and
 * cleared at the start of each ExtractCarsAsync call, so GetCarsFound returns whatever the latest
 * extraction produced. GetCarUrlFromSearch and GetCarFoundCount are static and do not touch that
 * state.
 */
using System;
using System.Collections.Generic;
using EvvoDex.Models;
using EvvoDex;
using System.Linq;
using System.Threading.Tasks;

namespace EvvoDex
{
    public class CarSalesDecoder
    {
        /// <summary>
        /// Static result list shared by all instances. ExtractCarsAsync clears it and
        /// ExtractCarAsync appends to it. ExtractCarsAsync and GetCarsFound both return this same
        /// list object, so a later extraction changes a list a caller may still be holding.
        /// </summary>
        static public List<Item> items = new List<Item>();
        /// <summary>
        /// Set by ExtractCarsAsync on every call; being static, the last call's values apply to
        /// every instance.
        /// </summary>
        private static string location = "";
        private static bool isFast = false;
        // <div class="listing-item--tray listing-item--active" 
        const string carsSperatorStart = @"div class=""listing-item";
        const string carsSperatorEnd = "<div class=\"carousel-footer\">";


        // the start and end of car single one data

        const string makeString = "data-webm-make=\"";
        /// <summary>
        /// Like makeString, each of these prefixes ends with the opening quote, so the value
        /// GetCarSpec returns starts right at the attribute value.
        /// </summary>
        const string modelString = "data-webm-model=\"";
        const string badgeString = "data-webm-badge=\"";
        const string categoryString = "data-webm-vehcategory=\"";
        const string bodyTypeString = "data-webm-bodytype=\"";
        const string stateString = "data-webm-state=\"";
        const string priceString = "data-webm-price=\"";
        const string trimFeatureString = "<div class=\"feature-text\">";
        const string trimDevString = "</div>";
        const string distanceUnitString = " km";
        const string imageString1 = ".jpg";
        const string imageString2 = ".heic";
        const string imagePaddingString = "src=";
        const string imageTrimString = "<img src=";
        /// <summary>
        /// urlString marks the details path inside a listing. GetCarSpec returns the part after it,
        /// and ExtractCarAsync puts urlHeaderString in front to rebuild an absolute link.
        /// </summary>
        const string urlString = "/cars/details/";
        const string urlHeaderString = "https://www.carsales.com.au/cars/details/";
        const string trimUrlLeftString = "<a href=\"";
        const string yearString = "data-year=";
        const string odometerString = "Odometer\">";
        /// <summary>
        /// GetCarSpec on this prefix yields the text after the OAG-AD- marker, which
        /// ExtractCarAsync stores as Item.Id.
        /// </summary>
        const string idString = "data-webm-networkid=\"OAG-AD-";

        //<h1 class="title">26 Audi A5 results</h1>
        const string carCountStartString = "<h1 class=\"title\">";

        string quaryUrl = "";

        /// <summary>
        /// Splitting on carsSperatorStart leaves the page text before the first listing in token 0,
        /// and each later token runs from inside one listing div to the next. Every call clears the
        /// shared list, stores the location, quaryUrl and fast values for this run, and returns the
        /// static items list itself. ExtractCarAsync is not awaited, but it contains no await, so
        /// each call runs to completion before the loop moves on.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] tokens = html.Split(new string[] { carsSperatorStart }, StringSplitOptions.None);
            items.Clear();
            location = _location;
            this.quaryUrl = quaryUrl;
            isFast = fast;
            // first is html code and second is ad special item, so start loot at 2
            for (int i = 2; i < tokens.Length; i++)
            {
                ExtractCarAsync(tokens[i], fileName);
            }
            return items;
        }

        /// <summary>
        /// Reads the number that opens the results heading: the text after the h1 title tag up to
        /// the first space, with commas removed. A heading starting 1,234 gives 1234. Returns 0
        /// when the tag is missing or at position 0, when no space follows, or when the word is not
        /// a number, because int.TryParse leaves 0.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int stringPos = 0;
            int stringEndPos = 0;
            string tString = "";
            int tInt = 0;

            stringPos = html.IndexOf(carCountStartString);
            if (stringPos > 0)
            {
                tString = html.Substring(stringPos + carCountStartString.Length);
                stringEndPos = tString.IndexOf(" ");
                if (stringEndPos > 0)
                {
                    tString = tString.Substring(0, stringEndPos).Replace(",", string.Empty);
                    int.TryParse(tString, out tInt);
                    return tInt;
                }
            }
            return 0;
        }
        /// <summary>
        /// Maps an upper-case state code to the carsales query fragment for that state. The switch
        /// is case-sensitive, so a lower-case code, an unknown code or null all give an empty
        /// string and add no state filter.
        /// </summary>
        private static string SateToCarSalesState(string state)
        {
            switch (state)
            {
                case "NSW":
                    {
                        return "._.State.new+south+wales";
                    }
                case "VIC":
                    {
                        return "._.State.victoria";
                    }
                case "QLD":
                    {
                        return "._.State.queensland";
                    }
                case "WA":
                    {
                        return "._.State.western+australia";
                    }
                case "NT":
                    {
                        return "._.State.northern+territory";
                    }
                case "SA":
                    {
                        return "._.State.south+australia";
                    }
                case "ACT":
                    {
                        return "._.State.act";
                    }
                case "TAS":
                    {
                        return "._.State.tasmania";
                    }
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Builds one q=(And....) expression. The year, price and odometer ranges always appear,
        /// followed by the keyword, seller-type or condition, state, transmission and make clauses
        /// when they are set. The closing .) is appended in every case. Empty or null inputs keep
        /// the defaults: years 1960..2020, and price and km 0..500000. category must be non-null,
        /// because CatagoryAdapter lowercases it.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            var code = 0;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            int kmMinInt = 0;
            int kmMaxInt = 500000;
            int yearMinInt = 1960;
            int yearMaxInt = 2020;
            string transmission = "";
            string keywordString = "";
            string makeString = "";
            string makeEndString = ".)";

            // A year that fails to parse becomes 0 rather than the default, because int.TryParse
            // writes 0 to its out argument on failure. The same holds for the price and km blocks
            // below.
            if (yearMin != "" && yearMin != null)
            {
                int.TryParse(yearMin, out yearMinInt);
            }
            if (yearMax != "" && yearMax != null)
            {
                int.TryParse(yearMax, out yearMaxInt);
            }
            // Dollar signs and thousands separators are stripped before parsing, so $25,000
            // becomes 25000.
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
            // distanceUnitString removes a trailing " km" and the commas are removed too, so
            // 80,000 km parses as 80000.
            if (kmMin != "" && kmMin != null)
            {
                code = 0;
                kmMin = kmMin.Replace(",", string.Empty);
                kmMin = kmMin.Replace(distanceUnitString, string.Empty);
                int.TryParse(kmMin, out code);
                kmMinInt = code;
            }
            if (kmMax != "" && kmMax != null)
            {
                code = 0;
                kmMax = kmMax.Replace(",", string.Empty);
                kmMax = kmMax.Replace(distanceUnitString, string.Empty);
                int.TryParse(kmMax, out code);
                kmMaxInt = code;
            }
            if (yearMax == "" && yearMax != null)
            {
                yearMax = "2020";
            }
            if (yearMin == "" && yearMin != null)
            {
                yearMin = "0";
            }
            if (trans != "" && trans != null)
            {
                transmission = "._.GenericGearType." + trans;
            }
            // The user's keyword is percent-escaped with Uri.EscapeDataString. The make and model
            // blocks below can replace this clause.
            if (keyword != "" && keyword != null)
            {
                keywordString = "._.CarAll.keyword(" + Uri.EscapeDataString(keyword) + ")";
            }
            if (make != "" && make != null)
            {
                makeString = "._.Make." + make;
                makeEndString = ".)";
            }
            // These blocks run in order, and each one overrides the last. With make, model and
            // badge set to Audi, A5 and Sportback, the result carries ._.Make.Audi and a keyword
            // clause of A5%20Sportback, and any keyword the user typed is dropped.
            if (make != "" && make != null && model != "" && model != null)
            {
                makeString = "._.Make." + make;
                makeEndString = ".)";
                keywordString = "._.CarAll.keyword(" + Uri.EscapeDataString(model) + ")";
            }
            if (make != "" && make != null && model != "" && model != null && badge != "" && badge != null)
            {
                makeString = "._.Make." + make;
                makeEndString = ".)";
                keywordString = "._.CarAll.keyword(" + Uri.EscapeDataString(model +" " + badge) + ")";
            }
            // With every filter empty, the query is
            // (And.Year.range(1960..2020)._.Price.range(0..500000)._.Odometer.range(0..500000).)
            // after the site prefix.
            return "https://www.carsales.com.au/cars/?q=(And.Year.range(" + yearMinInt.ToString() + ".." + yearMaxInt.ToString() + ")._.Price.range(" + priceMinInt.ToString() + ".." + priceMaxInt.ToString() + ")._.Odometer.range(" + kmMinInt.ToString() + ".." + kmMaxInt.ToString() + ")" + keywordString  + CatagoryAdapter(category) + SateToCarSalesState(location) + transmission + makeString + makeEndString + "";
        }


        public List<Item> GetCarsFound()
        {
            return items;
        }

        /// <summary>
        /// Matches case-insensitively. private and dealer add a seller-type clause, new and demo
        /// add a condition clause, and auction or any other value adds nothing.
        /// </summary>
        private static string CatagoryAdapter(string condition)
        {
            switch (condition.ToLower())
            {
                case "private":
                    {
                        return "._.SellerType.Private";
                    }
                case "dealer":
                    {
                        return "._.SellerType.Dealer";
                    }
                case "new":
                    {
                        return "._.Condition.New";
                    }
                case "demo":
                    {
                        return "._.Condition.Demo+and+Near+New";
                    }
                default:
                case "auction":
                    {
                        return "";
                    }
            }
        }
        /// <summary>
        /// Tests each year from 1900 upward as a substring of line and returns the first hit, so
        /// the lowest year present wins: a line holding both 1999 and 2007 gives 1999. Returns 0
        /// when no year from 1900 to 2018 appears.
        /// </summary>
        private static int ExtractYear(string line)
        {
            int i = 1900;
            // no point checking for above 2019 yet
            for (i = 1900; i < 2019; i++)
            {

                if (line.Contains(i.ToString()))
                {
                    return i;
                }
            }
            return 0;
        }
        /// <summary>
        /// Skips data-year= plus one more character, the opening quote, and parses the next four
        /// characters, so data-year="2015" gives 2015. int.TryParse replaces the initial -1 with 0
        /// when those characters are not digits.
        /// </summary>
        private int ExtractYearString(string data)
        {
            int inx;
            int number = -1;
            inx = data.IndexOf(yearString);
            int.TryParse(data.Substring(inx + yearString.Length + 1).Substring(0, 4), out number);
            return number;
        }
        /// <summary>
        /// Lowercases line and looks for whole element text such as &gt;manual&lt;, checking amt,
        /// manual and automatic in that order. Returns the first match in lower case, or null when
        /// none appears.
        /// </summary>
        private static string ExtractTransmission(string line)
        {
            string[] trans = { "amt", "manual", "automatic" };
            for (int i = 0; i < trans.Length; i++)
            {
                if (line.ToLower().Contains(">" + trans[i] + "<"))
                {
                    return trans[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the same element-text search as ExtractTransmission and returns the same values.
        /// </summary>
        private string ExtractEngine(string line)
        {
            string[] trans = { "amt", "manual", "automatic" };
            for (int i = 0; i < trans.Length; i++)
            {
                if (line.ToLower().Contains(">" + trans[i] + "<"))
                {
                    return trans[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the value that follows keyword. It takes the rest of data after the match and
        /// cuts two characters before the next data-, which removes the closing quote and the
        /// space. For make="audi" followed by a space and another data- attribute, that leaves
        /// audi. If spaces remain, only the first word is kept. A keyword that is absent or at
        /// position 0 gives an empty string.
        /// </summary>
        private string GetCarSpec(string data, string keyword)
        {
            int inx = 0;
            int endInx = 0;
            string spec = "";

            inx = data.IndexOf(keyword);
            if (inx > 0)
            {
                spec = data.Substring(keyword.Length + inx);
                endInx = spec.IndexOf("data-");
                if (endInx > 0)
                {
                    spec = spec.Substring(0, endInx - 2);
                }
            }
            // This cut applies whether or not a data- was found. For the details path it removes
            // the query string together with the one character just before the ?.
            endInx = spec.IndexOf("?");
            if (endInx > 0)
            {
                spec = spec.Substring(0, endInx - 1);
            }

            string[] words = spec.Split(' ');
            if (words.Count() > 1)
            {
                spec = words[0];
            }
            return spec;
        }
        /// <summary>
        /// Skips src= plus one character, the opening quote, and keeps the text up to and including
        /// the first .jpg. If there is no .jpg it tries .heic instead, and with neither it returns
        /// everything after src=. Only the first src= in data is used, so the first image tag
        /// supplies Item.Image.
        /// </summary>
        private string GetCarImage(string data)
        {
            int inx = 0;
            int endInx = 0;
            string result = "";
            inx = data.IndexOf(imagePaddingString);
            if (inx > 0)
            {
                result = data.Substring(imagePaddingString.Length + 1 + inx);
                endInx = result.IndexOf(imageString1);
                if(endInx > 0)
                {
                    result = result.Substring(0, endInx + imageString1.Length);
                }
                else
                {
                    endInx = result.IndexOf(imageString2);
                    if (endInx > 0)
                    {
                        result = result.Substring(0, endInx + imageString2.Length);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the text after keyword up to two characters before the next &lt;/li&gt;, with
        /// commas removed. If that text is 45,000 km, dropping two characters leaves 45,000 and a
        /// space. Removing commas gives 45000 plus the space, which int.TryParse in ExtractCarAsync
        /// accepts because it allows trailing white space.
        /// </summary>
        private string GetCarDetail(string data, string keyword)
        {
            int inx = 0;
            int endInx = 0;
            string item = "";

            inx = data.IndexOf(keyword);
            if (inx > 0)
            {
                item = data.Substring(keyword.Length + inx);
                endInx = item.IndexOf("</li>");
                if (endInx > 0)
                {
                    item = item.Substring(0, endInx - 2);
                    item = item.Replace(",", "");
                }
            }
            return item;
        }

        /// <summary>
        /// Reads the four characters right after /cars/details/, where the listing slug starts with
        /// the model year, so /cars/details/2007-... gives 2007. Returns 0 if the path is missing
        /// or the characters do not parse.
        /// </summary>
        private static int GetCarYear(string data)
        {
            int number = 0;
            int inx = 0;

            inx = data.IndexOf(urlString);
            if (inx > 0)
            {
                int.TryParse(data.Substring(inx + urlString.Length, 4), out number);
            }
            return number;
        }



        /// <summary>
        /// Splits the slug between /cars/details/ and the next slash on hyphens, giving year, make,
        /// model, badge and further words in that order. ExtractCarAsync reads index 3 as a badge
        /// fallback and scans the words for auto or manual. Returns null, not an empty array, when
        /// the path or its closing slash is missing.
        /// </summary>
        private string[] GetCarBadge(string data)
        {//https://www.carsales.com.au/cars/details/2007-mitsubishi-pajero-gls-auto-4x4-my07-da_auto-ss-6163709/SSE/
            string result = "";
            string[] words = null;
            int inx = 0;
            int endinx = 0;

            inx = data.IndexOf(urlString);
            if (inx > 0)
            {
                result = data.Substring(inx + urlString.Length);
                endinx = result.IndexOf('/');
                if (endinx > 0)
                {
                    result = result.Substring(0, endinx);
                    words = result.Split('-');
                }
            }

            return words;
        }

        /// <summary>
        /// Builds one Item from a single listing's HTML and appends it to the shared list. A
        /// missing or zero price or odometer is stored as -1 rather than 0.
        /// </summary>
        public async Task ExtractCarAsync(string html, string fileLocation)
        {
            Item car = new Item();
            string[] badgeParts = null;

            if (html == "")
            {
                Console.WriteLine("No html data found!!!!!!!");
                return;
            }
            
            car.Catagory = GetCarSpec(html, categoryString);
            car.Make = GetCarSpec(html, makeString);
            car.Model = GetCarSpec(html, modelString);
            car.Badge = GetCarSpec(html, badgeString);
            car.Location = GetCarSpec(html, stateString);
            car.YearInt = GetCarYear(html);
            // Url stays empty when the listing has no details path, and the filter below then
            // drops the car.
            car.Url = GetCarSpec(html, urlString);
            if (car.Url != "")
            {
                car.Url = urlHeaderString + car.Url;
            }
            int number = 0;
            int.TryParse(GetCarSpec(html, priceString), out number);
            if (number == 0)
            {
                car.PriceInt = -1;
            }
            else
            {
                car.PriceInt = number;
            }
            car.Image = GetCarImage(html);
            car.Source = "sites/carsales.png";
            // number is reused here; int.TryParse resets it to 0 on failure, so the price value
            // never carries over into KmInt.
            int.TryParse(GetCarDetail(html, odometerString), out number);
            if (number == 0)
            {
                car.KmInt = -1;
            }
            else
            {
                car.KmInt = number;
            }
            car.Id = GetCarSpec(html, idString);

            badgeParts = GetCarBadge(html);
            // The slug supplies a badge only when the data-webm-badge attribute was empty. It
            // supplies a transmission from the first word that is exactly auto or manual. With the
            // slug 2007-mitsubishi-pajero-gls-auto-..., the badge is gls and the transmission is
            // automatic.
            if (badgeParts != null)
            {
                if (car.Badge == ""&& badgeParts.Length > 3)
                {
                    car.Badge = badgeParts[3];
                }
                for (int i = 0; i < badgeParts.Length; i++)
                {
                    if (badgeParts[i] == "auto")
                    {
                        car.Transmission = "automatic";
                        break;
                    }
                    else if (badgeParts[i] == "manual")
                    {
                        car.Transmission = "manual";
                        break;
                    }
                }
            }
            car.Site = "CarSales";

            // just a filter
            if (car.Url == "" || car.Badge.Contains(","))
            {
                // Listings without a details link, or with a comma in the badge, are never added.
                return;
            }

            // The count is checked before adding, so the list can reach 13 cars; later listings on
            // the page are ignored.
            if (items.Count <= 12)
            {
                items.Add(car);
            }
        }
    }
}
