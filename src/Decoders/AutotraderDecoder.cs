/*
 * Scrapes one used-car listing site into Item objects and builds that site's search URLs.
 * GetCarUrlFromSearch turns search filters into a path-style URL. ExtractLinks and
 * ExtractCarsAsync split a results page into per-car segments and collect either links or summary
 * Items. ExtractItem and ExtractCarAsync fill in details from a single car's page. All parsing is
 * plain substring searching for fixed markers. The static lists items and links are shared by
 * every instance and cleared at the start of each extraction, so a caller must use or copy a
 * returned list before the next call.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvvoDex
{
	class AutotraderDecoder
	{
        /// <summary>
        /// Split marker for ExtractLinks. The text before the first marker is page header, and each
        /// later segment holds one car.
        /// </summary>
        const string carsSeperatorString = "ListItem";
        const string odometerString     = "odometer:";
        const string carInfoString      = "dataLayer.push";
        /// <summary>
        /// Keys from the script data: each is matched inside one comma-separated fragment, and the
        /// key plus all double quotes are stripped to leave the bare value.
        /// </summary>
        const string bodyTypeString = "bodytype\":";
        const string conditionString = "condition\":";
        /// <summary>
        /// Used twice: as a key in script fragments by ExtractCarAsync, and as the start of the
        /// visible price in result cards by ExtractCarsAsync.
        /// </summary>
        const string priceString        = ">$";
        const string makeString = "make\":";
        const string modelString = "model\":";
        const string seriesString = "series\":";
        const string catagoryString = "sell_type\":";
        const string colorString = "colour\":";
        const string yearString = "year_from\":";
        const string imageString = ".jpg";
        /// <summary>
        /// Prefix that marks where a car photo URL starts on a line. The URL runs from here to the
        /// first ".jpg" on the same line.
        /// </summary>
        const string imageStartSting = "https://autotraderau-res.cloudinary.com/t_listing_main/inventory";
        const string listIdString = "listing_id\":";
        /// <summary>
        /// Marks the transmission row. The type names below are searched for in the 200 characters
        /// that follow it.
        /// </summary>
        const string transString = "Transmission</td> <td class=";
        const string type1Trans = "Automatic";
        const string type2Trans = "Manual";
        const string type3Trans = "Continuous Variable";


        // ***************************************************************************************
        // SEARCH AND CAR LINK EXTRACT
        // ***************************************************************************************
        static List<string> links = new List<string>();
        static string quaryUrl = "";
        static bool isFast = false;
        /// <summary>
        /// Shared result list. ExtractCarAsync and ExtractCarsAsync clear it on entry, and
        /// ExtractCarsAsync returns this same list object.
        /// </summary>
        public static List<Item> items = new List<Item>();
        /// <summary>
        /// Split marker for ExtractCarsAsync, separating the result cards on a search page.
        /// </summary>
        const string carSperator = "section class=\"row";
        const string carImageUrl = "https://autotraderau-res.cloudinary.com/t_listing_main/";
        const string carUrlString = "<a href=\"";
        const string carUrl = "https://www.autotrader.com.au";
        const string carImage = "<img src=\"";
        /// <summary>
        /// Marks a dealer logo image. When the first img in a card holds this, the search moves on
        /// to the next img.
        /// </summary>
        const string carImageReject = "t_listing_logo";
        const string carYearString = "carListingDrawer--titleYear";
        const string carMakeModel = "strong class=\"mmv\"";
        const string carBadge = " </strong>";
        const string carOdomter = "carListing--mileage";
        const string carIdStart = "https://www.autotrader.com.au/car/";
        const string carDealer = "Dealer:";

        /// <summary>
        /// Splits a detail page so that each segment after the first holds one gallery image entry.
        /// </summary>
        const string itemImagesSeprator = "ImageObject";
        const string itemTitle = "<title>";
        const string itemKm = "odometer:";
        const string itemFuel = "fuelType:\"";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        const string itemImageUrl = "https";

        /// <summary>
        /// Builds one Item from a car detail page and stores it in items. The result is always 0.
        /// It first scans lines for odometer, transmission, the first photo and the data script
        /// line. It then reads body, price, make, model, series, category, colour and year from
        /// that script line's comma-separated fragments. Later matches overwrite earlier ones.
        /// </summary>
        public async Task<int> ExtractCarAsync(string html, string fileName, string location, string url, bool fast)
        {
            // scriptSplit starts as the page lines, so if no data script line exists, the second
            // loop scans the raw lines instead.
            string[] sr = html.Split('\n');
            string[] scriptSplit = sr;
            string data = "";
            int j = 0;
            int i = 0;
            long kmLong = 0;
            isFast = fast;

            items.Clear();

            // Create Item
            Models.Item itemAt = new Models.Item();
            itemAt.Location = location;

            for (int index = 0; index < sr.Length; index++)
            {
                if (sr[index].Contains(odometerString))
                {
                    data = sr[index];
                    j = data.IndexOf(odometerString);
                    if (j > 0)
                    {
                        // Takes at most 10 characters after the marker, and Math.Min stops it
                        // running past a short line. For example, "odometer:45210,x" gives
                        // "45210,x", the comma is at 5, and the value is 45210.
                        data = data.Substring(j + odometerString.Length, Math.Min(10, data.Length - j - odometerString.Length));
                        i = data.IndexOf(",");
                        // If no comma falls inside the 10-character window, KmInt is left
                        // unchanged.
                        if (i > 0)
                        {
                            data = data.Substring(0, i);
                            kmLong = 0;
                            // When parsing fails, TryParse sets kmLong to 0, so KmInt becomes 0
                            // instead of keeping an older value.
                            long.TryParse(data, out kmLong);
                            itemAt.KmInt = (int)kmLong;
                        }
                    }
                }


                if (sr[index].Contains(transString))
                {
                    data = sr[index];
                    j = data.IndexOf(transString);
                    if (j > 0)
                    {
                        // Only the 200 characters from the marker onward are checked, so type
                        // names elsewhere on the line are ignored. The first of Automatic, Manual
                        // or Continuous Variable found wins.
                        data = data.Substring(j, Math.Min(200, data.Length - j));
                        if (data.Contains(type1Trans))
                        {
                            itemAt.Transmission = type1Trans;
                        }
                        else if (data.Contains(type2Trans))
                        {
                            itemAt.Transmission = type2Trans;
                        }
                        else if (data.Contains(type3Trans))
                        {
                            itemAt.Transmission = type3Trans;
                        }
                    }
                }


                if (sr[index].Contains(imageString))
                {
                    // Keeps only the first photo found. Later lines holding ".jpg" are skipped
                    // once Image is set.
                    if (itemAt.Image == "")
                    {
                        data = sr[index];
                        j = data.IndexOf(imageStartSting);
                        if (j > 0)
                        {
                            i = data.IndexOf(imageString);
                            if (i > 0)
                            {
                                // The length i - j + 4 keeps the ".jpg" suffix. For example, a
                                // prefix at 10 and ".jpg" at 60 gives 54 characters.
                                data = data.Substring(j, i - j + imageString.Length);
                                itemAt.Image = data;
                            }
                        }
                    }
                }

                if (sr[index].Contains(carInfoString))
                {
                    data = sr[index];
                    // Each matching line replaces scriptSplit, so the last data script line on the
                    // page is the one parsed.
                    scriptSplit = data.Split(',');
                }
            }
            itemAt.Url = url;

            long price = 0;
            // For a fragment such as "make":"Mazda", removing the key and the quotes leaves Mazda.
            // If a key appears in several fragments, the later fragment wins.
            for (int y = 0; y < scriptSplit.Length; y++)
            {
                if (scriptSplit[y].Contains(bodyTypeString))
                {
                    data = scriptSplit[y].Replace(bodyTypeString, string.Empty).Replace("\"", string.Empty);
                    itemAt.BodyType = data;
                }

                // Condition and sell type both write Catagory, so whichever fragment comes later
                // in the array decides the value.
                if (scriptSplit[y].Contains(conditionString))
                {
                    data = scriptSplit[y].Replace(conditionString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Catagory = data;
                }

                if (scriptSplit[y].Contains(priceString))
                {
                    data = scriptSplit[y].Replace(priceString, string.Empty).Replace("\"", string.Empty);
                    price = 0;
                    // A fragment that is not purely digits after stripping fails to parse, which
                    // sets PriceInt to 0.
                    long.TryParse(data, out price);
                    itemAt.PriceInt = (int)price;
                }

                if (scriptSplit[y].Contains(makeString))
                {
                    data = scriptSplit[y].Replace(makeString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Make = data;
                }

                if (scriptSplit[y].Contains(modelString))
                {
                    data = scriptSplit[y].Replace(modelString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Model = data;
                }

                if (scriptSplit[y].Contains(seriesString))
                {
                    data = scriptSplit[y].Replace(seriesString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Badge = data;
                }

                if (scriptSplit[y].Contains(catagoryString))
                {
                    data = scriptSplit[y].Replace(catagoryString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Catagory = data;
                }

                if (scriptSplit[y].Contains(catagoryString))
                {
                    data = scriptSplit[y].Replace(catagoryString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Catagory = data;
                }

                if (scriptSplit[y].Contains(colorString))
                {
                    data = scriptSplit[y].Replace(colorString, string.Empty).Replace("\"", string.Empty);
                    itemAt.Color = data;
                }

                if (scriptSplit[y].Contains(yearString))
                {
                    data = scriptSplit[y].Replace(yearString, string.Empty).Replace("\"", string.Empty);
                    // Reuses price as a scratch value for the year. It is reset to 0 so a failed
                    // parse gives YearInt 0.
                    price = 0;
                    long.TryParse(data, out price);
                    itemAt.YearInt = (int)price;
                }

            }

            itemAt.Site = "AutoTrader";

            if (items.Count <= 12)
            {
                items.Add(itemAt);
            }

            return 0;
        }

        /// <summary>
		/// URL HAS hef IN IT
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		string ExtractCarUrl(string url)
        {
            int i = 0;
            int j = 0;
            string urlOut = "";

            i = url.IndexOf("https://www.");
            j = url.IndexOf("}", i + 1);
            if ((i > 0) && (j > 0))
            {
                urlOut = url.Substring(i, j - i - 1);
            }

            return urlOut;
        }

        /// <summary>
        /// Builds a path-style search URL. Segments are appended in this fixed order: category,
        /// make/model/badge, location, price, seats, year, transmission, km, then the page query.
        /// </summary>
        public static string GetCarUrlFromSearch(	string yearMin,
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

            // Defaults used when only one price bound is given. For example, priceMin "$5,000"
            // alone gives "/$5000-$500000".
            Int32 priceFrom = 600;
            Int32 priceTo = 500000;

            Int32 intMin = 0;
            Int32 intMax = 500000;

            Int32 intValue = 0;
            string category_1 = "";

            string url = "";
            
            string pageUrl = "";

            // PAGE - page=0 is page 1 
            if (page >= 1)
            {
                // page is zero-based: page 1 adds "?page=2", and page 0 adds nothing.
                pageUrl = "?page=" + (page + 1).ToString();
            }

            if (priceMin != "" && priceMin != null)
            {
                intValue = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                // Dollar signs and commas are removed first. Text that still fails to parse gives
                // a bound of 0.
                Int32.TryParse(priceMin, out intValue);
                priceFrom = intValue;
            }

            if (priceMax != "" && priceMax != null)
            {
                intValue = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out intValue);
                priceTo = intValue;
            }

            if (kmMin != "" && kmMin != null)
            {
                intValue = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out intValue);
                intMin = intValue;
            }

            if (kmMax != "" && kmMax != null)
            {
                intValue = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out intValue);
                intMax = intValue;
            }
            
            // CATAGORY
            if (category.ToLower() == "dealer")
            {
                category_1 = "/dealer-used";
            }
            else if (category.ToLower() == "private")
            {
                category_1 = "/used";
            }

            // LOCATION
            if (location != null && location != "")
            {
                location = "/" + location;
            }

            // An empty upper year becomes 2020 and an empty lower year becomes 1960, so yearQ
            // always has both ends.
            if (yearMax == "" && yearMax != null)
            {
                yearMax = "2020";
            }

            if (yearMin == "" && yearMin != null)
            {
                yearMin = "1960";
            }

            string priceQ = "";
            // The price segment is left out only when both bounds are empty strings. Otherwise the
            // missing bound takes its default.
            if (priceMin == "" && priceMax == "")
            {
                priceQ = "";
            }
            else
            {
                priceQ = "/$" + priceFrom.ToString() + "-$" + priceTo.ToString();
            }

            string seatsQ   = "";
            if (seats != null && seats != "")
            {
                // The seat count is used for both ends of the range, so "5" gives "/5-5-seat".
                seatsQ = "/" + seats + "-" + seats + "-seat";
            }

            string yearQ = "/" + yearMin + "-" + yearMax;
            string transQ = "";
            if (trans != null && trans != "")
            {
                transQ = "/" + trans;
            }

            // NO SPACES IN THESE
            string kmsQ = "";
            // kmMax "100,000 km" with no minimum gives "/under-100000km". Adding kmMin "20000"
            // gives "/20000-100000km".
            if (intMin == 0)
            {
                kmsQ = "/under-" + intMax.ToString() + "km";
            }
            else
            {
                kmsQ = "/" + intMin.ToString() + "-"  + intMax.ToString() + "km";
            }


            // STRING BUILD
            if (yearMin == "" && yearMax == "")
            {
                yearQ = "";
            }

            // The km segment is dropped only when both km filters are empty strings.
            if (kmMin == "" && kmMax == "")
            {
                kmsQ = "";
            }

            string cars = "";
            // Each later check replaces cars, so the deepest complete chain of make, model and
            // badge is used. A model or badge without a make adds nothing.
            if (make != "" && make != null)
            {
                cars = "/" + make;
            }

            if (make != "" && make != null
                    && model != "" && model != null)
            {
                cars = "/" + make + "/" + model;
            }

            if (make != "" && make != null
                && model != "" && model != null
                && badge != "" && badge != null
                )
            {
                cars = "/" + make + "/" + model + "/" + badge;
            }

            url =   "https://www.autotrader.com.au/for-sale" +
                    category_1 +
                    cars +
                    location     +
                    priceQ + 
                    seatsQ +
                    yearQ + 
                    transQ + 
                    kmsQ +
                    pageUrl;

            return url;
        }

        /// <summary>
        /// Splits a results page on the card marker, skips the header segment, and pulls one URL
        /// per card. Duplicates are removed by a linear scan, so an empty string from a card with
        /// no URL is added at most once. It returns the shared links list.
        /// </summary>
        public List<string> ExtractLinks(
                                        string htmlData, 
                                        string csvFileLocation,
                                        string location,
                                        string _quaryUrl)
        {
            string[] sr = htmlData.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string urlCar = "";
            bool found = false;

            quaryUrl = _quaryUrl;
            links.Clear();

            for (int i = 1; i < sr.Length; i++)
            {
                string data = sr[i];
                found = false;

                urlCar = ExtractCarUrl(data);
                for(int l = 0; l < links.Count; l++)
                {
                    if(links[l] == urlCar)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found){
                    links.Add(urlCar);
                }
            }
            return links;
        }

        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword after it. For
        /// example, data "a&gt;42&lt;b" with "&gt;" and "&lt;" gives "42". It returns "" when the
        /// keyword is missing, the end is missing, or the end comes right after the keyword.
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string car = "";
            int i = 0;
            int j = 0;

            // LOCATION - URL
            i = data.IndexOf(keyword);
            if (i >= 0)
            {
                car = data.Substring(i + keyword.Length);

                j = car.IndexOf(endKeyword);
                if (j > 0)
                {
                    car = car.Substring(0, j);
                    return car;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the first state code, in array order, that appears anywhere in the text as a
        /// case-sensitive substring. It returns "" if none appear.
        /// </summary>
        private string GetLocation(string data)
        {
            string[] states = new string[]
            {
                "NSW",
                "VIC",
                "QLD",
                "WA",
                "NT", "SA", "ACT", "TAS"
            };

            for(int i = 0; i < states.Length; i++)
            {
                if(data.Contains(states[i]))
                {
                    return states[i];
                }
            }

            return "";
        }


        /// <summary>
        /// Fills the passed Item in place and returns that same object. It sets km text, fuel,
        /// description text, the page title up to "|" as Description, and a gallery list without
        /// duplicate sources.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "AutoTrader";

            item.Km = ExtractKeyword(html, odometerString, ",");
            item.FuelType = ExtractKeyword(html, itemFuel, "\"").Replace("\n", "").Replace(" ", "").Replace("<td>", "");
            item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", "").Replace("\t", "").Replace("<br/>", "").Replace("<ol><li>", "").Replace("</li></ol>", "");

            item.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ", "").Replace("-", " ");

            string[] imageStr = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);

            if(imageStr.Length == 0)
            {
                ImageItem ii = new ImageItem();
                ii.Source = item.Image;
                item.Images.Add(ii);
            }

            for (int i = 1; i < imageStr.Length; i++)
            {
                ImageItem ii = new ImageItem();
                // Each gallery source is "https" plus everything after the first "https" in the
                // segment, up to the next quote.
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
        /// Turns a search results page into summary Items. Segments 1 to Length-2 are read, so the
        /// text before the first card and the final segment are not parsed. Cards whose make and
        /// model both stay "-" are not added.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, 
                                               string _location, string quaryUrl, bool fast = false)
        {
            string[] sr = html.Split(new string[] { carSperator }, StringSplitOptions.None);
            string car = "";
            int number = 0;
            items.Clear();
            
            for (int i = 1; i < sr.Length-1; i++)
            {
                string data = sr[i];
                Models.Item item = new Item();

                item.Site = "Autotrader";

                // URL
                if (item.Url == "")
                {
                    // The card's href is relative, so it is appended to the site root.
                    item.Url = carUrl + ExtractKeyword(data, carUrlString, "\"");
                }

                // PRICE
                car = ExtractKeyword(data, priceString, "<").Replace(",", string.Empty);
                int.TryParse(car, out number);
                item.PriceInt = number;

                // IMAGE
                if (item.Image == "")
                {
                        item.Image = ExtractKeyword(data, carImage, "\"");
                    if (item.Image.Contains(carImageReject))
                    {
                        // Finds where the logo URL sits, then searches again from there, so the
                        // next img tag after the logo is taken.
                        int x1 = data.IndexOf(item.Image);
                        if (x1 > 0)
                        {
                            car = data.Substring(x1);
                            item.Image = ExtractKeyword(car, carImage, "\"");
                        }
                    }
                }
                item.Source = "sites/autotrader.png";

                // YEAR
                if (item.YearInt == -1)
                {
                    // Takes the text after the year class up to " <", removes spaces, and then
                    // keeps what lies between ">" and "<".
                    car = ExtractKeyword(data, carYearString, " <").Replace(" ", string.Empty);
                    car = ExtractKeyword(car, ">", "<");
                    int.TryParse(car, out number);
                    item.YearInt = number;
                }

                // MAKE and MODEL
                car = ExtractKeyword(data, carMakeModel, "span");
                car = ExtractKeyword(car, ">", " <");
                // Make and model are set only when the title has exactly two words. "Mazda CX-5"
                // fills both, while a three-word title leaves them unchanged.
                string[] makeModelParts = car.Split(new string[] { " " }, StringSplitOptions.None);
                if (makeModelParts.Length == 2)
                {
                    item.Make = makeModelParts[0];
                    item.Model = makeModelParts[1];
                }

                // KM - IN CASE NO JSON
                if (item.KmInt == -1)
                {
                    // After the mileage class, spaces and commas are removed, and then the digits
                    // before "km" are kept. For example, ">45,210 km" becomes 45210.
                    car = ExtractKeyword(data, carOdomter, "span").Replace(" ", string.Empty).Replace(",", string.Empty);
                    car = ExtractKeyword(car, ">", "km").Replace(" ", string.Empty).Replace(",", string.Empty);
                    int.TryParse(car, out number);
                    item.KmInt = number;
                }

                // LOCATION - IN CASE NO JSON
                if (item.Location == "-")
                {
                    item.Location = GetLocation(data);
                }

                // CATAGORY - IN CASE NO JSON
                if (item.Catagory == "-")
                {
                    // A card is Dealer when its text contains "Dealer:". Otherwise it is Private.
                    if (data.Contains(carDealer))
                    {
                        item.Catagory = "Dealer";
                    }
                    else
                    {
                        item.Catagory = "Private";
                    }
                }

                // Any "Auto" in the card counts as automatic and is checked before Manual, so it
                // wins when both appear.
                if (data.Contains("Auto"))
                {
                    item.Transmission = type1Trans;
                }
                else if (data.Contains(type2Trans))
                {
                    item.Transmission = type2Trans;
                }

                if (item.Make != "-" || item.Model != "-")
                {
                    items.Add(item);
                }
            }

            return items;
        }
    }
}
