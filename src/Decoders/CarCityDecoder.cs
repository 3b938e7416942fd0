/*
 * Scrapes CarCity stock pages by plain substring search over raw HTML, without an HTML parser.
 * GetCarUrlFromSearch turns the user's filter strings into a search URL. ExtractCarsAsync cuts the
 * fetched results page into listing cards and fills one Item per card into the shared static list.
 * ExtractItem later adds detail-page fields and the image gallery to one of those Items.
 * GetCarFoundCount reads the total from the result counter. Every lookup is a
 * start-marker/end-marker pair, so when a marker is missing from the page the field comes back as
 * an empty string or zero.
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
    /// Stateless apart from the static items list, which every instance shares.
    /// </summary>
    class CarCityDecoder
    {
        /// <summary>
        /// Literal HTML fragments used as start and end markers; each must match the site's markup
        /// character for character, including quotes, spaces and newlines.
        /// </summary>
        const string carsSeperatorString = "<div class=\"cl-title flex-basic\">";
        const string priceSeperatorString = "list-price\"";
        const string locationSperatorString = "/suburb-";
        const string locationStartString = "SearchFilter-Location_";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "Year</span> ";
        const string priceString = ">$";
        const string bodyString = "body='";
        const string colorString = "colour\" value=";
        const string odometerStartString = "#icon-dash\"></use></svg></span> ";
        const string odometerEndString = " kms</li>";
        const string urlStartString = "<a href=\"";
        const string urlEndString = "\" class=\"cl-img\"";
        const string imageStartString = "lazyload.jpg\" data-original=\"";
        const string imagesEndString = "_1.jpg";
        const string imageEndString = "?";
        const string fuelString = "Fuel Type</span> ";
        const string titleStartString = " title=\"";
        const string titleEndString = "\"";
        const string transString = "Transmission</span> ";
        const string carCountString = "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString = " of ";
        const string carCountEndString = " results";
        const string itemImagesSeprator = "><img src=";
        const string itemTitle = "<title>";
        const string itemKm = "value\" : \"";
        const string itemFuel = "Fuel Type&#58; ";
        const string itemTrans = "transmission': '";
        const string itemPrice = "cc-advert-price\">";
        const string itemCommentsStart = "description\" : \"";
        const string itemCommentsEnd = "</title>";
        const string itemImageUrl = "https";

        private static string _quaryUrl = "";
        private static bool isFast = false;
        /// <summary>
        /// Shared by all instances and calls: ExtractCarsAsync clears and refills this same list
        /// object, so a list returned earlier changes on the next extraction.
        /// </summary>
        public static List<Item> items = new List<Item>();
        /// <summary>
        /// Returns the text after keyword plus one skipped character (typically the opening quote),
        /// cut at the next quote and then at any '?'. Example: `make" value="Audi?x"` with keyword
        /// `make" value=` gives "Audi".
        /// </summary>
        private string CarGetItem(string data, string keyword)
        {
            string ret = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(keyword);
            // A match at index 0 is treated the same as no match, which leaves ret empty.
            if (start > 0)
            {
                ret = data.Substring(start + keyword.Length+1);
                end = ret.IndexOf("\"");
                if (end > 0)
                {
                    ret = ret.Substring(0, end);
                }
            }
            // Also strips a query string when the value is a URL.
            end = ret.IndexOf("?");
            if (end > 0)
            {
                ret = ret.Substring(0, end);
            }
            return ret;
        }
        /// <summary>
        /// Reads the text after keyword up to the next '&lt;' and keeps only its first word.
        /// Example: "GT Line&lt;" gives "GT". Returns "" when keyword is absent.
        /// </summary>
        private string CarGetBadge(string data, string keyword)
        {
            string ret = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(keyword);
            if (start > 0)
            {
                ret = data.Substring(start + keyword.Length);
                end = ret.IndexOf("<");
                if (end > 0)
                {
                    ret = ret.Substring(0, end);
                }
                else
                {
                    // The keyword was found but no closing tag follows it.
                    return "UNKNOWN";
                }
            }
            string[] words = ret.Split(' ');
            if (words.Count() > 1)
            {
                ret = words[0];
            }
            return ret;

        }
        /// <summary>
        /// Lowercases everything and then capitalises the first character, so "HOLDEN" becomes
        /// "Holden".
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
        /// Order matters: each state code acts as a header for the branch names that follow it, up
        /// to the next state code. GetState relies on this.
        /// </summary>
        string[] branches = {"NSW", "Alto Artarmon", "Mosman", "Parramatta", "Sydney", "Alessi" , "Bellbowrie" , "Wollongong" , "Newcastle" , "Five Dock" , "Orange" , "Alto Central Coast", "Sutherland", "Alto Pennant Hills", "Wagga" , "New England" , "Alto Macarthur" , "NT" , "Darwin" , "VIC" , "Penfold Burwood" , "Doncaster" , "Melbourne" , "Brighton" , "Geelong" , "Richmond" , "Mornington", "Barry Bourke" , "Bendigo" , "Ballarat" , "Shepparton" , "Waverley" , "QLD" , "Brisbane" , "Sunshine Coast" , "Gold Coast" , "Townsville" , "Cairns" , "Indooroopilly" , "Toowoomba" , "South Brisbane" , "TAS" , "Launceston" , "Hobart" , "WA" , "Perth" , "SA" , "Solitaire" };
        
        /// <summary>
        /// Walks branches in order, remembering the most recent entry that contains a state code.
        /// When it reaches the branch matching the input (case-insensitive), it returns that
        /// remembered state. Example: "Mosman" comes after "NSW", so it gives "NSW". An unknown
        /// branch gives "".
        /// </summary>
        private string GetState(string branch)
        {
            string[] states = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            string ret = "";
            // Normalises dealer names first, so "Audi Centre Parramatta" becomes "Parramatta".
            branch = branch.Replace("Centre ", string.Empty).Replace("Audi ", string.Empty).Replace(" Preowned", string.Empty);
            for (int n = 0; n < branches.Length; n++)
            {
                for (int m=0; m<states.Length; m++)
                {
                    if (branches[n].Contains(states[m]))
                    {
                        ret = states[m];
                    }
                }
                // A header entry such as "VIC" matches itself, because ret has already been set on
                // this pass.
                if (branches[n].ToLower() == branch.ToLower())
                {
                    return ret;
                }
            }
            return "";
        }
        /// <summary>
        /// Builds the stock search URL from the user's filters. Make and model become path
        /// segments. Prices, years and kilometres always appear as query parameters, falling back
        /// to defaults when a filter is empty.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin,string yearMax ,string make,string model,string badge, string kmMin,string kmMax, string location,string category, string body,string priceMin, string priceMax, string trans,string seats, string keyword, int page = 0)
        {
            int ret = 0;
            // Defaults used when a bound is blank: price 600 to 100000, years 1980 to the current
            // year, kilometres 0 to 500000.
            int min_ = 600;
            int max_ = 100000;
            int yearMin_ = 1980;
            int yearMax_ = DateTime.Now.Year;
            int kmMin_ = 0;
            int kmMax_ = 500000;
            string makeModel = "";
            string body_ = "";
            string seltrans_ = "";
            #region prepare input values
            if (priceMin != "" && priceMin != null)
            {
                ret = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                // TryParse sets ret to 0 on failure, so unparsable text gives a bound of 0 rather
                // than the default. "$12,500" parses as 12500.
                Int32.TryParse(priceMin, out ret);
                min_ = ret;
            }
            if (priceMax != "" && priceMax != null)
            {
                ret = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMax, out ret);
                max_ = ret;
            }
            if (yearMin != "" && yearMin != null)
            {
                ret = 0;
                Int32.TryParse(yearMin, out ret);
                yearMin_ = ret;
            }
            if (yearMax != "" && yearMax != null)
            {
                ret = 0;
                Int32.TryParse(yearMax, out ret);
                yearMax_ = ret;
            }
            if (kmMin != "" && kmMin != null)
            {
                ret = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMin, out ret);
                kmMin_ = ret;
            }
            if (kmMax != "" && kmMax != null)
            {
                ret = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out ret);
                kmMax_ = ret;
            }
            if (trans != "" && trans != null)
            {
                seltrans_ = "&keywords=" + trans;
            }
            if (make != "" && make != null)
            {
                makeModel = "/" + make;
            }
            if (make != "" && make != null && model != "" && model != null)
            {
                makeModel = "/" + make + "/" + model;
            }
            // When a badge is given, it replaces the transmission-only keyword. It becomes
            // "badge%20trans"; for example "GXL" and "Automatic" give "GXL%20Automatic".
            if (make != "" && make != null && model != "" && model != null && badge != "" && badge != null)
            {
                makeModel = "/" + make + "/" + model;
                seltrans_ = "&keywords=" + badge + "%20" + trans;
            }
            // The site only searches by named sites. VIC and NSW map to those sites, and any other
            // state drops the location filter. ExtractCarsAsync later detects these names in the
            // query URL.
            if (location != "" && location != null)
            {
                if (location == "VIC")
                {
                    location = "&location=Ringwood-Melbourne";
                } else if (location == "NSW")
                {
                    location = "&location=Minchinbury-Sydney";
                } else
                {
                    location = "";
                }
                
            }
            if (body != "" && body != null)
            {
                body_ = "&body=" + body;
            }
            // If both trans and keyword are given, the URL carries two keywords parameters.
            if (keyword != "" && keyword != null)
            {
                keyword = "&keywords=" + keyword;
            }
            #endregion
            // A null location concatenates as an empty string.
            return ("https://www.carcity.com.au/stock" + makeModel + "?pricefrom=" + min_ + "&priceto=" + max_ + "&yearfrom=" + yearMin_ + "&yearto=" + yearMax_ + "&kmsfrom=" + kmMin_ + "&kmsto=" + kmMax_ + location + seltrans_ + body_ + keyword);
        }
        /// <summary>
        /// Reads the total from the counter text, e.g. "Viewing 1 - 20 of 153 results" gives 153.
        /// Returns 0 if any marker is missing or the number has a comma or other non-digit.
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
                line = html.Substring(start + carCountString.Length);
                start = line.IndexOf(carCountStartString);
                if (start > 0)
                {
                    line = line.Substring(start + carCountStartString.Length);
                    end = line.IndexOf(carCountEndString);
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
        /// Returns the text between the first keyword and the next endKeyword after it. It returns
        /// "" when the keyword is missing or sits at index 0, and also when the end marker is
        /// missing or immediately follows the keyword.
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string ret = "";
            int start = 0;
            int end = 0;
            start = data.IndexOf(keyword);
            if (start > 0)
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
        /// Mutates and returns the same Item passed in, adding the fields that only appear on the
        /// listing's detail page.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item itemIn_ = itemIn;
            itemIn_.Site = "CarCity";
            itemIn_.Km = ExtractKeyword(html, itemKm, "\"");
            itemIn_.FuelType = ExtractKeyword(html, itemFuel,"<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            itemIn_.Transmission = ExtractKeyword(html, itemTrans, "'").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            itemIn_.Comments = ExtractKeyword(html, itemCommentsStart, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty).Replace("<p>", string.Empty);
            itemIn_.Description = ExtractKeyword(html, itemTitle, itemCommentsEnd).Replace("Used ", string.Empty).Replace("\r\n"," ");
            // Splitting on the img marker leaves page chrome in the first three pieces, so gallery
            // images are read from index 3 onward. With three or fewer pieces, the card thumbnail
            // is used as the only image.
            string[] images = html.Split(new[] { itemImagesSeprator }, StringSplitOptions.None);
            if (images.Length <= 3)
            {
                ImageItem ImageObj = new ImageItem();
                ImageObj.Source = itemIn_.Image;
                itemIn_.Images.Add(ImageObj);
            }
            for (int n = 3; n < images.Length; n++)
            {
                ImageItem ImageObj = new ImageItem();
                // Prepends "https" again, because ExtractKeyword returns only the text after that
                // marker.
                ImageObj.Source = itemImageUrl+ ExtractKeyword(images[n], itemImageUrl, "\"");
                bool exist = false;
                // Linear duplicate check against images already on the item, including any added
                // before this call.
                foreach (ImageItem im in itemIn_.Images)
                {
                    if (im.Source == ImageObj.Source)
                    {
                        exist = true;
                    }
                }
                if (!exist)
                {
                    itemIn_.Images.Add(ImageObj);
                }
            }

            return itemIn_;
        }
        /// <summary>
        /// Splits the results page into listing cards and builds one Item per card. Piece 0 is the
        /// page content before the first card, so it is skipped. The shared static list is
        /// returned.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] lines = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            string[] lineinfo = null;
            string line = "";
            string value = "";
            int num = 0;
            // Clearing the shared list means results from an earlier page or search are discarded.
            items.Clear();
            Item itm;
            for (int n = 1; n < lines.Length; n++)
            {
                itm = new Item();
                itm.Site = "CarCity";
                itm.Catagory = "Dealer";
                line = lines[n];
                // State is inferred from the site name that GetCarUrlFromSearch put in the query;
                // other queries leave Location unset.
                if (quaryUrl.ToLower().Contains("melbourne"))
                {
                    itm.Location = "VIC";
                } else if (quaryUrl.ToLower().Contains("sydney"))
                {
                    itm.Location = "NSW";
                }
                // The price follows ">$", e.g. ">$12,990</span>" gives 12990. A failed parse sets
                // num to 0.
                value = ExtractKeyword(line, priceString, "</span>").Replace(",", string.Empty);
                Int32.TryParse(value, out num);
                itm.PriceInt = num;
                value = ExtractKeyword(line, odometerStartString, odometerEndString).Replace(",", string.Empty);
                Int32.TryParse(value, out num);
                itm.KmInt = num;
                itm.Url = ExtractKeyword(line, urlStartString, urlEndString);
                itm.Image = ExtractKeyword(line, imageStartString, "?");
                itm.Source = "sites/carcity.png";
                itm.Id = "";
                // For an image ending "_1.jpg", the Id joins that URL with the names for "_2.jpg"
                // through "_20.jpg", separated by '*'.
                if (itm.Image.Contains(imagesEndString))
                {
                    itm.Id = itm.Image;
                    for (int m=2; m<=20; m++)
                    {
                        itm.Id += "*" + itm.Image.Replace(imagesEndString, "")+"_"+m.ToString()+".jpg";
                    }
                }
                // The title attribute is split on spaces. Example: "2018 Mazda CX-5 Maxx Sport"
                // gives year 2018, make Mazda, model CX-5, badge Maxx. Without a leading year, the
                // first token is the make.
                value = ExtractKeyword(line, titleStartString, "\"");
                lineinfo = value.Split(new[] { " " }, StringSplitOptions.None);
                if (lineinfo.Length >= 3)
                {
                    int index = 0;
                    // The first token counts as a year only if it parses to a non-zero number;
                    // otherwise it is read as the make.
                    Int32.TryParse(lineinfo[index], out num);
                    if (num != 0)
                    {
                        itm.YearInt = num;
                        index++;
                    }
                    itm.Make = lineinfo[index++];
                    itm.Model = lineinfo[index++];
                    // With exactly three tokens and a year, no badge token remains, so the badge
                    // is left empty.
                    itm.Badge = index < lineinfo.Length ? lineinfo[index++] : string.Empty;

                }
                // "Automatic" anywhere in the card, or "CVT" in the title, means automatic;
                // otherwise "Manual" in the card means manual; otherwise transmission is left
                // unset.
                if (line.Contains("Automatic") || value.Contains("CVT"))
                {
                    itm.Transmission = "Automatic";
                } else if (line.Contains("Manual"))
                {
                    itm.Transmission = "Manual";
                }
                itm.Id = "-1";
                // Cards whose badge or model exceeds 20 characters are dropped.
                if ((itm.Badge.Length > 20) || (itm.Model.Length > 20))
                {
                    continue;
                }
                items.Add(itm);
            }
            // The same static list object is returned each time.
            return items;
        }
    }
}
