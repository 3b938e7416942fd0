/*
 * Answers car searches from two sources: a local JSON file of saved listings, and HTML pages from
 * a dealer site. PickelsDecoder.GetCarsFromSearch parses the text filters into integer ranges,
 * loads the file with LoadJsonDatabase and returns at most MAX_CARS matches. ShopforcarsDecoder
 * builds a search URL with GetCarUrlFromSearch, then splits a result page into listings with
 * ExtractCarsAsync and fills in one listing's detail page with ExtractItem, all by locating fixed
 * marker strings. Both classes keep their results in static lists, so each call replaces what an
 * earlier call returned.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvoDex.Models;
using System.Net.Http;
using System.IO;

namespace EvvoDex
{
    public class PickelsDecoder
    {
        /// <summary>
        /// Shared static working lists: items_temp holds the loaded and filtered listings, and
        /// items holds the capped result that is returned. Each search clears or replaces both, so
        /// a list returned earlier changes when the next search runs.
        /// </summary>
        public static List<Item> items_temp = new List<Item>();
        public static List<Item> items = new List<Item>();
        /// <summary>
        /// Fixed path of the JSON file. It is read again on every search, so changes to the file
        /// show up without a restart.
        /// </summary>
        const string db_dir = @"c:\temp\cars.json";
        /// <summary>
        /// Upper limit on how many listings a search returns.
        /// </summary>
        const int MAX_CARS = 12;
        public static List<Item> GetCarsFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax,
            string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page)
        {
            // Default bounds, used when a filter is empty, null or "Any". The -1 minimums keep
            // listings whose price, km or year is 0. A filter that is given but cannot be parsed
            // becomes 0, because TryParse writes 0 on failure.
            int priceMinInt = -1;
            int priceMaxInt = 500000;
            int kmMinInt = -1;
            int kmMaxInt = 500000;
            int yearMinInt = -1;
            int yearMaxInt = 2020;
            int temp = 0;

            // Only page 0, or a negative page, produces results. Any later page returns null at
            // once.
            if (page > 0)
                return null;
            if (priceMin != "" && priceMin != null && priceMin != "Any")
            {
                temp = 0;
                // Strips currency formatting before parsing, for example "$12,500" becomes
                // "12500", which gives 12500.
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out temp);
                priceMinInt = temp;
            }
            if (priceMax != "" && priceMax != null && priceMax != "Any")
            {
                temp = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out temp);
                priceMaxInt = temp;
            }

            if (kmMin != "" && kmMin != null && kmMin != "Any")
            {
                temp = 0;
                // Strips thousands separators and the unit, so "85,000 km" becomes 85000.
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out temp);
                kmMinInt = temp;
            }
            if (kmMax != "" && kmMax != null && kmMax != "Any")
            {
                temp = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out temp);
                kmMaxInt = temp;
            }

            if (yearMin != "" && yearMin != null && yearMin != "Any")
            {
                temp = 0;
                int.TryParse(yearMin, out temp);
                yearMinInt = temp;
            }
            if (yearMax != "" && yearMax != null && yearMax != "Any")
            {
                temp = 0;
                int.TryParse(yearMax, out temp);
                yearMaxInt = temp;
            }

            items_temp = LoadJsonDatabase(db_dir);




            // A missing, unreadable or malformed file ends the search with null, not with an empty
            // list.
            if (items_temp == null) { return null; }

            // Keeps only listings whose Site equals this fixed value. Both the keyword search and
            // the filter search below see only these listings.
            items_temp = items_temp.Where(c => c.Site == "Facebook").ToList();

            // A keyword search ignores every other filter, including the price, km and year ranges
            // parsed above.
            if (keyword != "" && keyword != null)
            {
                string[] keywords = keyword.Split(new string[] { " " }, StringSplitOptions.None);
                int year = 0;
                items.Clear();
                List<Item> found = new List<Item>();
                List<Item> yearItems = new List<Item>();
                List<Item> makeItems = new List<Item>();
                List<Item> modelItems = new List<Item>();
                List<Item> badgeItems = new List<Item>();


                // Each space-separated word is matched against year, make, model and badge, and
                // all the hits are added together. For "2015 toyota", the first word parses to
                // 2015 and adds every listing with YearInt 2015. The second word adds every
                // listing whose Make, Model or Badge equals "toyota", ignoring case. A word that
                // parses to 0, or does not parse, matches no year.
                foreach (string quary in keywords)
                {
                    int.TryParse(quary, out year);
                    if (year != 0)
                    {
                        yearItems = items_temp.Where(c => c.YearInt == year).ToList();
                    }
                    else
                    {
                        yearItems = new List<Item>();
                    }
                    makeItems = items_temp.Where(c => c.Make.ToLower() == quary.ToLower()).ToList();
                    modelItems = items_temp.Where(c => c.Model.ToLower() == quary.ToLower()).ToList();
                    badgeItems = items_temp.Where(c => c.Badge.ToLower() == quary.ToLower()).ToList();

                    found.AddRange(yearItems);
                    found.AddRange(makeItems);
                    found.AddRange(modelItems);
                    found.AddRange(badgeItems);

                }

                // A listing that matches several words or fields is added several times. Distinct
                // removes the repeats using Item's equality, and Take keeps the first MAX_CARS in
                // the order they were found.
                items = found.Distinct().Take(MAX_CARS).ToList();
            }
            else
            {
                // The model is applied only when a make is also given. Make, model and location
                // must match exactly, including case.
                if (make != "" && make != null && model != "" && model != null)
                {
                    items_temp = items_temp.Where(c => c.Make == make).ToList();
                    items_temp = items_temp.Where(c => c.Model == model).ToList();
                }
                else if (make != "" && make != null)
                {
                    items_temp = items_temp.Where(c => c.Make == make).ToList();
                }
                if (location != "" && location != null)
                {
                    items_temp = items_temp.Where(c => c.Location == location).ToList();
                }
                // Every range check is inclusive at both ends. With the default bounds, only
                // listings priced or driven above 500000, or dated after 2020, are removed.
                items_temp = items_temp.Where(c => c.PriceInt >= priceMinInt).ToList();
                items_temp = items_temp.Where(c => c.PriceInt <= priceMaxInt).ToList();
                items_temp = items_temp.Where(c => c.KmInt >= kmMinInt).ToList();
                items_temp = items_temp.Where(c => c.KmInt <= kmMaxInt).ToList();
                items_temp = items_temp.Where(c => c.YearInt >= yearMinInt).ToList();
                items_temp = items_temp.Where(c => c.YearInt <= yearMaxInt).ToList();
                items.Clear();

                // Keeps the first MAX_CARS filtered listings in file order. A shorter list is
                // returned whole.
                if (items_temp.Count > MAX_CARS)
                {
                    for (int i = 0; i < MAX_CARS; i++)
                    {
                        items.Add(items_temp.ElementAt(i));
                    }
                }
                else
                {
                    items.AddRange(items_temp);

                }
            }
            return items;
        }

        /// <summary>
        /// Returns the deserialized list, or null when the file is missing, cannot be read, holds
        /// malformed JSON or deserializes to null. Every failure path falls through to the log line
        /// and the final null.
        /// </summary>
        static List<Item> LoadJsonDatabase(string location)
        {
            try
            {
                // Reads as ASCII, but the true argument lets a byte-order mark at the start of the
                // file pick the encoding instead.
                using (StreamReader stream = new StreamReader(location, Encoding.ASCII, true))
                {
                    string readJSONContent = stream.ReadToEnd();
                    if (JsonConvert.DeserializeObject<List<Item>>(readJSONContent) != null)
                    {
                        return JsonConvert.DeserializeObject<List<Item>>(readJSONContent);
                    }
                }
            }
            catch (FileNotFoundException) { Console.WriteLine("No database as it is first time.."); }
            catch (IOException e) { Console.WriteLine(e.Message); }
            catch (JsonReaderException) { }

            Console.WriteLine("LoadJsonDatabase");

            return null;
        }
    }



    /// <summary>
    /// Scrapes the dealer site's search and detail HTML. It does no HTML parsing: every value is
    /// cut out of the raw text between fixed marker strings. ExtractCarsAsync stores its last query
    /// URL and fast flag in static fields and reuses the static items list.
    /// </summary>
    class ShopforcarsDecoder
    {
        static string _quaryUrl = "";
        static bool isFast = false;
        public static List<Item> items = new List<Item>();
        /// <summary>
        /// Marker strings copied from the site's markup. Each value is taken from just after its
        /// marker up to an end string given at the call site, so a change in the markup makes the
        /// matching value come back empty.
        /// </summary>
        const string carsSeperatorString = "search_item";
        const string locationSperatorString = "/suburb-";
        const string locationStartString = "f-location listing_list_detail\">";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "year='";
        const string priceString = "price='";
        const string bodyString = "body='";
        const string colorString = "colour\" value=";
        const string odometerString = "f-odometer listing_list_detail\"> ";
        const string urlString = "<h3><a href=\"";
        const string urlStartString = "https://www.shopforcars.com.au";
        const string imageString = "<img src=\"";
        const string titleStartString = "class=\"h5 title\">";
        const string titleEndString = "</a></h3>";
        const string transString = "transmission\" value=";
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";

        const string itemImagesSeprator = "data-fancybox=\"images\">";

        const string itemTitle = "<td>Title</td>";
        const string itemKm = "f_odo\">";
        const string itemFuel = "<td>Fuel</td>";
        const string itemTrans = "<td>Transmission</td>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "advdesc-ellipsis\">";
        const string itemImageUrl = "https://www.shopforcars.com.au/";
        const string itemUrl = "image:url('";

        /// <summary>
        /// Returns the quoted value after keyword. It skips the keyword plus one character, the
        /// opening quote, then cuts at the next quote and at any '?'. For example, with makeString
        /// and the text make" value="Ford"... it returns "Ford". A keyword at index 0, or a missing
        /// keyword, gives "".
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            string temp = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);
            if (i > 0)
            {
                temp = data.Substring(i + keyword.Length + 1);
                j = temp.IndexOf("\"");
                if (j > 0)
                {
                    temp = temp.Substring(0, j);
                }
            }
            j = temp.IndexOf("?");
            if(j>0)
            {
                temp = temp.Substring(0, j);
            }
             
            return temp;
        }
        /// <summary>
        /// Returns the first word of the text between keyword and the next '&lt;'. If '&lt;' is
        /// missing, or is the first character after the keyword, it returns "UNKNOWN". A missing
        /// keyword gives "".
        /// </summary>
        string CarGetBadge(string data, string keyword)
        {
            string temp = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);
            if (i > 0)
            {
                temp = data.Substring(i + keyword.Length);
                j = temp.IndexOf("<");
                if (j > 0)
                {
                    temp = temp.Substring(0, j);
                }
                else
                {
                    return "UNKNOWN";
                }
            }
            String[] substrings = temp.Split(' ');
            if (substrings.Count() > 1)
            {
                temp = substrings[0];
            }
            return temp;
        }
        /// <summary>
        /// Lowercases the whole string, then capitalises the first character. For example, "hOLDEN"
        /// becomes "Holden". Null or empty input gives "".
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
        /// Returns the first code in kws, in list order, that appears in the HTML as the whole text
        /// of an element, written as &gt;CODE&lt;. If none appears, it returns "".
        /// </summary>
        string GetLocation(string html)
        {
            string[] kws = new string[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            for (int i = 0; i < kws.Length; i++)
            {
                if (html.Contains(">" + kws[i] + "<"))
                {
                    return kws[i];
                }
            }
            return "";
        }
        /// <summary>
        /// Builds a search URL path from the filters, sorted by price low to high. For example,
        /// make "Ford", model "Ranger", yearMin "2015" and an empty yearMax give
        /// .../buy/ford-make/ranger-model/year-between-2015-2020/sortby-price-low-to-high. The year
        /// and price segments are dropped only when both their bounds are empty strings.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax,
            string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int temp = 0;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            int yearMinInt = 1980;
            int yearMaxInt = 2020;
            string yearString = "";
            string priceString = "";
            string bodyString = "";
            string transString = "";
            if (priceMin != "" && priceMin != null)
            {
                temp = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out temp);
                priceMinInt = temp;
            }
            if (priceMax != "" && priceMax != null)
            {
                temp = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out temp);
                priceMaxInt = temp;
            }

            if (yearMin != "" && yearMin != null)
            {
                temp = 0;
                int.TryParse(yearMin, out temp);
                yearMinInt = temp;
            }
            if (yearMax != "" && yearMax != null)
            {
                temp = 0;
                int.TryParse(yearMax, out temp);
                yearMaxInt = temp;
            }

            // The km values are parsed here, but the result does not go into the URL.
            if (kmMin != "" && kmMin != null)
            {
                temp = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out temp);
            }
            if (kmMax != "" && kmMax != null)
            {
                temp = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out temp);
            }


            yearString = "/year-between-" + yearMinInt.ToString() + "-" + yearMaxInt.ToString();
            if (yearMin == "" && yearMax == "")
            {
                yearString = "";
            }
            priceString = "/price-between-" + priceMinInt.ToString() + "-" + priceMaxInt.ToString();
            if (priceMin == "" && priceMax == "")
            {
                priceString = "";
            }
            if (make != "" && make != null)
            {
                make = "/" + make.ToLower() + "-make";
            }
            if (model != "" && model != null)
            {
                model = "/" + model.ToLower() + "-model";
            }
            if (body != "" && body != null)
            {
                bodyString = "/body-" + body;
            }
            if (trans != "" && trans != null)
            {
                transString = "/transmission-" + trans;
            }
            if (keyword != "" && keyword != null)
            {
                keyword = "/" + keyword + "-keyword";
            }

            return "https://www.shopforcars.com.au/buy" + keyword + make + model + yearString + priceString + bodyString + transString + "/sortby-price-low-to-high";
        }

        /// <summary>
        /// Reads the total from the result counter. For example, "Viewing 1 - 20 of 356 results"
        /// gives 356. It returns 0 if any marker is missing or the number does not parse.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int i = 0;
            int j = 0;
            string temp = "";
            int count = 0;

            i = html.IndexOf(carCountString);
            if (i > 0)
            {
                temp = html.Substring(i + carCountString.Length);
                i = temp.IndexOf(carCountStartString);
                if (i > 0)
                {
                    temp = temp.Substring(i + carCountStartString.Length);
                    j = temp.IndexOf(carCountEndString);
                    if (j > 0)
                    {
                        temp = temp.Substring(0, j);
                        int.TryParse(temp, out count);
                        return count;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword after it. It returns
        /// "" if the keyword is missing or at index 0, or if the end marker is missing or comes
        /// right after the keyword.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string temp = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);
            if (i > 0)
            {
                temp = data.Substring(i + keyword.Length);
                j = temp.IndexOf(endKeyword);
                if (j > 0)
                {
                    temp = temp.Substring(0, j);
                    return temp;
                }
            }
            return "";
        }
       /// <summary>
       /// Splits the whole page at each suburb link. From each link with more than three
       /// dash-separated parts, it records the first part in upper case, and the text between "&gt;
       /// " and " (" in the second part. The two lists are filled together, so they stay
       /// index-aligned. It returns the recorded first part for the first entry whose text equals
       /// suburbSearch, ignoring case, or "" if none does.
       /// </summary>
       public string GetState(string html, string suburbSearch)
        {
            string temp = "";
            string[] segment = html.Split(new string[] { locationSperatorString }, StringSplitOptions.None);
            List<string> suburbs = new List<string>();
            List<string> states = new List<string>();
            int i = 0;

            for (int j = 1; j < segment.Length; j++)
            {
                string[] result = segment[j].Split(new string[] { "-" }, StringSplitOptions.None);
                if (result.Length > 3)
                {
                    suburbs.Add(result[0].ToUpper());
                    temp = ExtractKeyword(result[1], "> ", " (");

                    states.Add(temp);
                }
            }
            foreach (string state in states)
            {
                if (state.ToLower() == suburbSearch.ToLower())
                {
                    return suburbs.ElementAt(i);
                }
                i++;
            }
            return "";
        }
     
        /// <summary>
        /// Fills in the item that was passed in and returns that same object, rather than a copy.
        /// Site, Km, fuel, transmission, comments and description are overwritten from the detail
        /// page, and gallery images are added to any already in item.Images.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
           

            item.Site = "shopforcars";



            item.Km = ExtractKeyword(html, itemKm, "KMS<");

            // Removes carriage returns, spaces and leftover cell tags from the cut text, leaving a
            // value such as "Petrol".
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\r", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Transmission = ExtractKeyword(html, itemTrans, "</td>").Replace("\r", string.Empty).Replace("<td>", string.Empty).Replace("  ", string.Empty);

            item.Comments = ExtractKeyword(html, itemComments, "</div>").Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty)
                .Replace("<br />", string.Empty).Replace("  ", string.Empty).Replace("</li></ol>", string.Empty);
            item.Description = ExtractKeyword(html, itemTitle, "</td>").Replace("Used ", string.Empty).Replace("-", " ").Replace("  ", string.Empty)
                .Replace("\r\n", string.Empty).Replace("<td>", string.Empty).Replace("<br>",string.Empty);


            string[] images = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
            // With no gallery marker on the page, the listing's main Image becomes its only added
            // image.
            if (images.Length <= 1)
            {
                ImageItem img = new ImageItem();
                img.Source = item.Image;
                item.Images.Add(img);
            }
            // Segment 0 is the text before the first gallery marker, so images start at index 1.
            // Each source is the site base plus the text between image:url(' and the next quote. A
            // source already in the list is skipped.
            for (int i = 1; i < images.Length; i++)
            {
                ImageItem img = new ImageItem();
                img.Source =itemImageUrl+ ExtractKeyword(images[i], itemUrl, "'");
                bool found = false;
                foreach (ImageItem imgItem in item.Images)
                {
                    if (imgItem.Source == img.Source)
                    {
                        found = true;
                    }
                }
                if (found == false)
                {
                    item.Images.Add(img);
                }
            }

            return item;
        }

        

        /// <summary>
        /// Parses one search result page into listings, with text between carsSeperatorString
        /// markers treated as one listing each. The static items list is cleared first and then
        /// returned, so the caller holds the shared instance. The location is looked up against the
        /// whole page, not only the listing's own text.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] cars = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string[] segment = null;
            string temp = "";
            string value = "";
            int i = 0;

            _quaryUrl = quaryUrl;
            isFast = fast;
            items.Clear();

            if (cars.Length != 0)
            {
                for (int j = 1; j < cars.Length - 1; j++)
                {
                    Item item = new Item();
                    item.Site = "shopforcars";
                    item.Catagory = "Dealer";
                    temp = cars[j];

                    value = ExtractKeyword(temp, locationStartString, "<");
                    item.Location =GetState(html,value);

                    value = ExtractKeyword(temp, yearString, "'");
                    // An unparsable year, price or odometer value becomes 0, since TryParse writes
                    // 0 into i on failure.
                    int.TryParse(value, out i);
                    item.YearInt = i;

                    // The price is cut at the first '.', so "15990.00" gives 15990.
                    value = ExtractKeyword(temp, priceString, ".");
                    int.TryParse(value, out i);
                    item.PriceInt = i;

                    value = ExtractKeyword(temp, odometerString, "<").Replace(",", string.Empty);
                    int.TryParse(value, out i);
                    item.KmInt = i;


                    item.BodyType= ExtractKeyword(temp, bodyString, "'");

                    item.Url =  urlStartString + ExtractKeyword(temp, urlString, "\" ");

                    item.Image = urlStartString + ExtractKeyword(temp, imageString, "?");

                    item.Source = "sites/shopforcars.png";

                    value = ExtractKeyword(temp, titleStartString, titleEndString);

                    // The title is split on spaces and used only when it has more than four words.
                    // A leading number, such as the year, is skipped. The next three words become
                    // Make, Model and Badge. For example, "2016 Toyota Hilux SR5 Auto" gives
                    // Toyota, Hilux and SR5.
                    segment = value.Split(new string[] { " " }, StringSplitOptions.None);
                    if (segment.Length > 4)
                    {
                        int k = 0;
                        int.TryParse(segment[k], out i);
                        if (i != 0)
                        {
                            k++;
                        }
                        item.Make = segment[k++];
                        item.Model = segment[k++];
                        item.Badge = segment[k++];
                    }

                    // The transmission comes from upper-case words anywhere in the listing's text.
                    // AUTOMATIC is checked before MANUAL.
                    if (temp.Contains("AUTOMATIC"))
                    {
                        item.Transmission = "Automatic";
                    }
                    else if (temp.Contains("MANUAL"))
                    {
                        item.Transmission = "Manual";
                    }
                    item.Id = "-1";

                    // Listings whose badge or model is longer than 20 characters are dropped.
                    if (item.Badge.Length > 20 || item.Model.Length > 20)
                    {
                        continue;
                    }

                    if (items.Count <= 12)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }
    }
}
