/*
 * Turns eBay Australia car search pages into lists of Item records, fills in detail fields from a
 * single listing page, and builds eBay search URLs from filter strings. ExtractCarsAsync and
 * ExtractLinks both split a results page on the image-section marker and skip the header chunk
 * before the first marker. ExtractCarsAsync reads price, link, image and a year/make/model/badge
 * title from each chunk into the static items list. ExtractLinks collects distinct listing URLs
 * into the static links list. ExtractItem then adds fuel, transmission, kilometres, comments and
 * images to an Item taken from one of those lists, using ExtractKeyword's marker-to-terminator
 * slicing. Both static lists are cleared at the start of each call and returned by reference, so a
 * caller must copy results it wants to keep before the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using EvvoDex.Models;
using System.ComponentModel;

namespace EvvoDex
{
    class EbayDecoder
    {
        /// <summary>
        /// Separates one listing from the next in a results page. The piece before the first
        /// occurrence is page header, so both parsing loops start at index 1.
        /// </summary>
        const string carsSperatorStart = "<div class=s-item__image-section>";

        /// <summary>
        /// ExtractLinks uses this as the start of each listing URL and also as the test for whether
        /// a chunk holds a listing; carUrlStringEnd marks where the URL stops.
        /// </summary>
        const string carUrlString =     "https://www.ebay.com.au/itm";
        const string carUrlStringEnd =  "><div";
        const string carUrlSubString =  "/itm";

        const string carPricePriceString = "s-item__price";
        const string carPriceTrim =     "</span></div><span";

        const string carMakeString =    "Manufacturer:";
        const string carMakeTrim =      "</span></span><span";

        const string carModelString =   "LIGHT_HIGHLIGHT";
        const string carModelTrim =     "</h3></a><div";

        const string carImageString =   ".webp";
        const string carImageTrim =     "src=\"";

        const string carTransmissionString = "Transmission:";

        const string makeString =       "make\" value=";
        const string modelString =      "model\" value=";

        const string yearString =       "Year</span> ";
        const string priceString =      ">AU $";
        const string bodyString =       "body='";
        const string colorString =      "colour\" value=";

        const string odometerStartString = "list__text\">";
        const string odometerEndString  = " kms</p>";

        const string urlString =        "https://www.ebay.com.au/itm/";
        const string urlStartString =   "https://www.ebay.com.au/itm/";
        const string imageString =      "src=";

        const string fuelString =       "Fuel Type</span> ";
        const string titleStartString = "s-item__title>";
        const string titleEndString =   "<";
        const string transString =      "Transmission</span> ";

        const string carSepartor =      "<td class=\"attrLabels\">";

        const string carMakeLine =      "Manufacturer:";
        const string carModelLine =     "Model:";
        const string carColorLine =     "Colour:";
        const string carTransmissionLine = "Transmission:";
        const string carFuelLine =      "Fuel Type:";
        const string carBodyLine =      "Body Type:";
        const string carCatagory =      "For Sale by:";
        const string carEngineSizeLine = "Engine Size (litre):";
        const string carLocationLine = "Registration State:";
        const string carKilometersLine = "Kilometres:";

        const string carPriceLine      = "itemprop=\"price\"";
        const string carImageLine      = "itemprop=\"image\" src=";
        const string carImageExtension = ".jpg";
        const string carYearLine1       = "Date of Manufacture:";
        const string carYearLine2       = "Registration Information:";
        const string carTitleLine = "/><title>";

        /// <summary>
        /// Appears before each thumbnail URL in a listing page's embedded data. ExtractItem splits
        /// the page on this marker to find the images.
        /// </summary>
        const string itemImagesSeprator = "{\"height\":64,\"width\":64},\"URL\":\"";

        const string itemTitle = "<title>";
        /// <summary>
        /// Markers for values inside the listing page's embedded JSON. Each value is read from just
        /// after the marker up to the next double quote.
        /// </summary>
        const string itemKm = "Kilometres\"}]},\"value\":[{\"_type\":\"TextualDisplay\",\"textSpans\":[{\"_type\":\"TextSpan\",\"text\":\"";
        const string itemFuel = "Fuel Type\"}]},\"value\":[{\"_type\":\"TextualDisplay\",\"textSpans\":[{\"_type\":\"TextSpan\",\"text\":\"";
        const string itemTrans = "Transmission\"}]},\"value\":[{\"_type\":\"TextualDisplay\",\"textSpans\":[{\"_type\":\"TextSpan\",\"text\":\"";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        const string itemImageUrl = "https";


        /// <summary>
        /// Text that follows the total-results number in the results heading. GetCarFoundCount
        /// reads the number just before this text.
        /// </summary>
        const string carCountStartString  =  " results</h1></div>";
        /// <summary>
        /// Heading of the block of looser matches. ExtractLinks stops after the chunk that contains
        /// it, so those looser results are not collected.
        /// </summary>
        const string extraResultsString = "Results matching fewer words";

        /// <summary>
        /// ExtractCarsAsync appends each listing's item path to this prefix, so stored Url values
        /// begin with this string rather than the plain item address.
        /// </summary>
        const string ebay_affiliate_link = "http://rover.ebay.com/rover/1/705-53470-19255-0/1?ff3=4&pub=YOUR_PUBLISHER_ID&toolid=10001&campid=YOUR_CAMPAIGN_ID&customid=&mpre=https%3A%2F%2Fwww.ebay.com.au%2Fitm%2F";

        /// <summary>
        /// Returns false for null, for a missing Make, for a Model equal to Make ignoring case, for
        /// a Make or Model longer than 15 characters, and for a year of 0. Model is dereferenced as
        /// soon as Make is non-null, so both must be set before this is called.
        /// </summary>
        bool CheckCar(Item item)
        {
            if (item == null)
                return false;

            //Check for trucks and stuff like that
            if (item.Make == null)
                return false;
            if (item.Model.ToLower() == item.Make.ToLower())
                return false;
            if ((item.Make.Length > 15) || (item.Model.Length > 15))
                return false;
            if (item.YearInt == 0)
                return false;
            return true;
        }

        bool deplucate_found = false;
        /// <summary>
        /// Static, so every instance shares it. ExtractLinks clears and refills it, and a list
        /// returned earlier changes on the next call.
        /// </summary>
        static List<string> links = new List<string>();
        /// <summary>
        /// Static and shared by every instance in the same way. ExtractCarsAsync clears it, refills
        /// it and returns this same list object.
        /// </summary>
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// Tries each year from 1920 to 2024 in ascending order and returns the first one found as
        /// a substring, or 0. For "1999 or 2005" it returns 1999, and "19201" matches 1920.
        /// </summary>
        int ContainsYear(string line)
        {
          for (int x = 1920; x < 2025; x++)
            {
                if (line.Contains(x.ToString()))
                    return x;
            }
            return 0;
        }

        /// <summary>
        /// Takes the text between the first "&lt;span&gt;" and the first "&lt;/span&gt;", then
        /// keeps only the part before its first space. For example, "&lt;span&gt;Toyota
        /// Corolla&lt;/span&gt;" gives "Toyota". If "&lt;span&gt;" is absent, start becomes 5 (−1 +
        /// 6).
        /// </summary>
        string ExtractStringValue(string data)
        {
            int start = 0; int end = 0;
            string value = "";

            start = data.IndexOf("<span>") + 6;
            end = data.IndexOf("</span>");
            if (end < start)
                return "";
            value = data.Substring(start, end - start);
            if (value.Contains(" "))
            {
                end = value.IndexOf(" ");
                if (end > 0)
                    value = value.Substring(0, end);
            }
            return value;
        }

        /// <summary>
        /// Uses the same span bounds but drops the last two characters before parsing, so
        /// "&lt;span&gt;2015ab&lt;/span&gt;" gives 2015. It returns -1 when the tags are out of
        /// order, when parsing fails, or when the value is 0. The span text must be at least two
        /// characters long.
        /// </summary>
        int ExtractYearValue(string data)
        {
            int start = 0; int end = 0;
            int value = -1;

            start = data.IndexOf("<span>") + 6;
            end = data.IndexOf("</span>");
            if (end < start)
                return -1;
            int.TryParse(data.Substring(start, (end-start) - 2), out value);
            if (value == 0)
                return -1;
            return value;
        }



        /// <summary>
        /// Moves to the price attribute, then to the "AU " after it, and reads up to
        /// "&lt;/span&gt;". It then strips "$" and commas, cuts at the decimal point and cuts at
        /// any space. For example, "AU $12,500.00&lt;/span&gt;" gives "12500". The attribute,
        /// "&lt;/span&gt;" and a "." must all be present, or Substring throws.
        /// </summary>
        string ExtractPriceValue(string data)
        {
            int start = 0; int end = 0;
            string value = "";

            start = data.IndexOf(carPriceLine);
            string priceHtml = data.Substring(start);
            start = priceHtml.IndexOf("AU ") + 3;
            string amountHtml = priceHtml.Substring(start);
            end = amountHtml.IndexOf("</span>");
            value = amountHtml.Substring(0, end).Replace("$",string.Empty).Replace(",",string.Empty);
            end = value.IndexOf(".");
            value = value.Substring(0, end);
            if (value.Contains(" "))
            {
                end = value.IndexOf(" ");
                if (end > 0)
                    value = value.Substring(0, end);
            }
            return value;
        }

        /// <summary>
        /// Skips the marker plus one character, the quote after "src=", and keeps everything
        /// through the first ".jpg". It returns "" when the marker is missing or at position 0, or
        /// when no ".jpg" follows.
        /// </summary>
        string ExtractImageValue(string data)
        {
            int start = 0; int end = 0;
            string value = "";

            start = data.IndexOf(carImageLine);
            if (start > 0)
            {
                value = data.Substring(start + carImageLine.Length +1);
                end = value.IndexOf(carImageExtension);
                if (end > 0)
                {
                    value = value.Substring(0, end + carImageExtension.Length);
                    return value;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword after it. For
        /// example, "&gt;AU $1,200&lt;" with "&gt;AU $" and "&lt;" gives "1,200". It returns ""
        /// when the keyword is missing, when the terminator is missing, or when the terminator
        /// comes right after the keyword.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string value = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            if (start >=0)
            {
                value = data.Substring(start + keyword.Length);
                end = value.IndexOf(endKeyword);
                if (end > 0)
                {
                    value = value.Substring(0, end);
                    return value;
                }
            }

            return "";
        }

        /// <summary>
        /// Writes into the Item it is given and returns that same object instead of a copy. Any
        /// field whose marker is missing from the page is set to "".
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;
            item.Site = "ebay";
         
            item.Km = ExtractKeyword(html, itemKm, "\"");
            item.FuelType = ExtractKeyword(html, itemFuel, "\"").Replace("\n",string.Empty).Replace(" ",string.Empty).Replace("<td>", string.Empty);
            item.Transmission = ExtractKeyword(html, itemTrans, "\"").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty)
                .Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            // The title is read up to the first "|". "Used " is then removed and hyphens become
            // spaces.
            item.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ", string.Empty).Replace("-", " ");

            //Images
            string[] imagesHtmlArray = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
            // One piece means the thumbnail marker never occurs, so the listing's existing Image
            // becomes its only image.
            if(imagesHtmlArray.Length == 1)
            {
                ImageItem image = new ImageItem();

                image.Source = item.Image;
                item.Images.Add(image);
            }
            // Pieces 1 and 2 are never read. A split of two or three pieces therefore adds no
            // image at all.
            for (int x = 3; x < imagesHtmlArray.Length; x++)
            {
                ImageItem image = new ImageItem();

                // Each piece contributes "https" plus the text up to the next quote. A piece with
                // no URL yields just "https", and the duplicate check keeps only one of those.
                image.Source = itemImageUrl + ExtractKeyword(imagesHtmlArray[x], itemImageUrl, "\"");

                bool found = false;
                // Linear duplicate check against the images already on the item, including any
                // that were present before this call.
                foreach(ImageItem _image in item.Images)
                {
                    if (_image.Source == image.Source)
                        found = true;
                }
                if(!found)
                    item.Images.Add(image);
            }

            return item;
        }

        /// <summary>
        /// Walks chunks 1 to Length-2, so both the header chunk and the final chunk are skipped.
        /// Parameters other than htmlData do not affect the result.
        /// </summary>
        public List<Item> ExtractCarsAsync(string htmlData, string csvFileLocation, string location, string url, bool fast = false)
        {
            int Value = 0;
            string[] carsHtmlArray = htmlData.Split(new string[] { carsSperatorStart }, StringSplitOptions.None);
         
            string[] listRawData = null;

            items.Clear();
            for (int x = 1; x < (carsHtmlArray.Length -1); x++)
            {
                
                Item item = new Item();
                item.Site = "ebay";
                string carHtml = carsHtmlArray[x];
                Value = 0;
                // The price text after ">AU $" is stripped of commas and ".00", so "15,990.00"
                // becomes 15990. A missing or unparsable price gives 0, which is stored as -1.
                int.TryParse(ExtractKeyword(carHtml, priceString, "<").Replace(",", string.Empty).Replace(".00",string.Empty),out Value);
                if(Value == 0)
                    item.PriceInt = -1;
                else
                    item.PriceInt = Value;

                // Keeps the item path up to "?", dropping the query. For example,
                // ".../itm/1234?hash=x" appends "1234" to the affiliate prefix.
                item.Url = ebay_affiliate_link + ExtractKeyword(carHtml, urlString, "?");
          
                // Everything after the first "src=" up to the next space. Any surrounding quote
                // characters stay in the value.
                item.Image = ExtractKeyword(carHtml, imageString, " ");
                item.Source = "sites/ebay.png";
                // The title is cleaned of double spaces and newlines, then split on single spaces.
                // "2012 Toyota Corolla Ascent" gives YearInt 2012, Make Toyota, Model Corolla and
                // Badge Ascent.
                listRawData = ExtractKeyword(carHtml, titleStartString, "<").Replace("  ",string.Empty).Replace("\n",string.Empty).Split(new string[] { " " }, StringSplitOptions.None );
                if (listRawData.Length >= 3)
                {
                    int index = 0;
                    // A first word that is not a number leaves index at 0, so that word becomes
                    // Make. With three words and a leading year, no Badge is set because the
                    // length-4 check fails.
                    int.TryParse(listRawData[index], out Value);
                    if (Value != 0)
                    {   
                        item.YearInt = Value;
                        index++;
                    }
                    item.Make = listRawData[index++];
                    item.Model = listRawData[index++];
                    if (listRawData.Length >= 4)
                        item.Badge = listRawData[index++];
                }

                // Searches the whole chunk, not just the title. "Automatic" wins when both words
                // appear.
                if(carHtml.Contains("Automatic"))
                    item.Transmission = "Automatic";
                else if (carHtml.Contains("Manual"))
                    item.Transmission = "Manual";

                item.Id = "-1";
                // Badge and Model lengths are read even when the title had fewer than three words,
                // so both must be non-null on a new Item.
                if ((item.Badge.Length <= 20) && (item.Model.Length <= 20))
                    items.Add(item);

            }

            return items;
        }

        /// <summary>
        /// Maps a state abbreviation to a fixed query fragment for the search URL. Null or unknown
        /// input falls to default and adds no location filter.
        /// </summary>
        static string GetUrlFromLocation(string state)
        {
            switch (state)
            {
                case "NSW":
                    return "&_stpos=2000&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "VIC":
                    return "&_stpos=3000&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "QLD":
                    return "&_stpos=4000&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "WA":
                    return "&_stpos=6000&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "NT":
                    return "&_stpos=0800&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "SA":
                    return "&_stpos=5000&_sadis=1509&_fspt=1&LH_PrefLoc=99";
                case "ACT":
                    return "&_stpos=2600&_sadis=150&_fspt=1&LH_PrefLoc=99";
                case "TAS":
                    return "&_stpos=7000&_sadis=150&_fspt=1&LH_PrefLoc=99";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Checks states in a fixed order and returns the first "XX," match. The order decides the
        /// result when a page mentions several states, and "" means none was found.
        /// </summary>
        string GetLocationFromHtml(string html)
        {
            if (html.Contains("NSW,"))
                return "NSW";
            if (html.Contains("VIC,"))
                return "VIC";
            if (html.Contains("QLD,"))
                return "QLD";
            if (html.Contains("WA,"))
                return "WA";
            if (html.Contains("NT,"))
                return "NT";
            if (html.Contains("SA,"))
                return "SA";
            if (html.Contains("ACT,"))
                return "ACT";
            if (html.Contains("TAS,"))
                return "TAS";
            return "";
        }
        /// <summary>
        /// Static, so it holds the badge from the most recent GetCarUrlFromSearch call across all
        /// instances.
        /// </summary>
        public static string badgeSearch = "";
        /// <summary>
        /// Builds the query by plain concatenation with no URL encoding. Null strings concatenate
        /// as empty. A non-empty yearMin is parsed, with failure giving 0, and emitted as
        /// "&amp;Year=".
        /// </summary>
        static public string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body,
            string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int value = 0;
            string value_seats = "";
            string year_url = "";
            int yearBuiltMin = 1970;
            string page_url = "";

            if (page > 0)
                page_url = "&_pgn=" + page.ToString();

            badgeSearch = badge;
            if ((yearMin != "") && (yearMin != null))
            {
                value = 0;
                int.TryParse(yearMin, out value);
                yearBuiltMin = value;
                year_url = "&Year=" + yearBuiltMin.ToString();
            }
            if ((yearMax != "") && (yearMax != null))
            {
                value = 0;
                int.TryParse(yearMax, out value);
            }


            if ((priceMin != "") && (priceMin != null))
            {
                value = 0;
                // The cleaned strings, not the parsed numbers, go into the URL, so "$10,000"
                // becomes "&_udlo=10000".
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out value);
            }

            if ((priceMax != "") && (priceMax != null))
            {
                value = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out value);
            }

            if ((kmMin != "") && (kmMin != null))
            {
                value = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out value);
            }

            if ((kmMax != "") && (kmMax != null))
            {
                value = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out value);
            }


            if ((yearMax == "") && (yearMax != null))
                yearMax = "2020";
            if ((yearMin == "") && (yearMin != null))
                yearMin = "0";

            if ((category != "") && (category != null))
            {
                // Dealer, new and demo all map to the dealer filter, and private maps to the
                // private-seller filter. Any other non-empty text is inserted into the URL
                // unchanged.
                if ((category.ToLower().Contains("dealer")) || (category.ToLower().Contains("new")) || (category.ToLower().Contains("demo")))
                    category = "&For%2520Sale%2520by=Dealer";
                if ((category.ToLower().Contains("private")))
                    category = "&For%2520Sale%2520by=Private%2520Seller";
            }


            if ((seats != "") && (seats != null))
            {
                // Adds the seat count as keyword text, so "7" becomes "+++7+seats&" ahead of make
                // and model.
                value_seats = "+++" + seats + "+seats&";
            }

            string url = "https://www.ebay.com.au/sch/i.html?_oaa=1&_dcat=101895&_fsrp=1&_nkw=" + keyword + value_seats+  make + "%20" +model + "%20"  + body + "%20" + "&_sacat=29690&Manufacturer=" + make + GetUrlFromLocation(location) + "&rt=nc&_udlo=" + priceMin + "&_udhi=" + priceMax + year_url +  category  + page_url;

            return url;
        }

        /// <summary>
        /// Starts 10 characters before the count marker, reads after the first "&gt;" and stops at
        /// the first space. For example, "pan&gt;12,345 results…" gives "12,345", then 12345. It
        /// returns 0 if the marker or digits are not found. The marker must sit at least 10
        /// characters into the page, or Substring throws.
        /// </summary>
        static public int GetCarFoundCount(string html)
        {
            int index = 0;
            int index2 = 0;
            string value = "";
            int found = 0;

            index = html.IndexOf(carCountStartString);
            if (index > 0)
            {
                value = html.Substring(index - 10);
                index2 = value.IndexOf(" ");
                index = value.IndexOf(">");
                if ((index2 > 0) && (index > 0))
                {
                    value = value.Substring(index + 1, index2);
                    index2 = value.IndexOf(" ");
                    if (index2 > 0)
                    {
         
                        value = value.Substring(0, index2).Replace(",", string.Empty);
                        int.TryParse(value, out found);
                        return found;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null for null input. Otherwise it collects each chunk's URL from the item base
        /// address up to "&gt;&lt;div", skipping exact duplicates.
        /// </summary>
        public List<string> ExtractLinks(string htmlData, string fileName, string location)
        {

            string line_data = "";


            if (htmlData == null)

                return null;
            links.Clear();
            string[] carsHtmlArray = htmlData.Split(new string[] { carsSperatorStart }, StringSplitOptions.None);

            int index = 0;
            int index2 = 0;
            bool found = false;
            for (int x = 1; x < carsHtmlArray.Length;x++)
            {
               
                    if (carsHtmlArray[x].Contains(carUrlString))
                    {
                        line_data = carsHtmlArray[x];
                        index = line_data.IndexOf(carUrlString);
                        // A URL at position 0 of a chunk is not taken, because only a positive
                        // index passes this check.
                        if (index > 0)
                        {
                            found = false;
                            line_data = line_data.Substring(index);
                            index2 = line_data.IndexOf(carUrlStringEnd);
                            if (index2 > 0)
                            {
                                line_data = line_data.Substring(0, index2);
                                foreach (string url in links)
                                {
                                    if (url.Equals(line_data))
                                        found = true;
                                }
                                if (!found)
                                    links.Add(line_data);
                            }
                        }
                    }

                // The chunk holding the looser-results heading has its own link added before the
                // method returns.
                if(carsHtmlArray[x].Contains(extraResultsString))
                    return links;
            }

            return links;
        }

        /// <summary>
        /// Only the keyword reaches the URL, unencoded. Price, location and page have no effect.
        /// </summary>
        static public string GetStuffUrlFromSearch(string minPrice, string maxPrice, string location, string keyword, int page)
        {
          
            string url = "https://www.ebay.com.au/sch/i.html?_nkw=" + keyword;
            return url;
        }
    }
}
