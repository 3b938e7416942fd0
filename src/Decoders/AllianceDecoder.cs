/*
 * Turns an auction site's stock table page into Item objects and filters them locally against
 * search criteria held in static fields. GetCarUrlFromSearch has to run first: it stores the
 * criteria and returns the fixed stock page address, which the caller downloads. ExtractCarsAsync
 * then splits that page into table rows and builds one item per row. It filters and caps the items
 * and leaves the result in the shared static list that GetCarsFound returns; GetCarFoundCount
 * returns the count recorded during that call. ExtractItem separately fills in one item's detail
 * fields and images from its detail page. Because the criteria, list and count are static, every
 * instance shares a single search at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

namespace EvvoDex
{
    class AllianceDecoder
    {
        /// <summary>
        /// Shared by all instances. ExtractCarsAsync clears it at the start and then replaces it
        /// with filtered copies, and GetCarsFound returns whatever it holds last.
        /// </summary>
        public static List<Models.Item> items = new List<Models.Item>();

        /// <summary>
        /// Search criteria stored by GetCarUrlFromSearch and read by ExtractCarsAsync; an empty
        /// string means the criterion is not applied.
        /// </summary>
        private static String yearMin_ = "";
        private static String yearMax_ = "";
        private static String make_ = "";
        private static String model_ = "";
        private static String badge_ = "";
        private static String kmMin_ = "";
        private static String kmMax_ = "";
        private static String location_ = "";
        private static String category_ = "";
        private static String body_ = "";
        private static String priceMin_ = "";
        private static String priceMax_ = "";
        private static String trans_ = "";
        private static String seats_ = "";
        private static String keyword_ = "";

        /// <summary>
        /// Number of items left after the make, model, year, km and location filters, taken before
        /// the keyword selection and the MAX_CARS cap.
        /// </summary>
        private static int car_count = 0;
        private static int MAX_CARS = 12;

        /// <summary>
        /// Each occurrence starts a stock table row; the text before the first occurrence is page
        /// header and is skipped.
        /// </summary>
        private const String carsSeperatorString = "<td nowrap width=";
        private const String catagoryString = "formType\" value=";
        private const String makeString = "make\" value=";
        private const String modelString = "model\" value=";
        private const String yearString = "data-ProductionYear=\"";
        private const String priceString = "<h3 class=\"price-value\">$";
        private const String colorString = "colour\" value=";
        private const String odometerString = "data-InitialKms=\"";
        /// <summary>
        /// GetCarImageUrl takes the text between these two markers as the thumbnail path.
        /// </summary>
        private const String imageStartString = "<img src='";
        private const String imageEndString = ".jpg";
        /// <summary>
        /// GetCarUrl takes the text between these two markers and prefixes the base address to it.
        /// </summary>
        private const String urlStartString ="href='";
        private const String urlEndString = "'>";
        private const String baseUrlString = "http://www.allianceauctions.com.au/";
        private const String urlString = "data-vehicle-id=\"";
       
        private const String emptyImageString = "https://www.allianceauctions.com.au/images/blank.jpg";
        private const String carCountString = "<div class=\"result-counter\">\nViewing ";
        private const String carCountStartString = " of ";
        private const String carCountEndString = " results";

        /// <summary>
        /// Detail-page markers used by ExtractItem; each value runs from the marker to the next
        /// '&lt;'.
        /// </summary>
        private const String itemImagesSeprator = "thumb\" src";
        private const String itemTitle = "Vehicle\">";
        private const String itemKm = "Odometer\">";
        private const String itemFuel = "Fuel\">";
        private const String itemTrans = "Transmission\">";
        private const String itemPrice = "cc-advert-price\">";

        private const String itemComments = "Extras\">";
        private const String itemImageUrl = "http";
 



        /// <summary>
        /// Mutates and returns the same Item it is given. Each field is the text after a label
        /// marker up to the next '&lt;', cleaned of line breaks and leftover tags; a missing label
        /// yields an empty string.
        /// </summary>
        public static Item ExtractItem(String html, String url, Item itemIn)
        {
            Item item = itemIn;


            item.Site = "Alliance";
            item.Km = ExtractKeyword(html, itemKm, "<");
            item.FuelType= ExtractKeyword(html, itemFuel, "<").Replace("\n",string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Transmission = ExtractKeyword(html, itemTrans, "<").Replace("\n", string.Empty).Replace("<td>", string.Empty); 
            item.Comments = ExtractKeyword(html, itemComments, "<").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            // Example: "Used Holden-Commodore" becomes "Holden Commodore".
            item.Description = ExtractKeyword(html, itemTitle, "<").Replace("Used ", string.Empty).Replace("-", " ");

            // Every piece after the first begins with one thumbnail's src attribute. When no
            // thumbnail marker exists, the listing image taken from the table row is added
            // instead.
            String[] imageLines = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
            if (imageLines.Length <= 1)
            {
                ImageItem image = new ImageItem();
                image.Source = item.Image;
                item.Images.Add(image);
            }
            for (int i=1;i< imageLines.Length; i++)
            {
                ImageItem image = new ImageItem();
                // Quotes are removed so the source is the text between '=' and the next space, for
                // example ="a.jpg" alt → =a.jpg alt → "a.jpg".
                imageLines[i] = imageLines[i].Replace("'", string.Empty);
                image.Source = ExtractKeyword(imageLines[i],"="," ");
                // A linear scan that also checks images already on the item, so repeated
                // thumbnails are added once.
                Boolean found = false;
                foreach (ImageItem imageItem in item.Images)
                {
                    if (imageItem.Source == image.Source)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    item.Images.Add(image);

                }
            }
 
            return item;

        }
        public List<Item> ExtractCarsAsync(String html, string fileName,string _location, string quaryUrl, Boolean fast = false)
        {

            String[] lines = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            String[] cells=null;
            int temp = 0;
            // Clears the shared list so results from a previous search do not carry over.
            items.Clear();
        
            for (int i=1;i<lines.Length;i++)
            {
                Item item = new Item();
                // Site, category and state are fixed for every row of this stock page.
                item.Site = "Alliance Auctions";
                item.Catagory = "Auction";
                item.Location = "NSW";
                // After line breaks, tabs and closing tags are stripped, splitting on "<td>" makes
                // cells[k] the text of the k-th cell. cells[0] is the row's opening markup, which
                // holds the link and the image.
                cells = lines[i].Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t",string.Empty).Replace("</td>", string.Empty).Split(new string[] { "<td>" }, StringSplitOptions.None);
                // Indices up to 11 are read, so shorter rows are skipped rather than risk an
                // out-of-range index.
                if (cells.Length >= 13)
                {
                    // A five-character date cell supplies a two-digit year from its last two
                    // characters, prefixed with "20". For example "03/98" → 2098, which is above
                    // 2040, so it becomes 1998; "05/19" → 2019. A failed parse gives 0.
                    if (cells[2].Length == 5)
                    {
                        int.TryParse("20"+cells[2].Substring(3), out temp);
                        if (temp > 2040)
                        {
                            temp -= 100;
                        }
                        item.YearInt = temp;
                    }
                    item.Url = GetCarUrl(cells[0]);
                    item.Image = GetCarImageUrl(cells[0]).Replace("/thumbnails", string.Empty);
                    item.Source = "sites/alliance.png";
                    item.Make = cells[3];
                    item.Model = cells[4];
                    item.Badge = cells[5];
                    item.Transmission= "Manual";
                    // Any transmission cell containing "AUTO" maps to Automatic; every other value
                    // maps to Manual.
                    if (cells[7].Contains("AUTO"))
                    {
                        item.Transmission = "Automatic";
                    }
                    item.Color = cells[8];
                    item.FuelType = cells[10];
                    temp = 0;
                    // int.TryParse rejects thousands separators, so an odometer cell such as
                    // "12,345" yields 0.
                    int.TryParse(cells[11], out temp);
                    item.KmInt = temp;

                    items.Add(item);
                }
            }

            // Defaults used in the non-keyword branch when a criterion is empty. Commas and " km"
            // are removed before parsing, and an unparseable criterion becomes 0.
            int kmMinInt = 0;
            int kmMaxInt = 30000;
            int yearMinInt = 1900;
            int yearMaxInt = 2030;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            if (priceMin_ != "")
            {
                temp = 0;
                int.TryParse(priceMin_.Replace(",", string.Empty), out temp);
                priceMinInt = temp;
            }
            if (priceMax_ != "")
            {
                temp = 0;
                int.TryParse(priceMax_.Replace(",", string.Empty), out temp);
                priceMaxInt = temp;
            }
            if (kmMin_ != "")
            {
                temp = 0;
                int.TryParse(kmMin_.Replace(",", string.Empty).Replace(" km",string.Empty), out temp);
                kmMinInt = temp;
            }
            if (kmMax_ != "")
            {
                temp = 0;
                int.TryParse(kmMax_.Replace(",", string.Empty).Replace(" km", string.Empty), out temp);
                kmMaxInt = temp;
            }
            if (yearMin_ != "")
            {
                temp = 0;
                int.TryParse(yearMin_, out temp);
                yearMinInt = temp;
            }
            if (yearMax_ != "")
            {
                temp = 0;
                int.TryParse(yearMax_, out temp);
                yearMaxInt = temp;
            }
            // Case-insensitive exact match; the model is applied only when a make is also given.
            if (make_ != "" && make_ != null)
            {
                items = items.Where(p => p.Make.ToLower() == make_.ToLower()).ToList();
                if (model_ != "" && model_ != null)
                {
                    items = items.Where(p => p.Model.ToLower() == model_.ToLower()).ToList();
                }
            }
            // These filters run only when the criterion was supplied, so the defaults above do not
            // restrict them.
            if (yearMin_ != "" && yearMin_ != null)
            {
                items = items.Where(p => p.YearInt >= yearMinInt).ToList();
            }
            if (yearMax_ != "" && yearMax_ != null)
            {
                items = items.Where(p => p.YearInt <= yearMaxInt).ToList();
            }
            
 

            if (kmMin_ != "" && kmMin_ != null)
            {
                items = items.Where(p => p.KmInt >= kmMinInt).ToList();
            }
            if (kmMax_ != "" && kmMax_ != null)
            {
                items = items.Where(p => p.KmInt <= kmMaxInt).ToList();
            }
            if (location_ != "" && location_ != null)
            {
                items = items.Where(p => p.Location.ToLower() == location_.ToLower()).ToList();
            }
            // Recorded before the keyword selection and the cap, so it reports the total matches
            // rather than the number returned.
            car_count = items.Count();


            List<Item> selected =null;

            // Each space-separated word gathers the items whose year equals the word as a number,
            // whose make or model equals it ignoring case, or whose badge contains it. For example
            // "2015 corolla" selects every 2015 item plus every Corolla model. The union is then
            // reduced by Distinct and the first MAX_CARS are kept.
            if (keyword_ != "" && keyword_ != null)
            {
                String[] quaries = keyword_.Split(' ');
                temp = 0;
                selected = new List<Item>();
                List<Item> yearItems = new List<Item>();
                List<Item> makeItems = new List<Item>();
                List<Item> modelItems = new List<Item>();
                List<Item> badgeItems = new List<Item>();
                foreach (String quary in quaries)
                {
                    // A non-numeric word parses to 0 and selects no year matches, and so does the
                    // word "0".
                    int.TryParse(quary, out temp);
                    if (temp != 0)
                    {
                        yearItems = items.Where(c => c.YearInt == temp).ToList();
                    }
                    else
                    {
                        yearItems = new List<Item>();
                    }
                    makeItems = items.Where(c => c.Make.ToLower() == quary.ToLower()).ToList();
                    modelItems = items.Where(c => c.Model.ToLower() == quary.ToLower()).ToList();
                    badgeItems = items.Where(c => c.Badge.ToLower().Contains(quary.ToLower())).ToList();

                    selected.AddRange(yearItems);
                    selected.AddRange(makeItems);
                    selected.AddRange(modelItems);
                    selected.AddRange(badgeItems);
                }
                // Distinct uses Item's equality, so items gathered by more than one word or rule
                // are collapsed before the cap.
                items = selected.Distinct().Take(MAX_CARS).ToList();
            }
            else
            { 
                if (make_ != "" && make_ != null && model_ != "" && model_ != null)
                {
                    selected = items.Where(c => c.Make == make_).ToList();
                    selected = items.Where(c => c.Model == model_).ToList();
                }
                else if (make_ != "" && make_ != null)
                {
                    selected = items.Where(c => c.Make == make_).ToList();
                }
                if (location_ != "" && location_ != null)
                {
                    selected = items.Where(c => c.Location == location_).ToList();
                }

                selected = items.Where(c => c.PriceInt >= priceMinInt).ToList();
                selected = items.Where(c => c.PriceInt <= priceMaxInt).ToList();
                selected = items.Where(c => c.KmInt >= kmMinInt).ToList();
                selected = items.Where(c => c.KmInt <= kmMaxInt).ToList();
                selected = items.Where(c => c.YearInt >= yearMinInt).ToList();
                selected = items.Where(c => c.YearInt <= yearMaxInt).ToList();
                // selected is a separate list built by ToList, so clearing items here does not
                // empty it.
                items.Clear();


                // Copies the first MAX_CARS items in page order.
                if (selected.Count > MAX_CARS)
                {
                    for (int i = 0; i < MAX_CARS; i++)
                    {
                        items.Add(selected.ElementAt(i));
                    }
                }
                else
                {
                    items.AddRange(selected);
                }
            }


            return items;

         
        }

        /// <summary>
        /// Returns the base address plus the text between href=' and the next "'&gt;". For example
        /// &lt;a href='stock.aspx?id=5'&gt; gives the base followed by stock.aspx?id=5. A marker at
        /// index 0 or a missing marker gives "".
        /// </summary>
        private String GetCarUrl(String line)
        {
            int startIndex = 0;
            int endIndex = 0;

            String temp = "";

            startIndex = line.IndexOf(urlStartString);

            if (startIndex > 0)
            {
                temp = line.Substring(startIndex + urlStartString.Length);

                endIndex = temp.IndexOf(urlEndString);
                if (endIndex > 0)
                {
                    temp = baseUrlString + temp.Substring(0, endIndex);
      
                    return temp;
                }

            }
            return "";
        }
        /// <summary>
        /// Returns the text after &lt;img src=' up to the first ".jpg", with ".jpg" appended again.
        /// When either marker is missing, it returns the blank placeholder image; the caller then
        /// removes "/thumbnails" from the result.
        /// </summary>
        private String GetCarImageUrl(String line)
        {
            int startIndex = 0;
            int endIndex = 0;

            String temp = "";

            startIndex = line.IndexOf(imageStartString);

            if (startIndex > 0)
            {
                temp = line.Substring(startIndex + imageStartString.Length);

                endIndex = temp.IndexOf(imageEndString);
                if (endIndex > 0)
                {
                    temp = temp.Substring(0, endIndex)+ imageEndString;

                    return temp;
                }

            }
            return emptyImageString;

        }


        public List<Item> GetCarsFound()
        {
            return items;
        }


        /// <summary>
        /// Returns "" for any page after the first, so only one page is ever fetched. It also
        /// returns "" when a price is given and the category is not "auction", which tells the
        /// caller to skip this site. Otherwise it stores every criterion statically and returns the
        /// fixed stock address; all filtering happens later in ExtractCarsAsync.
        /// </summary>
        public static string GetCarUrlFromSearch(String yearMin, String yearMax, String make, String model, String badge, String kmMin, String kmMax, String location, String category, String body, String priceMin, String priceMax, String trans, String seats, String keyword, int page = 0)
        {
            if (page > 0) {
                return "";
            }
            if (priceMin != "" || priceMax != "")
            {
                if (category.ToLower() != "auction")
                {
                    return "";
                }
            }

            yearMin_ = yearMin;
            yearMax_ = yearMax;
            make_ = make;
            model_ = model;
            badge_ = badge;
            kmMin_ = kmMin;
            kmMax_ = kmMax;
            location_ = location;
            category_ = category;
            body_ = body;
            priceMin_ = priceMin;
            priceMax_ = priceMax;
            trans_ = trans;
            seats_ = seats;
            keyword_ = keyword;
 
            return "https://www.allianceauctions.com.au/as_stock.aspx";

        }


        /// <summary>
        /// Returns the text between the first occurrence of keyword and the next endKeyword. For
        /// example data Fuel"&gt;Petrol&lt; with keyword Fuel"&gt; and end "&lt;" gives "Petrol".
        /// It returns "" when either marker is missing or when endKeyword directly follows keyword.
        /// </summary>
        static String ExtractKeyword(String data, String keyword, String endKeyword)
        {
            String temp="";
            int startIndex = 0;
            int endIndex = 0;
            startIndex = data.IndexOf(keyword);

            if (startIndex >= 0)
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

        /// <summary>
        /// The html argument is not read; the result is the count stored by the last
        /// ExtractCarsAsync call.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {

            return car_count;
        }



    }
}
