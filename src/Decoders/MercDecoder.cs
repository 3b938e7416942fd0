/*
 * Builds search URLs for a dealer used-car site and turns its result-page HTML into Item records.
 * GetCarUrlFromSearch maps form fields into query parameters, and GetCarFoundCount reads the total
 * car count from the page text. ExtractCarsAsync splits the page into one chunk per car and scans
 * each chunk's list entries for marker strings. It cuts values out with CarGetItem and
 * ExtractKeyword, and uses GetState to turn a branch name into a state code. Cars go into the
 * static items list, which ExtractCarsAsync clears first and GetCarsFound returns, so every
 * instance shares one result list.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoDex
{
    class MercDecoder
    {
        /// <summary>
        /// Markers searched for in the page HTML. Each value is read from just after its marker, so
        /// if the markup changes, the matching field comes back empty or zero.
        /// </summary>
        const string carsSeperatorString = "<div class=\"equal-btm\">";
        const string imageString = "<img src=\"";
        const string urlString = "<a href=\"";
        const string titleString = " alt=\"";
        const string priceString = "$";
        const string odometerString = "KMs</span> <span>";
        const string locationString = "<span>Location</span>";
        const string bodyString = "span>Body Type</span>";
        /// <summary>
        /// Text that follows the total count on the page; GetCarFoundCount reads the number written
        /// just before it.
        /// </summary>
        const string carCountStartString = " Mercedes-Benz Cars found";

        /// <summary>
        /// Page 0 adds no page parameter, while page 3 appends "&amp;page=3". The price and km
        /// bounds are always written into the query, using their defaults when the fields are
        /// blank.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int n;
            int kmMinInt = 0;
            int kmMaxInt = 500000;
            int priceMinInt = 600;
            int priceMaxInt = 500000;
            string pageStr = "";

            if (page > 0)
            {
                pageStr = "&page=" + page.ToString();
            }

            // When every field is empty, or every field except keyword is null, a fixed listing
            // address is returned with no filters and no page.
            if (yearMin == "" && yearMax == "" && make == "" && model == "" && badge == "" && kmMin == "" && kmMax == "" && location == "" && category == "" && body =="" && priceMin == ""&& priceMax == "" && trans== "" && seats == "" && keyword == "")
            {
                return "https://www.pre-owned.mercedes-benz.com.au/listing";
            }

            if (yearMin == null && yearMax == null && make == null && model == null && badge == null && kmMin == null && kmMax == null && location == null && category == null && body == null && priceMin == null && priceMax == null && trans == null && seats == null)
            {
                return "https://www.pre-owned.mercedes-benz.com.au/listing";
            }

            // "$20,000" becomes 20000. Text that still fails to parse gives 0, and that 0 replaces
            // the default.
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

            if (kmMin != "" && kmMin != null)
            {
                n = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out n);
                kmMinInt = n;
            }

            if (kmMax != "" && kmMax != null)
            {
                n = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out n); 
                kmMaxInt = n;
            }
            
            // location is reused to hold its whole query fragment, so "NSW" becomes "&state=NSW".
            if (location != "" && location != null)
            {
                location = "&state=" + location;
            }

            string type = "listing";
            // With a model, the path becomes "listing/<model>?", so model "C200" gives
            // "listing/C200?". Without a model it is "listing?". Either way, the next parameter
            // follows the "?" directly.
            if (model != "" && model != null)
            {
                type = "listing";
                model = "/" + model + "?";
            }
            else
            {
                type = "listing?";
            }

            // Parameters are joined in a fixed order, and results are requested sorted by price
            // through orderby.
            return "https://shop.mercedes-benz.com/en-au/shop/vehicle/srp/used/" + type+model+ location + "&pricefrom=" + priceMinInt.ToString() + "&priceto=" + priceMaxInt.ToString() + "&kmsfrom=" + kmMinInt.ToString() + "&kmsto=" + kmMaxInt.ToString() +  pageStr + "&keywords=" + keyword + "&orderby=~Price";
        }

        /// <summary>
        /// Returns the text from just after keyword up to the next double quote, with span tags
        /// removed. For example, 'x&lt;a href="/car/1"&gt;' with the href marker gives "/car/1". A
        /// match at index 0 counts as not found and gives an empty string. If no quote follows, the
        /// whole remainder is kept.
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            string startString = "";
            int startIndex = 0;
            int endIndex = 0;

            startIndex = data.IndexOf(keyword);
            if (startIndex > 0)
            {
                startString = data.Substring(startIndex + keyword.Length);
                endIndex = startString.IndexOf("\"");
                if (endIndex > 0)
                {
                    startString = startString.Substring(0, endIndex);
                }
            }
            startString = startString.Replace("<span>", string.Empty);
            startString = startString.Replace("</span>", string.Empty);

            return startString;
        }

        /// <summary>
        /// Branch names grouped by state. Each state code appears before the branches that GetState
        /// assigns to it.
        /// </summary>
        string[] branches = { "NSW", "Bennetts Green", "Rushcutters Bay", "Alexandria", "Mosman", "Artarmon", "Five Dock", "Chatswood", "Mascot", "Granville North", "Parramatta", "Caringbah", "Waitara", "Miranda", "Mona Vale", "Warwick Farm", "Castle Hill", "2 Anella Ave", "Campbelltown", "VIC", "South Melbourne", "Richmond", "Toorak", "Kew Port", "Melbourne", "Fairfield", "Burwood", "Heidelberg", "West Sunshine", "Moorabbin", "Doncaster", "Melbourne", "Blackburn", "Mulgrave", "Ringwood", "Epping", "Warrnambool", "QLD", "Fortitude Valley", "Brisbane", "Taringa", "Rocklea", "Brisbane", "Gold Coast", "Upper Coomera", "Robina", "Sunshine Coast", "Maroochydore", "Toowoomba", "Lismore", "Hervey", "Baynt", "Darwin", "Fortitude Valley", "WA", "Burswood", "Welshpool", "Bentley", "Osborne", "Park Bassendean", "Perth", "Mandurah", "Bunbury", "TAS", "Hobart", "Launceston", "Alice Springs", "SA", "Malvern", "ACT", "Fyshwick" };

        /// <summary>
        /// Finds the count marker, then walks back to the last space, '&gt;', newline or tab before
        /// it. For example, "&lt;b&gt;1,234" before the marker gives "1,234", which becomes 1234.
        /// Returns 0 if the marker is absent or sits at index 0.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int startIndex = 0;
            int endIndex = 0;
            string startString = "";
            int n = 0;

            startIndex = html.IndexOf(carCountStartString);
            if (startIndex > 0)
            {
                startString = html.Substring(0, startIndex);
                endIndex = startString.LastIndexOfAny(new[] { ' ', '>', '\n', '\t' });
                // If the character right before the marker is itself a delimiter, there is no
                // number to read and the method returns 0.
                if (endIndex < startString.Length - 1)
                {
                    startString = startString.Substring(endIndex + 1).Replace(",", string.Empty);

                    Int32.TryParse(startString, out n);

                    return n;
                }
            }
            return 0;
        }

        /// <summary>
        /// Scans branches in order and remembers the last state code it has passed. The first entry
        /// that contains the given text (case-insensitive) returns that remembered code. "Toorak"
        /// comes after "VIC", so it returns "VIC". Unknown text returns an empty string, while
        /// empty text matches the first entry and returns "NSW".
        /// </summary>
        private string GetState(string branch)
        {
            string[] states = { "NSW", "VIC", "QLD", "TAS", "WA", "SA", "ACT" };
            string output = "";

            branch = branch.Trim();

            for (int n = 0; n < branches.Length; n++)
            {
                for (int n2 = 0; n2 < states.Length; n2++)
                {
                    if (branches[n].Contains(states[n2]))
                    {
                        output = states[n2];
                    }
                }
                if (branches[n].ToLower().Contains(branch.ToLower()))
                {
                    return output;
                }
            }

            return "";
        }

        /// <summary>
        /// Static list, so every instance reads and writes the same results.
        /// </summary>
        public static List<Item> items = new List<Item>();

        public List<Item> GetCarsFound()
        {
            return items;
        }

        /// <summary>
        /// Returns the text between keyword and the next endKeyword after it. It returns an empty
        /// string when either marker is missing, when keyword starts at index 0, or when endKeyword
        /// follows keyword immediately.
        /// </summary>
        string ExtractKeyword(string data, string keyword, string endKeyword)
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
        /// The chunk before the first separator is page header and is skipped, and the last chunk
        /// is skipped as well. A page with N separators therefore yields at most N-1 cars.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] carsArray = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            string[] itemArray = null;
            string temp = "";
            string[] eles = null;
            int n;

            items.Clear();
            for (int n2 = 1; n2 < carsArray.Length-1; n2++)
            {
                Item item = new Item();

                // List entries in a car chunk are scanned in order. A later entry with the same
                // marker overwrites an earlier value, but the image is set only while it is still
                // empty, so the first image found is kept.
                itemArray = carsArray[n2].Split(new[] { "</li>" }, StringSplitOptions.None);
                // Site, transmission and category are fixed values for every car from this site.
                item.Site = "Mercedes Benz";
                item.Transmission = "automatic";
                item.Catagory = "Dealer";

                for (int n3 = 0; n3 < itemArray.Length; n3++)
                {
                    if(itemArray[n3].Contains(urlString))
                    {
                        item.Url = CarGetItem(itemArray[n3], urlString);
                    }

                    if (itemArray[n3].Contains(bodyString))
                    {
                        item.BodyType = CarGetItem(itemArray[n3], bodyString);
                    }

                    if (itemArray[n3].Contains(imageString) && item.Image == "")
                    {
                        item.Image = ExtractKeyword(itemArray[n3], imageString, "?");
                    }

                    item.Source = "sites/merc.png";
                    if (itemArray[n3].Contains(locationString))
                    {
                        item.Location = GetState(CarGetItem(itemArray[n3], locationString));
                    }

                    // "$" matches the first dollar sign in the entry, so "$45,990<" gives "45,990"
                    // and then 45990. If no "<" follows, the commas stay and the parse gives 0.
                    if (itemArray[n3].Contains(priceString))
                    {
                        temp = CarGetItem(itemArray[n3], priceString);
                        n = temp.IndexOf("<");
                        if (n > 0)
                        {
                            temp = temp.Substring(0, n).Replace(",", string.Empty);
                        }
                        Int32.TryParse(temp, out n);
                        item.PriceInt = n;
                    }

                    // Keeps the text before "KM" and strips commas, so "12,345 KM" gives 12345.
                    if (itemArray[n3].Contains(odometerString))
                    {
                        temp = CarGetItem(itemArray[n3], odometerString);
                        n = temp.IndexOf("KM");
                        if (n > 0)
                        {
                            temp = temp.Substring(0, n).Replace(",", string.Empty).Replace("KM",string.Empty);
                        }
                        Int32.TryParse(temp, out n);
                        item.KmInt = n;
                    }

                    // The alt text is split on spaces and read by position as year, make, model
                    // and badge, so "2019 Brand X300 Sport" fills all four. This happens only when
                    // there are at least four words, and any words after the fourth are dropped.
                    if (itemArray[n3].Contains(titleString))
                    {
                        eles = CarGetItem(itemArray[n3], titleString).Split(new[] { " " }, StringSplitOptions.None);
                        if (eles.Length >= 4)
                        {
                            Int32.TryParse(eles[0], out n);
                            item.YearInt = n;
                            item.Make = eles[1];
                            item.Model = eles[2];
                            item.Badge = eles[3];
                        }
                    }
                }

                // A car is kept only if a link was found. The count is checked before each add, so
                // the list can reach 13 entries.
                if ((item.Url != "" && item.Url != null) && items.Count <= 12)
                {
                    items.Add(item);
                }
            }

            return items;
        }
    }
}
