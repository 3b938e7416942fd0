/*
 * Scrapes car listings from the Trading Post site: it builds search-result URLs, reads the total
 * hit count, and turns results and detail pages into Item objects by cutting the HTML at fixed
 * marker strings with IndexOf, Substring and Split rather than parsing it. A caller builds a query
 * with GetCarUrlFromSearch, fetches that page, then passes its HTML to ExtractCarsAsync or
 * ExtractLinks; a listing's own page can then go to ExtractItem to fill in detail fields on an
 * Item it already holds. State is kept in static fields shared by all instances: the Links and
 * items lists are cleared and refilled on each call and returned by reference, and
 * GetCarUrlFromSearch records the requested location. When a marker is missing, the helpers yield
 * empty strings, 0 or -1 rather than throwing.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xamarin.Essentials;

namespace EvvoDex
{
    public class TradingPostDecoder
    {
        /// <summary>
        /// Set by GetCarUrlFromSearch to the requested location, or "" when none is given; it is
        /// static, so every instance sees the latest request.
        /// </summary>
        static string locationRequsted = "";
        /// <summary>
        /// ExtractLinks splits a results page on this marker, and each piece after the first holds
        /// one listing.
        /// </summary>
        const string carsSeperatorString = "data-an-sellertype";
        /// <summary>
        /// Used twice: as the search key in CarGetUrl, so only the path after the host is kept, and
        /// as the prefix rebuilt onto each listing's relative href in ExtractCarsAsync.
        /// </summary>
        const string carUrlString = @"https://www.tradingpost.com.au";
        const string carUrlHeaderString = "http://www.tradingpost.com.au";
        const string priceString = ">$";
        const string urlString = " href=\"";
        const string priceRemoveString = "(Excl. Govt Charges)";
        const string yearString = "Year</dt><dd>";
        const string makeString = "</dd><dt>Make</dt><dd";
        const string modelString = "<dt>Model</dt><dd";
        /// <summary>
        /// The gap before KM is a non-breaking space (U+00A0), so an odometer written with a plain
        /// space will not match.
        /// </summary>
        const string odometerString = "\u00A0KM";
        const string badgeString ="<dt>Series</dt><dd";
        const string bodyTypeString = "<dt>Body Type</dt><dd";
        const string colorString = "<dt>Colour</dt><dd";
        const string transString = "<dt>Transmission</dt><dd";
        const string imageString = " src=\"";
        /// <summary>
        /// A listing's title slug follows this text and runs up to the closing quote;
        /// ExtractCarsAsync reads year, make and model from it.
        /// </summary>
        const string titleStartString = "Cars-For-Sale/";
        const string titleEndString = "\"";
        const string imageExtentionString = ".jpg";
        const string catagoryStringLogic = "Ad Code";
        const string carCountStartString = "<h3>";
        const string titleString = "description=";
        const string locationString = "availableAtOrFrom\">";

        /// <summary>
        /// ExtractCarsAsync splits a results page on this marker to get one chunk per car.
        /// </summary>
        const string carsSperatorStart = "data-an-code=";



        /// <summary>
        /// Markers below are searched for in a single listing's detail page by ExtractItem.
        /// </summary>
        const string itemImagesSeprator = "<img src=";
        const string itemImageUrl = "https";
        const string itemTitle = "<title>";
        const string itemKm = "Kilometers</dt><dd>";
        const string itemFuel = "Fuel Type</dt><dd>";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "DESCRIPTION</strong></h5>";

        /// <summary>
        /// Static backing list: ExtractLinks clears it and refills it, so a list returned earlier
        /// changes with the next call.
        /// </summary>
        static List<string> links = new List<string>();
        public static List<string> Links { get => links; set => links = value; }
        /// <summary>
        /// Returns the text after keyword up to the next quote, then trims any query string, e.g.
        /// "...tradingpost.com.au/cars/x?id=1\"" gives "/cars/x"; returns "" if keyword is absent.
        /// </summary>
        string CarGetUrl(string data, string keyword)
        {

            string answer = "";
            int index = 0;
            int test = 0;
            index = data.IndexOf(keyword);
            // Only index > 0 counts as found, so a keyword at the very start of data is treated as
            // missing.
            if (index > 0)
            {
                answer = data.Substring(index + keyword.Length);
                test = answer.IndexOf("\"");
                if (test > 0)
                {
                    answer = answer.Substring(0, test);
                }
            }
            test = answer.IndexOf("?");
            if (test > 0)
            {
                answer = answer.Substring(0, test);
            }
            return answer;
        }
        /// <summary>
        /// Returns the text after keyword up to the next tag, then trims at a carriage return, "?"
        /// and "(" in that order, e.g. "&gt;Red (Metallic)&lt;" gives "Red ".
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            string answer = "";
            int index = 0;
            int test = 0;


            index = data.IndexOf(keyword);
            if (index > 0)
            {
                answer = data.Substring(index + keyword.Length);

                test = answer.IndexOf("<");
                if (test > 0)
                {
                    answer = answer.Substring(0, test);
                }
                test = answer.IndexOf('\r');
                if (test > 0)
                {
                    // Cutting at test - 1 also drops the character before the carriage return:
                    // "Red \r" has \r at 4, so the result is "Red".
                    answer = answer.Substring(0, test - 1);
                }
            }
            test = answer.IndexOf("?");
            if (test > 0)
            {
                answer = answer.Substring(0, test);
            }
            test = answer.IndexOf("(");
            if (test > 0)
            {
                answer = answer.Substring(0, test);
            }


            return answer;
        }

        /// <summary>
        /// Lower-cases the whole string and upper-cases the first character: "TOYOTA" becomes
        /// "Toyota"; null or empty gives "".
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLower();

            char[] c = s.ToCharArray();
            c[0] = char.ToUpper(c[0]);

            return new string(c);
        }

        /// <summary>
        /// Builds a results-page URL from the filter values; every value is concatenated into the
        /// query as given.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin,string yearMax,string make, string model, string badge, string kmMin
                                                , string kmMax,string location,string category,string body, string priceMin
                                                , string priceMax, string trans, string seats,string keyword,int page = 0)
        {

            int test = 0;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            string seatString = "";
            string kmMinString = "";
            string kmMaxString = "";
            string pageString = "";

            if (location != "" && location != null)
            {
                locationRequsted = location;
            }
            else
            {
                locationRequsted = "";
            }

            if (page > 0)
            {
                // page is zero-based: 0 adds no page parameter, and 1 asks for page 2.
                pageString = "&page=" + (page + 1).ToString();
            }

            if ((priceMin != "") && (priceMin != null))
            {
                test = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                // TryParse writes 0 when the text does not parse, so "$abc" gives a minimum of 0;
                // the same on priceMax below replaces the 500000 default with 0.
                int.TryParse(priceMin, out test);
                priceMinInt = test;
            }

            if ((priceMax != "") && (priceMax != null))
            {
                test = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out test);
                priceMaxInt = test;
            }

            if ((kmMin != "") && (kmMin != null))
            {
                test = 0;
                // Commas and a " km" suffix are stripped: "120,000 km" becomes 120000; an empty
                // value sends "Min" or "Max" instead.
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out test);
                kmMinString = test.ToString();
            }
            else
            {
                kmMinString = "Min";
            }
            if ((kmMax != "") && (kmMax != null))
            {
                test = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out test);
                kmMaxString = test.ToString();
            }
            else
            {
                kmMaxString = "Max";
            }
            // Only an empty string gets a default ("2020" here, "0" for yearMin); a null year is
            // left null and adds nothing to the URL.
            if ((yearMax == "") && (yearMax != null))
            {
                yearMax = "2020";
            }
            if ((yearMin == "") && (yearMin != null))
            {
                yearMin = "0";
            }
            if ((seats != "") && (seats != null))
            {
                seatString = "&SeatNoMin=" + seats + "&SeatNoMax=" + seats;
            }
            else
            {
                seatString = "&SeatNoMin=Min&SeatNoMax=Max";
            }



            // The filter seat and km values carry a literal "+km" suffix, body and keyword each
            // fill a q parameter, and results are sorted by ascending price.
            return "https://www.tradingpost.com.au/search-results?q=" + body + "&filter-sort-by=&cat=automotive%2Fcars%2Fcars-for-sale&make="
                + make + "&model=" + model + "&filter-state=" + location + "&filter-seller=&filter-condition=&HotlistID=&customType=&EngCylMin=&EngCylMax=&AncapMin=&AncapMax=&GreenStarMin=&GreenStarMax=&UserCode=&DoorNoMin=&DoorNoMax=&FuelCityMin=&FuelCityMax=&Variant=" + badge
                + "&Series=&Transmission=" + trans + "&FuelType=&DriveType=&CustomGender=&CustomAge=&CustomBreed=&propertyType=&carSpacesMin=&bedroomsMin=&bathroomsMin=&petsAllowed=&isFurnished=&TenureType=&minPrice=" + priceMinInt.ToString() + "&maxPrice=" + priceMaxInt.ToString() + "&minYear=" + yearMin + "&maxYear=" + yearMax + "&kmMin=" + kmMinString
                + "+km&kmMax=" + kmMaxString + "+km" + seatString + "&EngCCMin=Min&EngCCMax=Max&PowerKwMin=Min&PowerKwMax=Max&TowBrakeMin=Min&TowBrakeMax=Max"
                + pageString + "&q=" + keyword + "&filter-sort-by=Price-Asc";
        }
        /// <summary>
        /// Reads the total hit count from the "&lt;h3&gt;" heading just before " SEARCH RESULTS";
        /// returns 0 when either marker is missing or the text does not parse.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int index = 0;
            int length = 0;
            string fromString = "";
            int test = 0;


            index = html.IndexOf(" SEARCH RESULTS");
            if (index > 0)
            {
                // The 20 characters before the marker hold the count, e.g. "...<h3>1,234" becomes
                // "1234" after removing the tag and commas, giving 1234.
                fromString = html.Substring(index - 20, 20);
                length = fromString.Length;
                index = fromString.IndexOf(carCountStartString);
                if (index > 0)
                {
                    fromString = fromString.Substring(index, length - index);
                    fromString = fromString.Replace(carCountStartString, string.Empty).Replace(",", string.Empty);
                    int.TryParse(fromString, out test);
                }
            }

            return test;
        }


        public List<string> ExtractLinks(string html)
        {
            // The piece before the first marker holds no listing, so the loop starts at 1.
            var items = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);

            string item = "";


            Links.Clear();
            //first is always bad data
            for (int x = 1; x < items.Length; x++)
            {

                item = CarGetUrl(items[x], carUrlString);
                // Paths of 20 characters or fewer are dropped, and the kept ones get the http host
                // prefix back.
                if ((item != null) && (item != "") && (item.Length > 20))
                {
                    item = carUrlHeaderString + item;
                    Links.Add(item);
                }
            }
            return Links;
        }

        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword; gives "" if keyword
        /// is missing or at index 0, or if endKeyword is missing or directly follows it.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string answer = "";
            int index = 0;
            int endIndex = 0;

            index = data.IndexOf(keyword);
            if (index > 0)
            {
                answer = data.Substring(index + keyword.Length);

                endIndex = answer.IndexOf(endKeyword);
                if (endIndex > 0)
                {
                    answer = answer.Substring(0, endIndex);
                    return answer;
                }
            }
            return "";
        }

        /// <summary>
        /// Fills detail fields on the Item passed in and returns that same object; the mileage text
        /// is cut before "KM", fuel and comments stop at the first "&lt;", and the page title
        /// becomes the description with "Used " removed and hyphens turned into spaces.
        /// </summary>
        static public Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "TradingPost";
            item.Km = ExtractKeyword(html, itemKm, "KM");
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Comments = ExtractKeyword(html, itemComments, "<").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            item.Description = ExtractKeyword(html, itemTitle, "</title>").Replace("Used ","").Replace("-"," ");
        
            var itemsFound = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);


            // A page with no image tags falls back to the single image already held in item.Image.
            if (itemsFound.Length == 1)
            {
                ImageItem imageItem = new ImageItem();
                imageItem.Source = item.Image;
                item.Images.Add(imageItem);

            }
            for (int x = 1; x < itemsFound.Length; x++)
            {
                ImageItem imageItem = new ImageItem();
                // Each image URL is rebuilt as "https" plus the text after the first "https" up to
                // the quote.
                imageItem.Source = itemImageUrl + ExtractKeyword(itemsFound[x], itemImageUrl, "\"");
                bool isAdded = false;
                // Images already on the item, such as the one added from the results page, are
                // skipped, so each Source appears once.
                foreach (ImageItem im in item.Images)
                {
                    if (im.Source == imageItem.Source)
                    {
                        isAdded = true;
                    }
                }
                if (isAdded == false)
                {
                    item.Images.Add(imageItem);
                }
            }
            return item;
        }

 
       /// <summary>
       /// Static result list that ExtractCarsAsync clears and refills; the returned list is this
       /// same instance.
       /// </summary>
       public static List<Item> items = new List<Item>();

        static string _quaryUrl = "";
        static bool isFast = false;
        /// <summary>
        /// Turns each chunk of a results page into an Item with price, mileage, link, image, year,
        /// make, model and transmission, keeping cars whose Badge and Model are at most 20
        /// characters.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            var itemsFound = html.Split(new string[] { carsSperatorStart }, StringSplitOptions.None);
            string item = "";
            string[] titleWords = null;
            int test = 0;
            try
            {
                items.Clear();

                //first is always bad data
                for (int x = 1; x < itemsFound.Length; x++)
                {
                    Item car = new Item();
                    car.Site = "TradingPost";


                    item = itemsFound[x];
                    car.Catagory = "Dealer";
                    //price
                    item = itemsFound[x];
                    // Price is the text between ">$" and the first "."; ">$12,990.00" gives 12990,
                    // while an empty or unparseable price becomes -1.
                    int.TryParse(ExtractKeyword(item, priceString, ".").Replace(",", string.Empty), out test);
                    if (test == 0)
                    {
                        car.PriceInt = -1;
                    }
                    else
                    {
                        car.PriceInt = test;
                    }
                    //end Price

                    //Kms
                    test = item.IndexOf(odometerString);
                    // A 14-character window starting 10 characters before the odometer marker
                    // holds the number: "<dd>123456" plus the marker gives 123456; a match with
                    // nothing readable gives -1, and a missing marker leaves KmInt unset.
                    if ((test > 10) && (item.Length > 14))
                    {
                        int.TryParse(ExtractKeyword(item.Substring(test - 10, 14), ">", odometerString), out test);
                        if (test == 0)
                        {
                            car.KmInt = -1;
                        }
                        else
                        {
                            car.KmInt = test;
                        }
                    }
                    //end Kms
                    car.Url = carUrlString + ExtractKeyword(item, urlString, "\"");
                    car.Image = ExtractKeyword(item, imageString, "\"");
                    ImageItem imItem = new ImageItem();
                    imItem.Source = car.Image;
                    car.Images.Add(imItem);
                    car.Source = "sites/tradingpost.png";
                    // The slug is split on hyphens: "2015-Toyota-Corolla-Ascent" gives YearInt
                    // 2015, Make "Toyota", Model "Corolla"; without a leading number, the first
                    // two parts become make and model.
                    titleWords = ExtractKeyword(item, titleStartString, "\"").Replace("  ", string.Empty).Replace("\n", string.Empty).Split(new string[] { "-" }, StringSplitOptions.None);
                    if (titleWords.Length >= 3)
                    {
                        int index = 0;
                        int.TryParse(titleWords[index], out test);
                        if (test != 0)
                        {
                            car.YearInt = test;
                            index++;
                        }
                        car.Make = titleWords[index++];
                        car.Model = titleWords[index++];
                    }
                    // Automatic is checked first, so a chunk mentioning both words is recorded as
                    // Automatic.
                    if (item.Contains("Automatic"))
                    {
                        car.Transmission = "Automatic";
                    }
                    else if (item.Contains("Manual"))
                    {
                        car.Transmission = "Manual";
                    }
                    car.Id = "-1";
                    if ((car.Badge.Length <= 20) && (car.Model.Length <= 20))
                    {


                        // The count is checked before adding, so up to 13 cars are kept; later
                        // chunks are still parsed but dropped.
                        if (items.Count <= 12)
                        {
                            items.Add(car);
                        }
                    }

                }

               

            }
            catch (IndexOutOfRangeException ex)
            {
                // The message is written to the console and the cars added so far are returned.
                Console.WriteLine(ex.Message);

            }

            return items;
        }



    }



}
