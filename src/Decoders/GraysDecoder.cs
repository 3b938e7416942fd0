/*
 * Builds search URLs for an auction site and turns its result and detail pages into Item records
 * by plain string searching over raw HTML. GetCarUrlFromSearch turns the search form values into a
 * query string. ExtractCarsAsync cuts a results page into per-lot segments and fills the shared
 * static items list with location, price, URL, image, and year, make, model and badge taken from
 * each lot's image alt text. ExtractItem then fills in details for one item from its own page,
 * changing that item in place. Both methods lean on ExtractKeyword, where a marker at position 0
 * counts as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

namespace EvvoDex
{
    class GraysDecoder
    {
        /// <summary>
        /// Each occurrence starts one lot on a results page; ExtractCarsAsync splits on it and
        /// skips the text before the first one.
        /// </summary>
        private const string carsSeperatorString = "<div class=\"\">";
        /// <summary>
        /// Split marker for prices, matched to lots by position in ExtractCarsAsync.
        /// </summary>
        private const string priceSeperatorString = "list-price\"";
        private const string locationSperatorString = "/suburb-";
        /// <summary>
        /// Marker in the page's own links; the text after it gives the search location.
        /// </summary>
        private const string locationStartString = "motor-vehiclesmotor-cycles?location=";
        private const string catagoryString = "formType\" value=";
        private const string makeString = "make\" value=";
        private const string modelString = "model\" value=";
        private const string yearString = "Year</span> ";
        private const string priceString = "$";
        private const string bodyString = "body='";
        private const string colorString = "colour\" value=";
        private const string odometerString = "KMs</span> ";
        /// <summary>
        /// A lot URL is rebuilt as urlString, the text between this and urlEndString, then
        /// urlEndString.
        /// </summary>
        private const string urlString = "https://";
        private const string urlEndString = "?spr=true";
        private const string urlStartString = "https://www.motorfind.com.au";
        private const string imageString = "data-src=\"";
        private const string fuelString = "Fuel Type</span> ";
        /// <summary>
        /// The lot's image alt text is read between these two markers and used as its title.
        /// </summary>
        private const string titleStartString = " alt=\"";
        private const string titleEndString = "\"";
        private const string transString = "Transmission</span> ";

        private const string carCountString = "<div class=\"result-counter\">\nViewing ";
        private const string carCountStartString = " of ";
        private const string carCountEndString = " results";

        /// <summary>
        /// Split marker for the image list on a detail page in ExtractItem.
        /// </summary>
        private const string itemImagesSeprator = "dvRibbon";
        private const string itemTitle = "itemprop=\"name\">";
        /// <summary>
        /// Detail-page markers as they appear in the source, where &amp;#58; is the HTML entity for
        /// a colon.
        /// </summary>
        private const string itemKm = "Odometer Reading&#58; ";
        private const string itemFuel = "Fuel Type&#58; ";
        private const string itemTrans = "Transmission&#58; ";
        private const string itemPrice = "cc-advert-price\">";
        /// <summary>
        /// The detail page's title text, cut at the first "&amp;", becomes the item's Comments.
        /// </summary>
        private const string itemCommentsStart = "<title>";
        private const string itemCommentsEnd = "</title>";
        /// <summary>
        /// Prefix searched for in each image segment and put back in front of the extracted
        /// remainder.
        /// </summary>
        private const string itemImageUrl = "https";
        /// <summary>
        /// Reads a quoted attribute value after keyword: it skips one character (the opening
        /// quote), takes text up to the next quote, then cuts at any "?". Example: keyword make"
        /// value= on make" value="Ford" gives Ford; not found gives "".
        /// </summary>
        private string CarGetItem(string data, string keyword)
        {
            String ReturnString = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            if (start > 0)
            {
                // The +1 skips the quote that follows the value= marker.
                ReturnString = data.Substring(start + keyword.Length+1);
                end = ReturnString.IndexOf("\"");
                if (end > 0)
                {
                    ReturnString = ReturnString.Substring(0, end);
                }
            }
            // Applies even when the keyword was missing, though on "" it does nothing.
            end = ReturnString.IndexOf("?");
            if (end > 0)
            {
                ReturnString = ReturnString.Substring(0, end);
            }

            return ReturnString;
        }
        /// <summary>
        /// Takes the text after keyword up to the next "&lt;" and keeps its first word, e.g. "GXL
        /// Sedan&lt;" gives "GXL".
        /// </summary>
        private string CarGetBadge(string data, string keyword)
        {
            string ReturnString = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            if (start > 0)
            {
                ReturnString = data.Substring(start + keyword.Length);
                end = ReturnString.IndexOf("<");
                if (end > 0)
                {
                    ReturnString = ReturnString.Substring(0, end);
                }
                else
                {
                    // Keyword found but no "<" after it (or "<" right away) gives "UNKNOWN";
                    // keyword missing gives "".
                    return "UNKNOWN";
                }
            }
            string[] words = ReturnString.Split(new char[] { ' ' });
            if (words.Count() > 1)
            {
                ReturnString = words[0];
            }
            return ReturnString;
        }



        /// <summary>
        /// Lowercases everything, then capitalises the first character: "tOYOTA" becomes "Toyota";
        /// null or empty returns "".
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;


            s = s.ToLower();

            char[] c = s.ToCharArray();
            c[0] = char.ToUpper(c[0]);
            return new string(c);
        }

        /// <summary>
        /// Turns the search form into the site's query URL. The location part supplies the "?" that
        /// starts the query, so it must come first.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge,
            string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int temp = 0;
            int priceMaxInt = 500000;
            int yearMinInt = 1980;
            int yearMaxInt = 2020;
            String makePage = "";
            String transPage = "";
            String yearPage = "";
            String minMaxPage = "";
            // min-price is added only when given; an unparseable value sends 0.
            if (priceMin != "" && priceMin != null)
            {
                temp = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out temp);
                minMaxPage = "&min-price=" + temp.ToString();
            }
            if (priceMax != "" && priceMax != null)
            {
                temp = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                // max-price keeps 500000 unless priceMax parses.
                if (int.TryParse(priceMax, out temp))
                    priceMaxInt = temp;
            }

            if (yearMin != "" && yearMin != null)
            {
                temp = 0;
                if (int.TryParse(yearMin, out temp))
                    yearMinInt = temp;
            }
            if (yearMax != "" && yearMax != null)
            {
                temp = 0;
                if (int.TryParse(yearMax, out temp))
                    yearMaxInt = temp;
            }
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
            // Model is sent only together with make; a model on its own is dropped.
            if (make != "" && make != null)
            {
                makePage = "&make=" + make;
            }
            if (model != "" && model != null && make != "" && make != null)
            {
                makePage = "&make=" + make + "&model=" + model;
            }
            if (trans != "" && trans != null)
            {
                transPage = "&transmission=" + trans;
            }
            // Without a location the URL still carries an empty location parameter so the "&"
            // parameters that follow stay valid.
            if (location != "" && location != null)
            {
                location = "?location=" + location;
            }
            else
            {
                location = "?location=";
            }

            // max-price is always present.
            minMaxPage = minMaxPage + "&max-price=" + priceMaxInt.ToString();

            // Lists every year in the range: yearMin 2018 and yearMax 2020 give
            // "&year=2018,2019,2020"; if yearMin exceeds yearMax only yearMin is sent.
            yearPage = "&year=" + yearMinInt.ToString();
            for (int i = yearMinInt + 1; i <= yearMaxInt; i++)
            {
                yearPage = yearPage + "," + i.ToString();
            }

            // The keyword is appended as typed, spaces included.
            if (keyword != "" && keyword != null)
            {
                keyword = "&q=" + keyword;
            }
            // Order: location first (it holds "?"), then make/model, years, transmission, prices,
            // keyword.
            return "https://www.graysonline.com/automotive-trucks-and-marine/motor-vehiclesmotor-cycles" + location + makePage + yearPage + transPage + minMaxPage + keyword;
        }

        /// <summary>
        /// Shared state set by ExtractCarsAsync; items is the list every call clears, refills and
        /// returns.
        /// </summary>
        private static string _quaryUrl = "";
        private static bool isFast = false;
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// Same rules as the other decoder: text between keyword and the next endKeyword, "" when
        /// either is missing or the value is empty, and a keyword at index 0 counts as absent.
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string ReturnString = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            if (start > 0)
            {
                ReturnString = data.Substring(start + keyword.Length);
                end = ReturnString.IndexOf(endKeyword);
                if (end > 0)
                {
                    ReturnString = ReturnString.Substring(0, end);
                    return ReturnString;
                }
            }
            return "";
        }

        /// <summary>
        /// Fills detail fields on itemIn itself and returns the same instance; itemIn.Images must
        /// already exist, since images are added to it.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "Graysonline";


            item.Km = ExtractKeyword(html, itemKm, "<");
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Transmission= ExtractKeyword(html, itemTrans, "<").Replace("\n", string.Empty).Replace("<td>", string.Empty);

            // Comments run from the page title to the first "&", with line breaks, tabs and list
            // tags stripped.
            item.Comments = ExtractKeyword(html, itemCommentsStart, "&").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>",string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            // Description drops "Used " and double spaces and turns CRLF into single spaces.
            item.Description = ExtractKeyword(html, itemTitle, "<").Replace("Used ",string.Empty).Replace("\r\n", " ").Replace("  ", string.Empty);

            // Segment 0 is the page before the first image marker, so images are read from segment
            // 1 on.
            string[] imagesHtml = html.Split(new[] { itemImagesSeprator }, StringSplitOptions.None);

            // No marker on the page: the thumbnail from the results page becomes the only image.
            if(imagesHtml.Length <= 1)
            {
                ImageItem image = new ImageItem();
                image.Source = item.Image;
                item.Images.Add(image);
            }
            for (int j = 1; j < imagesHtml.Length; j++)
            {
                ImageItem image = new ImageItem();
                // Source is "https" plus the text after the segment's first "https" up to a quote.
                image.Source = itemImageUrl + ExtractKeyword(imagesHtml[j], itemImageUrl, "\"");
                bool doublicate = false;
                // An image whose Source is already in the list, from this page or earlier, is not
                // added again.
                foreach (ImageItem imageL in item.Images)
                {
                    if (imageL.Source == image.Source)
                        doublicate = true;
                }
                if (doublicate == false)
                    item.Images.Add(image);

            }
            return item;
        }
        /// <summary>
        /// Parses one results page into items, returning the shared static items list; the method
        /// itself runs synchronously.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] lotsHtml = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            // Prices are matched to lots by index, so the i-th price marker is taken as the i-th
            // lot's price; a lot with no matching segment gets price 0.
            string[] pricesHtml = html.Split(new[] { priceSeperatorString }, StringSplitOptions.None);
            
            string[] title;
            string lotHtml = "";
            string text = "";
            string _locationTemp = "";
            int price = 0;
            // Clearing here means a list returned by an earlier call is emptied and refilled.
            items.Clear();
            _quaryUrl = quaryUrl;
            isFast = fast;
            // Location is taken once for the page and upper-cased; every lot shares it.
            _locationTemp = ExtractKeyword(html, locationStartString, "\"").ToUpper();

            // Longer than 3 characters means the value ran into other parameters, so it is re-read
            // up to "&": vic&make=x becomes VIC.
            if (_locationTemp.Length > 3)
            {
                _locationTemp = ExtractKeyword(html, locationStartString, "&").ToUpper();
            }

            // Starts at 1 because segment 0 is the page before the first lot.
            for (int i = 1; i < lotsHtml.Length; i++)
            {
                Item item = new Item();
                item.Site = "Graysonline";
                item.Catagory = "Auction";

                lotHtml = lotsHtml[i];
                item.Location = _locationTemp;
                // Commas are removed before parsing, so "$12,500<" gives 12500; an unparseable
                // price leaves 0.
                text = i < pricesHtml.Length ? ExtractKeyword(pricesHtml[i], priceString, "<").Replace(",",string.Empty) : "";
               
                int.TryParse(text, out price);
                item.PriceInt = price;

                item.Url = urlString + ExtractKeyword(lotHtml, urlString, urlEndString) + urlEndString;

                // Removing "amp;" turns HTML-escaped "&amp;" in the image link into "&".
                item.Image = ExtractKeyword(lotHtml, imageString, "\" ").Replace("amp;",string.Empty);
                item.Source = "sites/graysonline.png";
                text = ExtractKeyword(lotHtml, titleStartString, titleEndString);
                // Title words map to fields only with at least 3 words; fewer leaves year, make,
                // model and badge unset.
                title = text.Split(new[] { " " }, StringSplitOptions.None);
                if(title.Length >= 3)
                {
                    int j = 0;

                    // price is reused as scratch here; PriceInt was already stored. A numeric
                    // first word is the year and shifts the rest: "2015 Toyota Corolla Ascent"
                    // gives 2015, Toyota, Corolla, Ascent; "Toyota Corolla Ascent" gives no year
                    // and the same make, model and badge.
                    int.TryParse(title[j], out price);
                    if (price != 0)
                    {
                        item.YearInt = price;
                        j++;
                    }

                    item.Make = title[j++];
                    item.Model = title[j++];
                    if (j < title.Length)
                        item.Badge =  title[j++];
                }
                // "CVT" counts as Automatic; a title naming neither type leaves Transmission
                // unset.
                if(text.Contains("Automatic") || text.Contains("CVT"))
                {
                    item.Transmission= "Automatic";
                }
                else if(text.Contains("Manual"))
                {
                    item.Transmission = "Manual";
                }

                // Lots from this page carry "-1" as Id.
                item.Id = "-1";
                // A badge or model over 20 characters drops the lot.
                if (item.Badge.Length > 20 || item.Model.Length > 20)
                {
                    continue;
                }
                else
                {
                    // Adds while Count is 12 or less, so the list can reach 13 items; later lots
                    // are skipped but the loop still runs to the end.
                    if (items.Count <= 12)
                        items.Add(item);
                }
            }
            // Returns the shared static list, not a copy.
            return items;
        }
    }
}
