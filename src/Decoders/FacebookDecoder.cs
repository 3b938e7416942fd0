/*
 * Answers car searches for one site from a local JSON file of stored listings rather than from the
 * web. GetCarsFromSearch loads the whole file through LoadJsonDatabase and keeps only records
 * tagged for this site. It then either matches free-text keyword tokens against year, make, model
 * and badge, or applies make, model, location and numeric range filters, and caps the result at
 * MAX_CARS. Results land in the static cars list, which every call clears and returns, so all
 * callers share one list instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvoDex.Models;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Web;

namespace EvvoDex
{
    public class FacebookDecoder
    {
        /// <summary>
        /// JSON file that LoadJsonDatabase reads on every call to GetCarsFromSearch; the whole file
        /// is parsed each time.
        /// </summary>
        private const string db_dir = @"c:\temp\cars.json";
        private const string itemImagesSeprator = "<img src=";
        private const string itemTitle = "cc-advert-title\">";
        private const string itemKm = "Km:</th><td>";
        private const string itemFuel = "<th>Fuel Type</th>";
        private const string itemTrans = "<th>Transmission Type</th>";
        private const string itemPrice = "cc-advert-price\">";
        private const string itemComments = "cc-advert-comments\">";
        /// <summary>
        /// Upper bound on how many records a search returns; the first MAX_CARS matches in list
        /// order are kept.
        /// </summary>
        private const int MAX_CARS = 12;

        /// <summary>
        /// Working list that GetCarsFromSearch reassigns on each call: first the file contents,
        /// then the narrowed matches.
        /// </summary>
        public static List<Item> cars_temp = new List<Item>();
        /// <summary>
        /// Result list shared by all callers; it is cleared and refilled on each search, so a list
        /// a caller holds changes on the next search.
        /// </summary>
        public static List<Item> cars = new List<Item>();

        /// <summary>
        /// Concatenates the filter values into a query string as given, without encoding; keyword
        /// and page are not included.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            string url = "https://autoscanner.com.au/CarModels/sideload?yearMin=" + yearMin + "&yearMax=" + yearMax + "&make=" + make + "&model=" + model + "&badge=" + badge + "&kmMin=" + kmMin + "&kmMax=" + kmMax + "&location=" + location + "&category=" + category + "&body=" + body + "&priceMin=" + priceMin + "&priceMax=" + priceMax + "&trans=" + trans + "&seats=" + seats + "&site=facebook";

            return url;
        }
        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword after it, or "" when
        /// either is missing. Example: data "x Km: 12&lt;", keyword "Km: ", endKeyword "&lt;" gives
        /// "12".
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string ReturnString = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            // A match at index 0 counts as not found, so data must not begin with the keyword.
            if (start > 0)
            {
                ReturnString = data.Substring(start + keyword.Length);
                end = ReturnString.IndexOf(endKeyword);
                // end must be above 0, so an empty value between the two markers also yields "".
                if (end > 0)
                {
                    ReturnString = ReturnString.Substring(0, end);
                    return ReturnString;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns itemIn unchanged.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            var item = new Item();
            item.Site = "Facebook";
            return itemIn;
        }

        /// <summary>
        /// Returns null for any page above 0, so only the first page has results. Keyword search
        /// ignores price, km, year and location; the filter path ignores badge, category, body,
        /// trans and seats.
        /// </summary>
        public static List<Item> GetCarsFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page)
        {
            int priceMinInt = -1;
            int priceMaxInt = 500000;
            int kmMinInt = -1;
            int kmMaxInt = 500000;
            int yearMinInt = -1;
            int yearMaxInt = 2020;
            int temp = 0;

            // All matches fit on page 0 because of the MAX_CARS cap.
            if (page > 0)
                return null;

            // Blank, null or "Any" leaves the default bound of -1 or 500000 (2020 for year), so
            // the range filters below still apply to every record.
            if (priceMin != "" && priceMin != null && priceMin != "Any")
            {
                temp = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                // A failed parse leaves temp at 0, so "abc" as priceMax sets the upper bound to 0.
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

            // Null means the file was missing, unreadable or not a JSON list; the search then
            // returns null instead of an empty list.
            cars_temp = LoadJsonDatabase(db_dir);

            if (cars_temp == null)
                return null;

            // Only records whose Site is this site's tag take part in either search path.
            cars_temp = cars_temp.Where(c => c.Site == "Facebook").ToList();
            // Keyword present selects the free-text path; the structured filters run only when it
            // is empty.
            if (keyword != "" && keyword != null)
            {
                string[] keywordList = keyword.Split(new[] { " " }, StringSplitOptions.None);
                int year = 0;

                cars.Clear();
                List<Item> tempList = new List<Item>();
                List<Item> yearItems = new List<Item>();
                List<Item> makeItems = new List<Item>();
                List<Item> modelItems = new List<Item>();
                List<Item> badgeItems = new List<Item>();
                foreach (var quary in keywordList)
                {
                    // TryParse sets year to 0 for non-numeric tokens, so only numeric tokens match
                    // on YearInt.
                    int.TryParse(quary, out year);
                    if (year != 0)
                    {
                        yearItems = cars_temp.Where(c => c.YearInt == year).ToList();
                    }
                    else
                    {
                        yearItems = new List<Item>();
                    }
                    // Make, model and badge compare case-insensitively and must match the whole
                    // token, so "toyota" matches "Toyota" but "toy" does not.
                    makeItems = cars_temp.Where(c => c.Make.ToLower() == quary.ToLower()).ToList();
                    modelItems = cars_temp.Where(c => c.Model.ToLower() == quary.ToLower()).ToList();
                    badgeItems = cars_temp.Where(c => c.Badge.ToLower() == quary.ToLower()).ToList();

                    tempList.AddRange(yearItems);
                    tempList.AddRange(makeItems);
                    tempList.AddRange(modelItems);
                    tempList.AddRange(badgeItems);
                }
                cars.Clear();
                // A record hit by several tokens or fields appears in tempList more than once;
                // Distinct drops the repeats using Item's equality. Order follows the tokens, each
                // giving year, then make, then model, then badge hits, so for "2015 Toyota" the
                // 2015 cars come first.
                tempList = tempList.Distinct().ToList();
                // Keeps the first MAX_CARS entries; 20 matches gives the first 12.
                if (tempList.Count > MAX_CARS)
                {
                    for (int j = 0; j < MAX_CARS; j++)
                    {
                        cars.Add(tempList.ElementAt(j));
                    }

                }
                else
                    cars.AddRange(tempList);
            }
            else
            {
                // Model filters only when make is also given; both are exact, case-sensitive
                // matches.
                if (make != "" && make != null && model != "" && model != null)
                {
                    cars_temp = cars_temp.Where(c => c.Make == make).ToList();
                    cars_temp = cars_temp.Where(c => c.Model == model).ToList();
                }
                else if (make != "" && make != null)
                {
                    cars_temp = cars_temp.Where(c => c.Make == make).ToList();
                }
                if (location != "" && location != null)
                {
                    cars_temp = cars_temp.Where(c => c.Location == location).ToList();
                }
                // All range bounds are inclusive, e.g. priceMin 5000 keeps a car priced exactly
                // 5000.
                cars_temp = cars_temp.Where(c => c.PriceInt >= priceMinInt).ToList();
                cars_temp = cars_temp.Where(c => c.PriceInt <= priceMaxInt).ToList();
                cars_temp = cars_temp.Where(c => c.KmInt >= kmMinInt).ToList();
                cars_temp = cars_temp.Where(c => c.KmInt <= kmMaxInt).ToList();
                cars_temp = cars_temp.Where(c => c.YearInt >= yearMinInt).ToList();
                cars_temp = cars_temp.Where(c => c.YearInt <= yearMaxInt).ToList();


                cars.Clear();
               
                // Same cap as the keyword path, applied after filtering.
                if(cars_temp.Count > MAX_CARS)
                {
                    for (int j = 0; j < MAX_CARS; j++)
                    {
                        cars.Add(cars_temp.ElementAt(j));
                    }

                }
                else
                    cars.AddRange(cars_temp);
            }

            // Returns the shared static list, not a copy.
            return cars;
        }

        /// <summary>
        /// Reads the whole file as a JSON array of Item, returning null on a missing file, an I/O
        /// error, malformed JSON or a JSON null.
        /// </summary>
        private static List<Item> LoadJsonDatabase(string location)
        {
            try
            {
                // ASCII is the fallback; the true flag lets a byte-order mark in the file pick the
                // encoding instead.
                using (StreamReader r = new StreamReader(location, Encoding.ASCII, true))
                {
                    string json = r.ReadToEnd();
                    // The JSON is parsed twice: once to test for null and again for the list
                    // returned.
                    if (JsonConvert.DeserializeObject<List<Item>>(json) != null)
                        return JsonConvert.DeserializeObject<List<Item>>(json);
                }
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("No database as it is first time..");
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (JsonReaderException)
            {

            }
            // Reached only when no list was returned, whatever the cause.
            Console.WriteLine("LoadJsonDatabase");
            return null;
        }
    }
}
