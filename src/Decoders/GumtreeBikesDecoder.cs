/*
 * Builds search addresses for motorcycle listings from filter inputs, and parses listing-page HTML
 * into Item objects. GetBikeUrlFromSearch turns each filter into a path segment plus a price
 * query, using the small mapping helpers, and stores the requested location and badge in static
 * fields. ExtractBikesAsync splits the HTML into one chunk per listing and reads each field with
 * ExtractKeyword, which takes the text between a start marker and an end marker. Results go into
 * the static items list, which each call clears first. GetCarFoundCount reads the total result
 * count from the same HTML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using EvvoDex.Models;
using Xamarin.Forms;

namespace EvvoDex
{
    /// <summary>
    /// Static fields (items, links, request values) are shared by every instance, so the list
    /// returned by one instance's ExtractBikesAsync is the same object the next call on any
    /// instance clears.
    /// </summary>
    class GumtreeBikesDecoder
    {
        /// <summary>
        /// Splitting the page on this marker gives one chunk per listing; the chunk before the
        /// first marker holds no listing and is skipped.
        /// </summary>
        const string bikeSplit = ",\"description\"";
        const string bikeImageSplit = "extraImageUrls";
        const string locationSperatorString =  "/suburb-";
        /// <summary>
        /// Each marker is the text just before a value, so ExtractKeyword returns the value itself
        /// without the marker.
        /// </summary>
        const string locationStartString = "locationState\":\"";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "year='";
        /// <summary>
        /// The marker ends with "$", so the extracted price starts at its first digit.
        /// </summary>
        const string priceString = "priceText\":\"$";
        const string bodyString = "Category\">";
        const string colorString = "colour\" value=";
        /// <summary>
        /// The odometer value is cut at the first space, so "12,345 km" yields "12,345", which
        /// becomes 12345 once the comma is stripped.
        /// </summary>
        const string odometerString = "carmileageinkms\",\"name\":\"";
        /// <summary>
        /// The extracted path is appended to urlStartString to form the listing address.
        /// </summary>
        const string urlString = ",\"url\":\"";
        const string urlStartString = "https://www.gumtree.com.au";
        const string imageString = "mainImageUrl\":\"";
        const string titleStartString = "title\":\"";
        const string titleEndString = "\"";
        const string transString = "transmission\" value=";
        const string carCountStartString = "numberFound\":";


        /// <summary>
        /// Returns true only when make and model are both non-empty and each is at most 15
        /// characters; for example, Make "Ducati" and Model "Monster" pass.
        /// </summary>
        private bool CheckCar(Item item)
        {
      
            if (item.Make == "" || item.Make == null || item.Model == "" || item.Model == null)
            {
                return false;
            }
            if (item.Model.Length>15 || item.Make.Length > 15)
            {
                return false;
            }

            return true;
        }

       
        /// <summary>
        /// Removes every space first, then returns empty if more than 15 characters remain;
        /// otherwise it cuts at the first "&lt;" unless that is at index 0. For example, "Red
        /// &lt;b&gt;" becomes "Red&lt;b&gt;", "&lt;" is found at 3, and the result is "Red".
        /// </summary>
        private string TrimString(string line)
        {
            line = line.Replace(" ", string.Empty);
            int i = line.IndexOf("<");
            if (line.Length> 15)
            {
                return "";
            }
            if(i>0 && i < line.Length)
            {
                line = line.Substring(0,i).Trim();
            }

            return line;
        }

        string carMakeLine =">Make<";
        string carModeLine = ">Model<";
        string BadgeLine = ">Variant<";
        string carBodyTypeLine = ">Body Type<";
        string carYearLine = ">Year<";
        string carKilometersLine = ">Kilometres<";
        string carTransmissionLine = ">Transmission<";
        string carFuelLine = ">Fuel Type<";
        string sellerTypeLine = ">Seller Type<";
        string priceLine = "title__price\"><span class=\"user-ad-price__price\">";
        string imageLine = "https://i.ebayimg.com";
        string imageNotLine = "null.jpg";
        string imageExtention1 = ".JPG";
        string imageExtention2 = ".PNG";

        string privateUrlSring = "forsaleby-ownr";
        string dealerUrlString = "forsaleby-delr";


        string carsPrices = "class=\"user-ad-price__price\">$";
        string carsTitle = " aria-label=\"";
        string carsUrlEnd = "\" id=";
        string carsUrlBase = "https://www.gumtree.com.au/s-ad/";
        string carsKm = "carmileageinkms\",\"name\":\"";
        string carKmEndKeyword = " km";
        string carTransKeyword = "cartransmission\",\"name\":\"";
        string carTitleKeyword = "ariaLabel\":\"";
        string carPrice = "Price: $";
        string carUrl = "url\":\"";
        string carImageStart = "mainImageUrl\":\"";
        string carIsWanted = "iswanted\":true";
        string carIsSwape = "isswaptrade\":true";
        string carIsByDealer = "isPostedByCarDealer\":true";
        string carCarbody = "carbodytype\",\"name\":\"";

        /// <summary>
        /// Searches case-insensitively in the order amt, manual, automatic, and returns the first
        /// word found in lowercase, or null when none match. For example, "Manual 6sp" gives
        /// "manual".
        /// </summary>
        private string ExtractTransmission(string line)
        {
            string[] trannyLookup = { "amt", "manual", "automatic" };
            for (int i=0; i< trannyLookup.Length; i++)
            {
                if(line.ToLower().Contains(trannyLookup[i]))
                {
                    return trannyLookup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Tries years 1920 to 2018 in ascending order, so the lowest year present wins: "2005
        /// model, rebuilt 1995" gives 1995. Digits inside longer numbers also match, and 0 means no
        /// year was found.
        /// </summary>
        private int ContainsYear(string line)
        {
            for (int i=1920; i< 2019; i++)
            {
                if (line.Contains(i.ToString()))
                {
                    return i;
                }
               
            }
            return 0;
        }
        /// <summary>
        /// Set by GetBikeUrlFromSearch on every call, so it always holds the last request's
        /// location or an empty string.
        /// </summary>
        static string locationRequsted = "";
        public static string badgeSearch = "";

        /// <summary>
        /// Indexed by the caller's makeIndex, where 0 means no make filter. The chosen entry is
        /// lowercased and put into the URL as spelled here.
        /// </summary>
        static string[] makeArray = {"Any make",
            "BMW",
            "canam",
            "Ducati",
            "harly",
            "Honda",
            "Husqvarna",
            "kawski",
            "KTM",
            "Suzuki",
            "Triumph",
            "Vespa",
            "yamha",
            "Adly", "Aeon", "AJP", "AJS", "Alfer", "American Ironhorse", "Apex", "Aprilia", "Ariel", "ATK", "Benelli", "Beta", "Big Bear Choppers", "Big Dog", "Bimota", "BMW", "Bobber", "Bolwell Scoota", "Boom Trike", "braaap", "Brough Superior", "BSA", "Buell", "BUG", "Bultaco", "Cafe Racer", "Cagiva", "Can-Am", "CCM", "CFMOTO.", "Chang Jiang", "Chopper", "Confederate", "Daelim", "Derbi", "Deus Ex Machina", "Ducati", "EBR", "EMoS", "Evoke", "Exile", "Fantic", "Fonzarelli", "FYM", "GasGas", "Gilera", "harly", "Hartford", "Hercules", "Honda", "Husaberg", "Husqvarna", "Hyosung", "IKONIK", "Indian", "John Deere", "Kawasaki", "KTM", "Kymco", "Lambretta", "Laverda", "Linhai", "LML Scooter", "Maico", "Matchless", "motoguzzi", "Moto Morini", "MUTT", "MV Agusta", "NCR", "Norton", "scotr", "oztrike", "Peugeot", "PGO", "Piaggio", "Polaris", "Pro-One", "Race Bike", "Rickman", "ROKON", "royalenfield", "Sachs", "Scomadi", "Scootarelli", "Scorpion Trikes", "Sherco", "SKAD", "Skyteam", "Sol Invictus Motorcycle Co.", "Super Soco", "Suzuki", "SWM", "SYM", "Synergy", "TGB", "Thumpstar", "TM", "Torino", "TORROT", "TouroZ", "Trike", "Triumph", "Ural", "Velocette", "Vespa", "Victory", "Vincent HRD", "Vmoto", "yamha", "YCF", "Znen", "Zongshen", "Zoot" };

        /// <summary>
        /// Shared by all instances and cleared at the start of each ExtractBikesAsync, which
        /// returns this same list object.
        /// </summary>
        public static List<Item> items = new List<Item>();
        static List<string> links = new List<string>();

        static string quaryUrl = "";
        static bool isFast = false;



        /// <summary>
        /// Returns the text between the first '&gt;' and the first '&lt;', or empty when '&lt;' is
        /// at index 0 or absent. For example, "a&gt;Red&lt;/a&gt;" has '&gt;' at 1 and '&lt;' at 5,
        /// so the result is "Red".
        /// </summary>
        private string ExtractStringValue(string data)
        {
           
            int start, stop;
            string retData = "";

            start = data.IndexOf('>') + 1;
            stop = data.IndexOf('<');

            if(start > 0 && stop >0)
            retData = data.Substring(start, stop - start);
            return retData;
        }

        /// <summary>
        /// Takes the text after priceLine up to the next '&lt;' and strips "$" and commas, so
        /// "12,500&lt;" gives "12500". It returns empty when the marker is missing or at position
        /// 0.
        /// </summary>
        private string ExtractStringValuePrice(string data)
        {

            int start, stop;
            string retData = "";

            start = data.IndexOf(priceLine);
            if (start > 0)
            {
                string substring = data.Substring(start + priceLine.Length);
                stop= substring.IndexOf('<');
                if (stop > 0)
                {
                    retData = substring.Substring(0, stop).Replace("$", string.Empty).Replace(",", string.Empty);

                }

            }
            
            return retData;
        }
        /// <summary>
        /// Same steps as ExtractStringValuePrice, with the start marker passed in by the caller.
        /// </summary>
        private string ExtractStringValuePrices(string data, string keyword)
        {

            int start, stop;
            string retData = "";

            start = data.IndexOf(keyword);
            if (start > 0)
            {
                string substring = data.Substring(start + keyword.Length);
                stop = substring.IndexOf('<');
                if (stop > 0)
                {
                    retData = substring.Substring(0, stop).Replace("$", string.Empty).Replace(",", string.Empty);
                   
                }

            }

            return retData;
        }

        /// <summary>
        /// Starts at the first image host prefix and cuts at the first ".JPG", then tries ".PNG",
        /// appending the matched extension. Matching is case-sensitive, so ".jpg" is not found, and
        /// the result is empty when neither extension appears.
        /// </summary>
        private string ExtractStringValueImage(string data)
        {

            int start, stop;
            string retData = "";

            start = data.IndexOf(imageLine);
            string subData = data.Substring(start);
            stop = subData.IndexOf(imageExtention1);
            if (stop > 0)
            {
                retData = subData.Substring(0, stop) + imageExtention1;
            }
            else
            {
                stop = subData.IndexOf(imageExtention2);
                if (stop > 0)
                {
                    retData = subData.Substring(0, stop) + imageExtention2;
                }
            }
            return retData;
        }


        /// <summary>
        /// Core field reader for the listing chunks: it returns the text between the first keyword
        /// and the next endKeyword. It returns empty when the keyword is absent or at position 0,
        /// or when the end marker is missing or directly follows the keyword. For example, with
        /// keyword title":" and end "\"", a chunk containing title":"2015 Honda CBR500R" yields
        /// "2015 Honda CBR500R".
        /// </summary>
        private string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string retData = "";
            int start =0;
            int stop=0;

            start = data.IndexOf(keyword);
            if (start > 0)
            {
                retData = data.Substring(start + keyword.Length);
                stop = retData.IndexOf(endKeyword);
                if (stop > 0)
                {
                    retData = retData.Substring(0,stop);
                    return retData;
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a state abbreviation to a location key that always starts with "/" plus aux. An
        /// unknown, empty or null state gets only the shared prefix, which means no location
        /// filter.
        /// </summary>
        static string SateToGumtreeKey ( string state, string aux)
        {
            switch(state)
            {
                case "ACT":
                    return "/" + aux + "c18626l3008838";
                case "NSW":
                    return "/" + aux + "c18626l3008839";
                case "NT":
                    return "/" + aux + "c18626l3008840";
                case "QLD":
                    return "/" + aux + "c18626l3008841";
                case "SA":
                    return "/" + aux + "c18626l3008842";
                case "TAS":
                    return "/" + aux + "c18626l3008843";
                case "VIC":
                    return "/" + aux + "c18626l3008844";
                case "WA":
                    return "/" + aux + "c18626l3008845";
                default:
                    return "/" + aux + "c18626";
            }

        }

       /// <summary>
       /// Known display names map to fixed segments. Any other value is inserted verbatim, case
       /// preserved, and an empty or null body adds no segment.
       /// </summary>
       static string BodyToGumTree (string body)
        {
            if (body == "" || body == null) return "";
            switch (body)
            {
                case "Sedan":
                    return "motorcyclesbodytype-sedan/";
                case "Convertible":
                    return "motorcyclesbodytype-conv/";
                case "Coupe":
                    return "motorcyclesbodytype-coup/";
                case "Hatch":
                    return "motorcyclesbodytype-htchbck/";
                case "Light Truck":
                    return "motorcyclesbodytype-truk/";
                case "Van":
                    return "motorcyclesbodytype-vanmini/";
                default:
                    return "motorcyclesbodytype-" + body + "/";
            }
       }

        /// <summary>
        /// Maps a seller type to its path segment; unknown, empty or null types add nothing to the
        /// URL.
        /// </summary>
        static string TypeToGumTree(string type)
        {
            if(type == "" || type == null)
            {
                return "";
            }
            switch (type)
            {
                case ("Private"):
                    return "forsaleby-ownr/";
                case ("Dealer"):
                    return "forsaleby-delr/";
                case ("New"):
                    return "forsaleby-delrnew/";
                case ("Demo"):
                    return "forsaleby-dealer_demo/";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Defaults the price range to 600–500000 when no bounds are given. A non-empty keyword
        /// returns a keyword search and ignores every other filter, but location and badge are
        /// stored in the static fields either way.
        /// </summary>
        public static string GetBikeUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, 
            string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword,int makeIndex)
        {
            int priceValue = 0;
            int priceMinValue = 600;
            int priceMaxValue = 500000;
            int kmMinValue = 0;
            int kmMaxValue = 500000;
            string kmRange = "";
            string yearRange = "";
            // the ranges go into the url only when the user set them
            bool anyKm = (kmMin == "" || kmMin == null) && (kmMax == "" || kmMax == null);
            bool anyYear = (yearMin == "" || yearMin == null) && (yearMax == "" || yearMax == null);

            // An out-of-range makeIndex keeps the make argument exactly as passed.
            if(makeIndex < makeArray.Length)
            {
                // the first entry is "Any make"
                make = makeIndex == 0 ? "" : makeArray[makeIndex].ToLower();
            }
            
            if (location != "" && location != null)
            {
                locationRequsted = location;
            }
            else
            {
                locationRequsted = "";
            }
           
            badgeSearch = badge;
            
            // TryParse sets the value to 0 on failure, so "abc" turns the bound into 0. For
            // example, "$1,500" becomes "1500" and then 1500.
            if (priceMin != "" && priceMin != null)
            {
                priceValue = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out priceValue);
                priceMinValue = priceValue;
            }
            if (priceMax != "" && priceMax != null)
            {
                priceValue = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out priceValue);
                priceMaxValue = priceValue;
            }
            // Strips commas and " km", so "10,000 km" becomes 10000.
            if (kmMin != "" && kmMin != null)
            {
                priceValue = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out priceValue);
                kmMinValue = priceValue;
            }
            if (kmMax != "" && kmMax != null)
            {
                priceValue = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out priceValue);
                kmMaxValue = priceValue;
            }

            // Only an empty string gets the default; a null bound stays null and adds nothing when
            // concatenated. For example, yearMin "2010" with yearMax "" gives
            // "motorcyclesyear-2010__" followed by next year.
            if (yearMax == "" && yearMax != null)
            {
                // next year's models are sold from late this year
                yearMax = (DateTime.Now.Year + 1).ToString();
            }
            if (yearMin == "" && yearMin != null)
            {
                yearMin = "0";
            }
            // One given bound is enough to add the range, with the other side at its default; for
            // example, kmMax "20,000" alone gives "motorcyclesmileageinkms-0__20000/".
            if (!anyKm)
            {
                kmRange = "motorcyclesmileageinkms-" + kmMinValue + "__" + kmMaxValue + "/";
            }
            if (!anyYear)
            {
                yearRange = "motorcyclesyear-" + yearMin + "__" + yearMax + "/";
            }

            string goodMake = "";

            if (make != "" && make != null)
            {
                goodMake = "motorcyclesmake-" + make.ToLower() + "/";
            }

            // When a model is also given, this segment replaces the make-only one, and the model
            // comes before the make.
            if (make != "" && make != null && model != "" && model != null)
            {
                goodMake = "model-" + model.ToLower() + "/" + "motorcyclesmake-" + make.ToLower() + "/";
            }

            // Any value other than "automatic" (case-insensitive) becomes the manual code; an
            // empty trans adds nothing to the URL.
            if (trans != "" && trans != null)
            {
                if (trans.ToLower() == "automatic")
                {
                    trans = "motorcyclestransmission-a/";
                }
                else
                {
                    trans = "motorcyclestransmission-m/";
                }
            }
            if (seats != "" && seats != null)
            {
                string newSeats = seats + "+seats/";
            }

            // The keyword is inserted into the path as typed, with no encoding.
            if (keyword != "" && keyword != null)
            {
                return "https://www.gumtree.com.au/" + keyword + "/k0";
            }
            else {
                // the state key starts with its own "/"
                return "https://www.gumtree.com.au/s-motorcycles/" + TypeToGumTree(category) + BodyToGumTree(body) + goodMake + trans + kmRange + yearRange
                    + SateToGumtreeKey(location, "").Substring(1) + "?price=" + priceMinValue + ".00__" + priceMaxValue + ".00";
            }
        }

        /// <summary>
        /// Reads the digits after the count marker up to the next comma, so "numberFound":57, gives
        /// 57. It returns 0 when the marker is missing or at position 0, when no comma follows, or
        /// when the text does not parse.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int start = 0;
            int stop = 0;
            string countString = "";
            int count = 0;

            start = html.IndexOf(carCountStartString);
            if (start > 0)
            {
                countString = html.Substring(start + carCountStartString.Length);
                stop = countString.IndexOf(",");
                if (stop > 0)
                {
                    countString = countString.Substring(0, stop);
                    int.TryParse(countString, out count);
                    return count;
                }
            }
            return 0;
        }

       /// <summary>
       /// Returns null when the page contains no listing marker; otherwise it returns up to 13
       /// parsed listings in page order.
       /// </summary>
       public List<Item> ExtractBikesAsync(string html, string fileName, string _location, string quaryUrl,bool fast = false)
        {
            string[] htmlSplit = html.Split(new[] { bikeSplit }, StringSplitOptions.None);
            string[] htmlImageSplit = html.Split(new[] {  bikeImageSplit }, StringSplitOptions.None);
         
            string listing = "";
            
            int number = 0;
            string[] headings = null;


            // Clearing the static list also empties any list a caller kept from the previous call.
            items.Clear();

            if (htmlSplit.Length ==1)
            {
                return null;
            }

      

            // Starts at 1 because chunk 0 is the text before the first listing marker.
            for (int i = 1; i < htmlSplit.Length; i++)

            {
               
                Item item = new Item()
                {
                    Site = "GumTree"
                };

                listing = htmlSplit[i];
                item.Location = ExtractKeyword(listing, locationStartString, "\"");

                // Asterisks and commas are removed before parsing, so "12,990*" gives 12990. A
                // failed parse sets number to 0, so no value carries over from the previous
                // listing.
                int.TryParse(ExtractKeyword(listing, priceString, "\"").Replace("*", string.Empty).Replace(",", string.Empty), out number);
                item.PriceInt = number;

                int.TryParse(ExtractKeyword(listing, odometerString, " ").Replace(",", string.Empty), out number);
                item.KmInt = number;
               
                // If no url is found, Url is just the site base.
                item.Url = urlStartString + ExtractKeyword(listing, urlString, "\"");
                item.Image = ExtractKeyword(listing, imageString, "\"");
                item.Source = "https://blog.gumtree.co.za/wp-content/uploads/2017/04/Gumtree-Logo.png";

                // get bits from title
                headings = ExtractKeyword(listing, titleStartString, "\"").Split(new[] { " " }, StringSplitOptions.None);
                // The title is split on spaces. A leading number is taken as the year, and the
                // next two words become make and model. For example, "2015 Honda CBR500R" gives
                // year 2015, make Honda, model CBR500R; "Honda CBR500R ABS Red" gives make Honda,
                // model CBR500R.
                if (headings.Length >= 3)
                {
                    int headingsIndex = 0;
                    int.TryParse(headings[headingsIndex], out number);
                    if(number != 0)
                    {
                        headingsIndex++;
                        item.YearInt = number;
                    }
                    
                    item.Make = headings[headingsIndex++];
                    item.Model = headings[headingsIndex++];
                    // A badge is taken only when the title has exactly four words, so "2015 Honda
                    // CBR500R ABS" gives badge ABS, and words after the fourth are never read.
                    if (headings.Length == 4)
                    {
                        item.Badge = headings[headingsIndex++];
                    }
                }

                // Every parsed listing gets the same Id, "-1".
                item.Id = "-1";
                    

                    // A listing whose badge or model is over 20 characters is skipped.
                    if(item.Badge.Length >20 || item.Model.Length >20)
                    {
                        continue;
                    }
                // The check allows adding while the count is 0 through 12, so at most 13 items are
                // kept; later listings are parsed but dropped.
                if(items.Count<= 12)
                {
                    items.Add(item);
                }
            }

         

            // The static list itself is returned, so callers share it with later calls.
            return items;
        }
    }
}
