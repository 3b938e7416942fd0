/*
 * Answers a used-car search from a local JSON file instead of a live page. GetCarsFromSearch first
 * turns the price, odometer and year form text into integer bounds, then loads the whole file
 * through LoadJsonDatabase and keeps only records for one site. After that it either matches
 * free-text keywords or applies the structured filters. Results are capped at MAX_CARS and written
 * into the static items list, which each call clears, refills and returns. A list returned by one
 * call therefore changes on the next call.
 */
using EvvoDex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvvoDex
{
    public class ManheimDecoder
    {
        /// <summary>
        /// Path of the JSON file. The file is read again on every search and is not cached between
        /// calls.
        /// </summary>
        const string db_dir = @"c:\temp\cars.json";
        /// <summary>
        /// Upper limit on returned cars, applied in both the keyword branch and the filter branch.
        /// </summary>
        const int MAX_CARS = 12;
        /// <summary>
        /// Static working list. Each search replaces it with the freshly loaded records and then
        /// narrows it step by step.
        /// </summary>
        public static List<Item> items_temp = new List<Item>();
        /// <summary>
        /// Static result list. GetCarsFromSearch clears and refills this same instance and returns
        /// it.
        /// </summary>
        public static List<Item> items = new List<Item>();
        public static List<Item> GetCarsFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page)
        {
            // Each bound has a default that is used when its field is null, empty or "Any". A
            // lower bound of -1 lets zero values pass the inclusive checks. With no yearMax, cars
            // whose year is above 2020 are filtered out.
            int priceMinInt = -1;
            int priceMaxInt = 500000;
            int kmMinInt = -1;
            int kmMaxInt = 500000;
            int yearMinInt = -1;
            int yearMaxInt = 2020;
            int n = 0;

            // Any page above 0 returns null, so callers get at most one page of results.
            if(page > 0)
            {
                return null;
            }

            // Text such as "$12,500" becomes 12500 once the dollar sign and commas are stripped.
            // Text that still fails to parse leaves n at 0, so the bound becomes 0 rather than its
            // default.
            if (priceMin != "" && priceMin != null && priceMin != "Any")
            {
                n = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out n);
                priceMinInt = n;
            }
            if (priceMax != "" && priceMax != null && priceMax != "Any")
            {
                n = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out n);
                priceMaxInt = n;
            }
            if (kmMin != "" && kmMin != null && kmMin != "Any")
            {
                n = 0;
                // Odometer text such as "80,000 km" is reduced to 80000. The " km" removal is
                // case-sensitive, so " KM" would remain and the parse would give 0.
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out n);
                kmMinInt = n;
            }
            if (kmMax != "" && kmMax != null && kmMax != "Any")
            {
                n = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out n);
                kmMaxInt = n;
            }
            if (yearMin != "" && yearMin != null && yearMin != "Any")
            {
                n = 0;
                Int32.TryParse(yearMin, out n);
                yearMinInt = n;
            }
            if (yearMax != "" && yearMax != null && yearMax != "Any")
            {
                n = 0;
                Int32.TryParse(yearMax, out n);
                yearMaxInt = n;
            }

            // Null means the file was missing, unreadable or not valid JSON. In that case the
            // search returns null rather than an empty list.
            items_temp = LoadJsonDatabase(db_dir);

            if(items_temp == null)
            {
                return null;
            }

            // Keeps only records whose Site equals one fixed name. Records stored for other sites
            // in the same file never appear in these results.
            items_temp = items_temp.Where(c => c.Site == "Facebook").ToList();
            
            // A non-empty keyword replaces every other filter: make, model, location, price, km
            // and year are all ignored in this branch.
            if (keyword != "" && keyword != null)
            {
                // Splitting on single spaces keeps empty entries. For example, two spaces in a row
                // yield an empty word, which matches only records with an empty make, model or
                // badge.
                string[] words = keyword.Split(new[] { " " }, StringSplitOptions.None);
                int number = 0;
                items.Clear();

                List<Item> getCars = new List<Item>();
                List<Item> getCars_year = new List<Item>();
                List<Item> getCars_make = new List<Item>();
                List<Item> getCars_model = new List<Item>();
                List<Item> getCars_badge = new List<Item>();

                foreach (string quary in words)
                {
                    // A word that parses to a non-zero number is also treated as a year, so "2018"
                    // collects every 2018 car. The same word is still compared against make, model
                    // and badge.
                    Int32.TryParse(quary, out number);
                    if (number != 0)
                    {
                        getCars_year = items_temp.Where(c => c.YearInt == number).ToList();
                    }
                    else
                    {
                        getCars_year = new List<Item>();
                    }
                    
                    // Comparisons are whole-value and case-insensitive, so "corolla" matches a
                    // stored "Corolla" but "coro" matches nothing.
                    getCars_make = items_temp.Where(c => c.Make.ToLower() == quary.ToLower()).ToList();
                    getCars_model = items_temp.Where(c => c.Model.ToLower() == quary.ToLower()).ToList();
                    getCars_badge = items_temp.Where(c => c.Badge.ToLower() == quary.ToLower()).ToList();

                    // Matches from every word and every field are appended. The result is
                    // therefore a union (any word matching any field), not an intersection of the
                    // words.
                    getCars.AddRange(getCars_year);
                    getCars.AddRange(getCars_make);
                    getCars.AddRange(getCars_model);
                    getCars.AddRange(getCars_badge);

                    
                }

                // All candidates come from the same items_temp objects, so a record found by both
                // year and make collapses to one entry. The first MAX_CARS records, in match
                // order, are kept.
                items = getCars.Distinct().Take(MAX_CARS).ToList();
            }
            else
            {

                // A model is applied only together with a make; a model given alone is ignored.
                // Matching here is exact and case-sensitive, unlike the keyword branch.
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


                // All bounds are inclusive. With the defaults, a record priced at 0 still passes
                // because the minimum is -1.
                items_temp = items_temp.Where(c => c.PriceInt >= priceMinInt).ToList();
                items_temp = items_temp.Where(c => c.PriceInt <= priceMaxInt).ToList();
                items_temp = items_temp.Where(c => c.KmInt >= kmMinInt).ToList();
                items_temp = items_temp.Where(c => c.KmInt <= kmMaxInt).ToList();
                items_temp = items_temp.Where(c => c.YearInt >= yearMinInt).ToList();
                items_temp = items_temp.Where(c => c.YearInt <= yearMaxInt).ToList();

                items.Clear();

                // Takes records in file order. For example, 30 matches yield the records at
                // positions 0 to 11.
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
        private static List<Item> LoadJsonDatabase(string location)
        {
            try
            {
                // Reads the whole file as text. The true argument lets a byte-order mark override
                // the ASCII encoding.
                using (StreamReader r = new StreamReader(location, Encoding.ASCII, true))
                {
                    string json = r.ReadToEnd();
                    // A JSON literal null deserializes to null and falls through to the null
                    // return below. Otherwise the text is parsed a second time to produce the list
                    // that is returned.
                    if (JsonConvert.DeserializeObject<List<Item>>(json) != null)
                    {
                        return JsonConvert.DeserializeObject<List<Item>>(json);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("No database as it is first time..");
            }
            catch (System.IO.IOException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (JsonReaderException)
            {

            }
            Console.WriteLine("LoadJsonDatabase");
            return null;
        }
    }
}
