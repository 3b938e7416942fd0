/*
 * Builds a search address for a dealer listing site from the criteria and parses the returned
 * results page into Item objects. GetCarUrlFromSearch turns the criteria into a path and query
 * string, so the site does the filtering. After the caller fetches that page, ExtractCarsAsync
 * splits it on the listing-title marker and reads each block with ExtractKeyword. It maps each
 * branch name to a state through GetState and the branches table, and keeps the first 12 items in
 * the shared static list. GetItemFoundCount reads the total from the page's result counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using EvvoDex.Models;

namespace EvvoDex
{
    class AudiSearchDecoder
    {
        /// <summary>
        /// Shared by all instances and cleared at the start of each ExtractCarsAsync call.
        /// </summary>
        public static List<Models.Item> items = new List<Models.Item>();

        static String _quaryUrl = "";
        static Boolean isFast = false;

        

        /// <summary>
        /// Each occurrence begins one listing block; the text before the first occurrence is
        /// skipped.
        /// </summary>
        private const string itemsSeperatorString = "cl-title\">";
        private const string locationSperatorString = "/suburb-";
        private const string locationStartString = "located at: <span>";
        private const string catagoryString = "formType\" value=";
        private const string makeString = "make\" value=";
        private const string modelString = "model\" value=";
        private const string yearString = "Year</span> ";
        private const string priceString = ">$";
        private const string bodyString = "body='";
        private const string colorString = "colour\" value=";
        private const string odometerString = "KMs</span> ";
        private const string urlString = "<a href=\"";
        private const string urlStartString = "https://www.motorfind.com.au";
        private const string imageString = "https://carsales";
        private const string fuelString = "Fuel Type</span> ";
        private const string titleStartString = "title=\"";
        private const string titleEndString = "\"";
        private const string transString = "Transmission</span> ";
        private const string carCountString = "<div class=\"result-counter\">\nViewing ";
        private const string carCountStartString = " of ";
        private const string carCountEndString = " results";


        /// <summary>
        /// Order matters: each state code entry precedes the branch names in that state, and
        /// GetState uses the most recent code it has passed.
        /// </summary>
        String[] branches = new String[] { "NSW", "Alto Artarmon", "Mosman", "Parramatta", "Sydney", "Alessi", "Bellbowrie", "Wollongong", "Newcastle", "Five Dock",
        "Orange", "Alto Central Coast", "Sutherland", "Alto Pennant Hills","Wagga","New England","Alto Macarthur","NT","Darwin",
"VIC","Penfold Burwood","Doncaster","Melbourne","Brighton","Geelong","Richmond","Mornington","Barry Bourke","Bendigo","Ballarat","Shepparton","Waverley",
"QLD","Brisbane","Sunshine Coast","Gold Coast","Townsville","Cairns","Indooroopilly","Toowoomba","South Brisbane",
"TAS","Launceston","Hobart",
"WA","Perth",
"SA","Solitaire"};





        /// <summary>
        /// Skips keyword plus one character, such as an opening quote, takes the text up to the
        /// next quote, then cuts it at any '?'. For example src="a.jpg?w=1" with keyword src= gives
        /// "a.jpg". A keyword at index 0 or a missing keyword gives "".
        /// </summary>
        private String ItemGetItem(String data, String keyword)
        {
            String temp = "";
            int startIndex = 0;
            int endIndex = 0;
            startIndex = data.IndexOf(keyword);

            if (startIndex > 0)
            {
                temp = data.Substring(startIndex + keyword.Length + 1);

                endIndex = temp.IndexOf("\"");
                if (endIndex > 0)
                {
                    temp = temp.Substring(0, endIndex);
                 

                }
            }
            endIndex = temp.IndexOf("?");
            if (endIndex > 0)
            {
                temp = temp.Substring(0, endIndex);


            }
            return temp;

        }
        /// <summary>
        /// Takes the text from keyword up to the next '&lt;' and keeps only the first word when
        /// there are several, for example "GT Sport&lt;" → "GT". It returns "UNKNOWN" when no
        /// '&lt;' follows, or when '&lt;' follows immediately, and "" when the keyword is not found
        /// past index 0.
        /// </summary>
        private String ItemGetBadge(String data, String keyword)
        {
            String temp = "";
            int startIndex = 0;
            int endIndex = 0;
            startIndex = data.IndexOf(keyword);

            if (startIndex > 0)
            {
                temp = data.Substring(startIndex + keyword.Length);

                endIndex = temp.IndexOf("<");
                if (endIndex > 0)
                {
                    temp = temp.Substring(0, endIndex);
                }
                else
                {
                    return "UNKNOWN";
                }
            }
            String[] words = temp.Split(' ');
            if (words.Count() > 1)
            {
                temp = words[0];
            }
            return temp;

        }

        /// <summary>
        /// Lowercases the whole string and then capitalises the first letter, for example "MOTORS"
        /// → "Motors".
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLower();

            // convert to char array of the string
            char[] letters = s.ToCharArray();

            // upper case the first char
            letters[0] = char.ToUpper(letters[0]);

            // return the array made of the new char array
            return new string(letters);
        }


        /// <summary>
        /// After fixed words are stripped from the branch name, the table is walked in order,
        /// remembering the last entry that contains a state code. The name is matched
        /// case-insensitively. For example "Geelong" passes "VIC" first and returns "VIC". An
        /// unknown name returns "".
        /// </summary>
        private String GetState(String branch)
        {
            String[] states = new String[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };

            String state = "";
            branch = branch.Replace("Centre ", string.Empty).Replace("Audi ", string.Empty).Replace(" Preowned", string.Empty);
            for (int i = 0; i < branches.Length; i++)
            {
                for (int j = 0; j < states.Length; j++)
                {
                    if (branches[i].Contains(states[j]))
                    {
                        state = states[j];
                    }
                }
                if (branches[i].ToLower() == branch.ToLower())
                {
                    return state;
                }

            }

            return "";
        }

        /// <summary>
        /// Returns "" for a make other than the one this site lists, so the caller can skip the
        /// site. Prices lose '$' and commas. The price range (default 0–500000) and the year range
        /// (default 1980 to the current year) are always sent; km, body, state and keyword are
        /// appended only when given. For example model "A4" with yearMin "2015" gives the listing
        /// path followed by /A4?pricefrom=0&amp;priceto=500000&amp;yearfrom=2015&amp;yearto= and
        /// the current year.
        /// </summary>
        public static string GetCarUrlFromSearch(String yearMin, String yearMax, String make, String model, String badge, String kmMin, String kmMax, String location, String category, String body, String priceMin, String priceMax, String trans, String seats, String keyword, int page = 0)
        {
            int temp = 0;

            int priceMinInt = 0;
            int priceMaxInt = 500000;
            int yearMinInt = 1980;
            int yearMaxInt = DateTime.Now.Year;
            String modelStr = "";
            String yearStr = "";
            String bodyStr = "";
            String badgeStr = "";
            if (make.ToLower() != "audi" && make != "")
            {
                return "";

            }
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
            if (kmMin != "" && kmMin != null)
            {
                temp = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out temp);
                // The km parameter is reused to hold its query fragment; an unparseable value is
                // sent as 0.
                kmMin = "&kmsfrom=" + temp.ToString();
            }
            if (kmMax != "" && kmMax != null)
            {
                temp = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out temp);
                kmMax = "&kmsto=" + temp.ToString();
            }

            if (model != "" && model != null)
            {
                modelStr = "/" + model;
            }
            // The badge is sent only together with a model, since the site filters badges within a
            // model path.
            if (model != "" && model != null && badge != "" && badge != null)
            {
                badgeStr = "&badge=" + badge;
            }
            if (location != "" && location != null)
            {
                location = "&state=" + location.ToLower();
            }
            if (body != "" && body != null)
            {
                bodyStr =  "&body=" + body;
            }

            yearStr = "&yearfrom="+yearMinInt.ToString()+"&yearto=" + yearMaxInt.ToString();
            if (keyword != "" && keyword != null)
            {
                keyword = "&keywords=" + keyword;
            }
            return "https://audisearch.com.au/listing" + modelStr + "?pricefrom=" + priceMinInt.ToString()+"&priceto="+priceMaxInt.ToString()+ yearStr+ kmMin+ kmMax+ bodyStr+ badgeStr+ location+keyword;

        }

        

        /// <summary>
        /// Reads the number between " of " and " results" after the counter block, for example
        /// "Viewing 1 - 12 of 345 results" → 345. It returns 0 when any marker is missing or the
        /// number does not parse; the counter marker includes a newline and must match exactly.
        /// </summary>
        public static int GetItemFoundCount(string html)
        {
            int startIndex = 0;
            int endIndex = 0;
            String line = "";
            int carCount = 0;

            startIndex = html.IndexOf(carCountString);
            if (startIndex > 0)
            {
                line = html.Substring(startIndex + carCountString.Length);
                startIndex = line.IndexOf(carCountStartString);
                if (startIndex > 0)
                {
                    line = line.Substring(startIndex + carCountStartString.Length);
                    endIndex = line.IndexOf(carCountEndString);
                    if (endIndex > 0)
                    {
                        line = line.Substring(0, endIndex);
                        int.TryParse(line, out carCount);
                        return carCount;
                    }
                }

            }
            return 0;

        }

        /// <summary>
        /// Same contract as the static ExtractKeyword in AllianceDecoder, except that a keyword at
        /// index 0 counts as not found.
        /// </summary>
        private String ExtractKeyword(String data, String keyword, String endKeyword)
        {
            String temp = "";
            int startIndex = 0;
            int endIndex = 0;
            startIndex = data.IndexOf(keyword);

            if (startIndex > 0)
            {
                temp = data.Substring(startIndex + keyword.Length);

                endIndex = temp.IndexOf(endKeyword);
                if (endIndex > 0)
                {
                    temp = temp.Substring(0, endIndex);

                    return temp;
                }

            }
            return "";
        }


        public List<Item> ExtractCarsAsync(String html, string fileName, string _location, string quaryUrl, Boolean fast = false)
        {

            String[] itemLines = html.Split(new string[] { itemsSeperatorString }, StringSplitOptions.None);
            String[] words = null;

            String line = "";
            String temp = "";
            int parsed = 0;
            int i = 0;

            // Clearing the shared list keeps results from a previous search out of this one.
            items.Clear();
            _quaryUrl = quaryUrl;
            isFast = fast;

            for (int c = 1; c < itemLines.Length; c++)
            {
                Item item = new Item();


                item.Site = "AudiSearch";
                item.Catagory = "Dealer";
                line = itemLines[c];
                // The location ends at " |" when a second detail follows, and otherwise at the
                // next tag.
                temp = ExtractKeyword(line, locationStartString, " |");
                if (temp == "")
                {
                    temp = ExtractKeyword(line, locationStartString, "<");

                }
                item.Location = GetState(temp);
                temp = ExtractKeyword(line, yearString, "</li>");
                // A failed TryParse sets parsed to 0, so a missing year, price or km reads as 0.
                int.TryParse(temp, out parsed);
                item.YearInt = parsed;
                temp = ExtractKeyword(line, priceString, "</span>").Replace(",", string.Empty);
                int.TryParse(temp, out parsed);
                item.PriceInt  = parsed;
                temp = ExtractKeyword(line, odometerString, "<").Replace(",", string.Empty);
                int.TryParse(temp, out parsed);
                item.KmInt = parsed;

                item.Url = ExtractKeyword(line, urlString, "\"");
                // ExtractKeyword drops the marker, so the image prefix is added back in front of
                // the result.
                item.Image = imageString + ExtractKeyword(line, imageString, "\" ");
                item.Source = "https://w7.pngwing.com/pngs/737/775/png-transparent-audi-car-volkswagen-bmw-auto-union-audi-text-trademark-logo.png";
                item.FuelType = ExtractKeyword(line, fuelString, "</li>");
                // Title words are an optional leading year, then make, model and badge. For
                // example "2019 Brand Q5 Sport" skips 2019 and gives make Brand, model Q5 and
                // badge Sport. With three words and a year, the badge is empty.
                temp = ExtractKeyword(line, titleStartString, "\"");

                words = temp.Split(' ');
                if (words.Length >= 3)
                {
                   
                    i = 0;
                    int.TryParse(words[i], out parsed);
                    if (parsed != 0)
                    {
                        i++;
                    }

                    item.Make = words[i++];
                    item.Model = words[i++];
                    item.Badge = i < words.Length ? words[i++] : string.Empty;

                }

                item.Transmission = ExtractKeyword(line, transString, "</li>").Replace("CVT", "Automatic");

                item.Id = "-1";
                // Listings whose badge or model is longer than 20 characters are dropped.
                if (item.Badge.Length > 20 || item.Model.Length > 20)
                {
                    continue;

                }
                // Only the first 12 items are kept; later blocks are still parsed but not added.
                if (items.Count < 12)
                {
                    items.Add(item);
                }


                // 12 items per search
            }
            return items;
        }





    }
}
