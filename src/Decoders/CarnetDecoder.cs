/*
 * Scrapes Carnet auction listings with the same marker-pair substring approach.
 * GetCarUrlFromSearch builds the search URL and also stores every filter argument in static
 * fields. ExtractCarsAsync later reads those fields to filter the parsed cards in memory, so it
 * must run after GetCarUrlFromSearch for the same search; otherwise it applies the previous
 * search's filters. Each card is split at icon endings into segments: segment 0 holds title,
 * price, image and transmission, segment 2 holds kilometres, and segment 4 holds location.
 * ExtractItem then fills detail-page fields on a chosen Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using EvvoDex.Models;

namespace EvvoDex
{
    /// <summary>
    /// All state is static and shared: the result list and the last search's filters.
    /// </summary>
    class CarnetDecoder
    {
        const string carsSeperatorString = "car-list";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "data-ProductionYear=\"";
        const string colorString = "colour\" value=";
        const string odometerStartString = "</span> ";
        const string odometerEndString = " kms";
        const string imageStartString = "data-original=";
        const string imageEndString = ".jpg";
        const string urlStartString = "<a href=\"";
        const string urlEndString = "'>";
        const string urlSiteString = "https://www.carnet.com.au";
        const string baseUrlString = "https://www.carnet.com.au";
        const string urlString = "< a href=\"";
        const string titleString = "<h1 title=";
        const string priceString = "overall-price";
        const string carCountString = " used ";
        const string carCountStartString = "content=\"";
        const string carCountEndString = " results";
        const string itemImagesSeprator = "<img src=";
        const string itemTitle = "<title>";
        const string itemKm = "kms':";
        const string itemFuel = "Fuel Type:</b> <span>";
        const string itemTrans = "<th>Transmission Type</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "<h2>Comments</h2>";
        const string itemImageUrl = "https";

        /// <summary>
        /// Returns the text between keyword and the next endKeyword. Unlike the CarCity version, a
        /// keyword at index 0 is accepted. The result is "" when either marker is missing or the
        /// end marker immediately follows.
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string ret = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(keyword);
            if (start >=0)
            {
                ret = data.Substring(start + keyword.Length);
                end = ret.IndexOf(endKeyword);
                if (end > 0)
                {
                    ret = ret.Substring(0, end);
                    return ret;
                }
            }
            return "";

        }
        /// <summary>
        /// Fills detail-page fields on the given Item and returns the same object.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "CarNet";
            // Km is kept as the raw text between the marker and the next '}', without numeric
            // parsing.
            item.Km = ExtractKeyword(html, itemKm, "}");
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            // Comments cover only the first paragraph after the Comments heading. Inline tags and
            // double spaces are removed.
            item.Comments = ExtractKeyword(html, itemComments, "</p>").Replace("<br>", string.Empty).Replace("\t", string.Empty).Replace("<p>", string.Empty).Replace("  ", string.Empty).Replace("</li></ol>", string.Empty);
            // The page title becomes the description, with "Used " removed and hyphens turned into
            // spaces.
            item.Description = ExtractKeyword(html, itemTitle, "</title>").Replace("Used ", string.Empty).Replace("-"," ");
            string[] images = html.Split(new[] { itemImagesSeprator }, StringSplitOptions.None);
            if (images.Length == 0)
            {
                ImageItem imageItem = new ImageItem();
                imageItem.Source = item.Image;
                item.Images.Add(imageItem);
            }
            // Piece 0 is the HTML before the first img tag, so image URLs start at piece 1.
            for (int n = 1; n < images.Length; n++)
            {
                ImageItem imageItem = new ImageItem();
                // ExtractKeyword drops the "https" marker itself, so it is added back.
                imageItem.Source = itemImageUrl + ExtractKeyword(images[n], itemImageUrl, "\"");
                bool exist = false;
                // Skips URLs already on the item, so repeated img tags for one image add it only
                // once.
                foreach (ImageItem im in item.Images)
                {
                    if (im.Source == imageItem.Source)
                    {
                        exist = true;
                    }
                }
                if (!exist)
                {
                    item.Images.Add(imageItem);
                }
                                
            }

            return item;
        }
        /// <summary>
        /// Parses result cards into the shared list, keeping at most 12. It then filters the list
        /// by the make, model, year, km and location stored by the last GetCarUrlFromSearch call.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] lines = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            string[] lineinfo = null;
            string line = "";
            int num = 0;
            items.Clear();
            Item itm;
            for (int n = 1; n < lines.Length; n++)
            {
                itm = new Item();
                itm.Site = "CarNet";
                itm.Catagory = "Auction";
                // Line breaks, tabs and cell closers are removed so markers match regardless of
                // page formatting.
                line = lines[n].Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t", string.Empty).Replace("</td>", string.Empty);
                lineinfo = line.Split(new[] { "</use></svg>" }, StringSplitOptions.None);
                // Each icon in the card ends with this marker. Cards with fewer than seven
                // segments are skipped entirely.
                if (lineinfo.Length >= 7)
                {
                    string[] title = GetCarTitle(lineinfo[0]);
                    // At least five title words are required, so a short title leaves year, make,
                    // model and badge unset.
                    if (title != null && title.Length > 4)
                    {
                        Int32.TryParse(title[0], out num);
                        itm.YearInt = num;
                        itm.Make = title[1];
                        itm.Model = title[2];
                        itm.Badge = title[3];
                    }
                    // Location is inferred from the site name text in segment 4. Adelaide maps to
                    // SA; Smithfield and Western Sydney map to NSW.
                    if (lineinfo[4].Contains("Adelaide"))
                    {
                        itm.Location = "SA";
                    } else if (lineinfo[4].Contains("Smithfield") || lineinfo[4].Contains("Western Sydney"))
                    {
                        itm.Location = "NSW";
                    }

                    // A price of -1 means no price marker was found, which differs from 0, an
                    // unparsable price.
                    itm.PriceInt = GetCarPrice(lineinfo[0]);
                    itm.Url = baseUrlString +ExtractKeyword(line, urlStartString, "\"");
                    // Dropping "/thumbnails" turns the thumbnail path into the full-size image
                    // path.
                    itm.Image = GetCarImageUrl(lineinfo[0]).Replace("/thumbnails", string.Empty);
                    itm.Source = "sites/carnet.png";
                    // Manual is the default; any "auto" in segment 0 (case-insensitive) switches
                    // it to Automatic.
                    itm.Transmission = "Manual";
                    if (lineinfo[0].ToLower().Contains("auto"))
                    {
                        itm.Transmission = "Automatic";
                    }
                    num = 0;
                    Int32.TryParse(GetCarKm(lineinfo[2]), out num);
                    itm.KmInt = num;

                    // Collection stops once 12 cards are in the list; later cards on the page are
                    // ignored.
                    if (itm.Url != "" && items.Count < 12)
                    {
                        items.Add(itm);
                    }
                }
            }
            int kmMinInt = 0;
            int kmMaxInt = 0;
            int yearMinInt = 0;
            int yearMaxInt = 0;
            num = 0;
            // Kilometre filters are stored as user text, so commas and " km" are stripped first.
            // "80,000 km" becomes 80000.
            Int32.TryParse(kmMin_.Replace(",", string.Empty).Replace(" km", string.Empty), out num);
            kmMinInt = num;
            num = 0;
            Int32.TryParse(kmMax_.Replace(",", string.Empty).Replace(" km", string.Empty), out num);
            kmMaxInt = num;
            num = 0;
            Int32.TryParse(yearMin_, out num);
            yearMinInt = num;
            num = 0;
            Int32.TryParse(yearMax_, out num);
            yearMaxInt = num;
            // Make and model must match exactly, ignoring case. Model is only applied when make is
            // set.
            if (make_ != "" && make_ != null)
            {
                items = items.Where(p => p.Make.ToLower() == make_.ToLower()).ToList();
                if (model_ != "" && model_ != null)
                {
                    items = items.Where(p => p.Model.ToLower() == model_.ToLower()).ToList();
                }
            }
            if (yearMin_ != "" && yearMin_ != null)
            {
                // Each Where builds a new list and reassigns the static field, so GetCarsFound
                // returns the filtered result.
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
                // Location compares against the state code set during parsing; cards with no
                // recognised site are compared by whatever Location the Item starts with.
                items = items.Where(p => p.Location.ToLower() == location_.ToLower()).ToList();
            }
            return items;
        }

        /// <summary>
        /// Finds "overall-price", then the first '$' after it, and reads up to the next '&lt;'.
        /// Example: `overall-price"&gt;$14,500&lt;` gives 14500. Returns -1 when any marker is
        /// missing.
        /// </summary>
        private int GetCarPrice(string data)
        {
            int ret = 0;
            string line = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(priceString);
            if (start > 0)
            {
                line = data.Substring(start);
                start = line.IndexOf("$");
                if (start > 0)
                {
                    line = line.Substring(start);
                    end = line.IndexOf("<");
                    if (end > 0)
                    {
                        line = line.Substring(0, end).Replace("$", string.Empty).Replace(",", string.Empty);
                        Int32.TryParse(line, out ret);
                        return ret;
                    }
                }
            }
            return -1 ;
        }
        /// <summary>
        /// Reads the h1 title attribute and splits it into words. The +1 skips the opening quote
        /// and end-1 drops the closing quote. Example: `&lt;h1 title="2015 Ford Ranger XLT
        /// Auto"&gt;` gives five words. Returns null when not found.
        /// </summary>
        private string[] GetCarTitle(string data)
        {
            string ret = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(titleString );
            if (start > 0)
            {
                ret = data.Substring(start + titleString.Length + 1);
                end = ret.IndexOf(">");
                if (end > 0)
                {
                    ret = ret.Substring(0, end-1);
                    return ret.Split(new[] { " " }, StringSplitOptions.None);
                }
            }
            return null;
        }
        private string GetCarUrl(string line)
        {
            int start = 0;
            int end = 0;
            string ret = "";
            start = line.IndexOf(urlStartString);
            if (start > 0)
            {
                ret = line.Substring(start + urlStartString.Length + 1);
                end = ret.IndexOf(" class");
                if (end > 0)
                {
                    ret = urlSiteString + ret.Substring(0, end - 1);
                    return ret;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the text between "&lt;/span&gt; " and " kms", e.g. "&lt;/span&gt; 85,000 kms"
        /// gives "85,000". The caller's TryParse then yields 0 because of the comma.
        /// </summary>
        private string GetCarKm(string line)
        {
            int start = 0;
            int end = 0;
            string ret = "";
            start = line.IndexOf(odometerStartString);
            if (start >= 0)
            {
                ret = line.Substring(start + odometerStartString.Length);
                end = ret.IndexOf(odometerEndString);
                if (end > 0)
                {
                    ret = ret.Substring(0, end);
                    return ret;
                }
            }
            return "";
        }
        /// <summary>
        /// Skips "data-original=" and its opening quote, reads up to ".jpg", and puts ".jpg" back.
        /// Returns "" if either marker is missing.
        /// </summary>
        private string GetCarImageUrl(string line)
        {
            int start = 0;
            int end = 0;
            string ret = "";
            start = line.IndexOf(imageStartString);
            if (start > 0)
            {
                ret = line.Substring(start + imageStartString.Length + 1);
                end = ret.IndexOf(imageEndString);
                if (end > 0)
                {
                    ret = ret.Substring(0, end) + imageEndString ;
                    return ret;
                }
            }
            return "";
        }

        /// <summary>
        /// Holds the last extracted and filtered results for all instances.
        /// </summary>
        public static List<Item> items = new List<Item>();

        public List<Item> GetCarsFound()
        {
            return items;
        }
        /// <summary>
        /// Finds " used ", backs up 20 characters, locates content=" and reads up to " used ".
        /// Example: `content="245 used cars` gives 245. Returns 0 when a marker is missing or the
        /// number does not parse.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int start = 0;
            int end = 0;
            string line = "";
            int num = 0;
            start = html.IndexOf(carCountString);
            if (start > 0)
            {
                line = html.Substring(start - 20);
                start = line.IndexOf(carCountStartString);
                if (start > 0)
                {
                    line = line.Substring(start + carCountStartString.Length);
                    end = line.IndexOf(carCountString);
                    if (end > 0)
                    {
                        line = line.Substring(0, end);
                        Int32.TryParse(line, out num);
                        return num;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Filters from the last search, kept so that ExtractCarsAsync can filter parsed cards.
        /// </summary>
        private static string yearMin_ = "";
        private static string yearMax_ = "";
        private static string make_ = "";
        private static string model_ = "";
        private static string badge_ = "";
        private static string kmMin_ = "";
        private static string kmMax_ = "";
        private static string location_ = "";
        private static string category_ = "";
        private static string body_ = "";
        private static string priceMin_ = "";
        private static string priceMax_ = "";
        private static string trans_ = "";
        private static string seats_ = "";
        /// <summary>
        /// Builds the used-car search URL and records every filter in the static fields. It returns
        /// "" when a price bound is given (anything but an empty string) and the category is not
        /// "auction", ignoring case.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int ret = 0;
            int priceMinInt = 600;
            int priceMaxInt = 100000;
            string pageStr = "";
            string locationStr = "";
            if (priceMin != "" || priceMax != "")
            {
                if (category.ToLower() != "auction")
                {
                    return "";
                }
            }

            // Stored before the defaults below are applied, so blank year filters stay blank and
            // are not applied by ExtractCarsAsync.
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

            // Pages are numbered from 1 in the URL; page 0 adds no page parameter.
            if (page > 0)
            {
                pageStr = "&page=" + page.ToString();
            }
            // Price bounds default to 600 and 100000. TryParse failure sets the bound to 0.
            if (priceMin != "" && priceMin != null)
            {
                ret = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out ret);
                priceMinInt = ret;
            }
            if (priceMax != "" && priceMax != null)
            {
                ret = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out ret);
                priceMaxInt = ret;
            }
            if (kmMin != "" && kmMin != null)
            {
                ret = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out ret);
            }
            if (kmMax != "" && kmMax != null)
            {
                ret = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out ret);
            }
            // A blank year range is sent as 0 to 2020.
            if (yearMax == "" && yearMax != null)
            {
                yearMax = "2020";
            }
            if (yearMin == "" && yearMin != null)
            {
                yearMin = "0";
            }
            if (location != "" || location != null)
            {
                // Only SA has a dealer parameter; every other location leaves the search
                // unrestricted.
                if (location == "SA")
                {
                    locationStr = "&dealerId=cnadelaide";
                }
            }
            if (make != "" && make != null)
            {
                make = "/" + make;
            }
            // Model becomes its own path segment even when make is blank.
            if (model != "" && model != null)
            {
                model = "/" + model;
            }
            // Body and keywords are always present as parameters and are empty when not given.
            // Example: make "Ford", model "Ranger" gives the path "/Ford/Ranger" followed by the
            // query.
            return ("https://www.carnet.com.au/cars-for-sale/used/" + make + model + "?body=" + body + "&pricefrom=" + priceMinInt + "&priceto=" + priceMaxInt + "&yearfrom=" + yearMin  + "&yearto=" + yearMax + locationStr + "&keywords=" + keyword + pageStr);
        }


    }
}
