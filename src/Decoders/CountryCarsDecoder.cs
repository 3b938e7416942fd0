/*
 * Scrapes used-car listings from countrycars.com.au by searching for fixed text markers in the
 * page, not by parsing the HTML. GetCarUrlFromSearch turns search filters into a results-page URL.
 * GetCarFoundCount reads the total hit count from a results page. ExtractCarsAsync cuts a results
 * page into one Item per listing. ExtractItem fills a fresh Item from one listing's detail page.
 * Field lookups in the decoding methods go through ExtractKeyword, which returns the text between
 * a start marker and the next end marker. ExtractCarsAsync keeps its results in the static items
 * list, which GetCarsFound returns, so every instance shares one result set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

namespace EvvoDex
{
    internal class CountryCarsDecoder
    {
        /// <summary>
        /// Shared by every instance. ExtractCarsAsync clears and refills it on each call and
        /// returns this same list object, so a list a caller got earlier changes when the next page
        /// is decoded.
        /// </summary>
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// Each search-result listing begins with this class-name text, and ExtractCarsAsync splits
        /// the page on it.
        /// </summary>
        private const string carsSeperatorString = "advert_row ";

        /// <summary>
        /// Images are found by splitting on this tag prefix, so each piece after the first begins
        /// right after an image tag's src=.
        /// </summary>
        private const string itemImagesSeprator = "<img src=";
        private const string itemTitle = "cc-advert-title\">";
        private const string itemKm = "Km:</th><td>";
        private const string itemFuel = "<th>Fuel Type</th>";
        private const string itemTrans = "<th>Transmission Type</th>";
        private const string itemPrice = "cc-advert-price\">";
        private const string itemComments = "cc-advert-comments\">";

        private const string catagoryString = "formType\" value=";
        private const string makeString = "make\" value=";
        private const string modelString = "model\" value=";
        private const string yearString = "img alt=\"";
        private const string priceString = ">$";
        private const string colorString = "colour\" value=";
        private const string odometerString = " Km<";
        private const string imageString = "<img src=\"";
        private const string urlString = "<a href=\"";
        private const string transString = "transmission\" value=";
        private const string titleStartString = "-car/";
        private const string titleEndString = "?";

        private const string carCountString = "<div class=\"result-counter\">\nViewing ";
        private const string carCountStartString = " of ";
        private const string carCountEndString = " results";

        private const string siteBaseUrl = "https://www.countrycars.com.au";

        private string CarGetItem(string data, string keyword)
        {
            string str = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);

            if (i > 0)
            {
                str = data.Substring(i + keyword.Length + 1);
                j = str.IndexOf("\"");
                if (j > 0)
                {
                    str = str.Substring(0, j);
                }
            }

            j = str.IndexOf("?");
            if (j > 0)
            {
                str = str.Substring(0, j);
            }


            return str;
        }

        private string CarGetBadge(string data, string keyword)
        {
            string str = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);

            if (i > 0)
            {
                str = data.Substring(i + keyword.Length);
                j = str.IndexOf("<");

                if (j > 0)
                {
                    str = str.Substring(0, j);
                }
                else
                {
                    return "UNKNOWN";
                }
            }
            string[] substr = str.Split(' ');

            if (substr.Count() > 1)
            {
                str = substr[0];
            }


            return str;
        }


        /// <summary>
        /// Lowercases the whole string, then capitalises only the first character, so "mAZDA cx-5"
        /// becomes "Mazda cx-5". Null or empty input gives an empty string.
        /// </summary>
        public string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            s = s.ToLower();
            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        public List<Item> GetCarsFound()
        {
            return items;
        }


        /// <summary>
        /// Maps a state code to the path segment placed before /search.php. NT and ACT map to an
        /// empty segment. Any other unknown value, including null, falls back to the NSW segment.
        /// </summary>
        private static string GetLocation(string state)
        {


            switch (state)
            {
                case "NSW":
                    return "centralwest";
                case "VIC":
                    return "westvic";
                case "QLD":
                    return "goldcoast";
                case "WA":
                    return "wa";
                case "NT":
                    return "";
                case "SA":
                    return "sa";
                case "ACT":
                    return "";
                case "TAS":
                    return "tasmania";
                default:
                    return "centralwest";

            }

        }

        /// <summary>
        /// Supplies the location query value that goes with GetLocation's segment. WA, SA and TAS
        /// all give "A", and unknown codes fall back to "1", as NSW does.
        /// </summary>
        private static string GetLocationNumber(string state)
        {


            switch (state)
            {
                case "NSW":
                    return "1";
                case "VIC":
                    return "3";
                case "QLD":
                    return "2";
                case "WA":
                    return "A";
                case "NT":
                    return "1";
                case "SA":
                    return "A";
                case "ACT":
                    return "";
                case "TAS":
                    return "A";
                default:
                    return "1";

            }

        }

        /// <summary>
        /// Builds the results-page URL by concatenating the filters. Blank prices fall back to 600
        /// to 200000, and blank years fall back to 1960 to the current year.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {

            int intValue = 0;
            int priceFrom = 600;
            int priceTo = 200000;

            string stringQuery = "";
            string transStr = "";


            // NT and ACT have no search location here, so an empty string is returned instead of a
            // URL.
            if (location == "NT" || location == "ACT")
            {
                return "";
            }

            // For example, "$5,000" loses its symbol and comma and parses to 5000. Text that still
            // fails to parse makes TryParse yield 0, which replaces the 600 default.
            if (priceMin != "" && priceMin != null)
            {
                intValue = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out intValue);
                priceFrom = intValue;
            }

            if (priceMax != "" && priceMax != null)
            {
                intValue = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out intValue);
                priceTo = intValue;
            }

            // Only commas and the " km" suffix are stripped. The cleaned text is what goes into
            // the minkm and maxkm parameters.
            if (kmMin != "" && kmMin != null)
            {
                intValue = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out intValue);
            }

            if (kmMax != "" && kmMax != null)
            {
                intValue = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out intValue);
            }

            // Only an empty string gets a default. A null year stays null and adds nothing when
            // concatenated into the URL.
            if (yearMax == "" && yearMax != null)
            {
                yearMax = DateTime.Now.Year.ToString();
            }

            if (yearMin == "" && yearMin != null)
            {
                yearMin = "1960";
            }

            // With no transmission given, ANY is used. "Automatic" gives 10, and any other
            // non-empty value gives 11.
            transStr = "&transmission=ANY";

            if (trans != "" && trans != null)
            {
                if (trans == "Automatic")
                {
                    transStr = "&transmission=10";
                }
                else
                {
                    transStr = "&transmission=11";
                }

            }

            if (make != "" && make != null)
            {
                stringQuery = "&makesel=" + make.ToUpper();
            }

            // When both make and model are given, this replaces the make-only query. A model given
            // without a make is ignored.
            if (make != "" && make != null && model != "" && model != null)
            {
                stringQuery = "&makesel=" + make.ToUpper() + "&modelsel=" + model.ToUpper();
            }

            // Example: location "VIC", make "Ford" and the other filters blank give
            // .../westvic/search.php?keyword= followed by the keyword, then
            // &makesel=FORD&location=3&minprice=600&maxprice=200000&minyear=1960.
            return "https://www.countrycars.com.au/" + GetLocation(location) + "/search.php?keyword=" + keyword + stringQuery + "&location=" + GetLocationNumber(location) + "&minprice=" + priceFrom + "&maxprice=" + priceTo + "&minyear=" + yearMin + "&maxyear=" + yearMax + "&minkm=" + kmMin + "&maxkm=" + kmMax + "&body=" + body+ "&srch=Search+Cars" + transStr + "&seller=&neworused=ANY&order=T&pcode=C&lbopt=l";

        }

        /// <summary>
        /// Reads the total from text such as "Viewing 1 - 20 of 345 results". After the counter
        /// marker it skips to " of " and parses what comes before " results", giving 345. A missing
        /// marker or an unparsable number returns 0.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int i = 0;
            int j = 0;
            string result = "";
            int intResult = 0;

            i = html.IndexOf(carCountString);
            if (i>0)
            {
                result = html.Substring(i + carCountString.Length);
                i = result.IndexOf(carCountStartString);
                if (i > 0)
                {
                    result = result.Substring(i + carCountStartString.Length);
                    j = result.IndexOf(carCountEndString);
                    if (j > 0)
                    {
                        result = result.Substring(0, j);
                        int.TryParse(result, out intResult);
                        return intResult;
                    }        
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword after it; for example
        /// "x&gt;$12,500&lt;/span&gt;" with "&gt;$" and "&lt;/" gives "12,500". A keyword at
        /// position 0, a missing keyword or end marker, or an end marker right after the keyword
        /// all give an empty string rather than null.
        /// </summary>
        private static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string tmpString = "";
            int i = 0;
            int j = 0;

            i = data.IndexOf(keyword);

            if (i > 0)
            {
                tmpString = data.Substring(i + keyword.Length);
                j = tmpString.IndexOf(endKeyword);
                if (j > 0)
                {
                    tmpString = tmpString.Substring(0, j);
                    return tmpString;
                }
            }
            return "";

        }

        /// <summary>
        /// Builds a new Item rather than filling the one passed in. Its Site, text fields, Images
        /// and Url come only from this detail page.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item myCar = new Item();
            myCar.Site = "CountryCars";

            // Each field is cut at its closing tag and stripped of newlines and leftover markup.
            // Fuel type and price also lose every space.
            myCar.Km = ExtractKeyword(html, itemKm, "<");
            myCar.FuelType = ExtractKeyword(html, itemFuel, "</td>").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            myCar.Transmission = ExtractKeyword(html, itemTrans, "</td>").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            myCar.Price = ExtractKeyword(html, itemPrice, "<").Replace("\n", string.Empty).Replace(" ", string.Empty);
            myCar.Comments = ExtractKeyword(html, itemComments, "</section>").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            // The title runs up to the first "<span>", and every "Used " in it is removed.
            myCar.Description = ExtractKeyword(html, itemTitle, "<span>").Replace("Used ", string.Empty);

            string[] substr = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);

            if (substr.Length == 0)
            {
                ImageItem itemImage = new ImageItem();
                itemImage.Source = myCar.Image;
                myCar.Images.Add(itemImage);
            }

            for (int i = 2; i < substr.Length; i++)
            {
                ImageItem imageitem = new ImageItem();
                imageitem.Source = "https://www.countrycars.com.au/" + ExtractKeyword(substr[i], "/", "\"");

                bool alreadyAdded = false;

                // A linear scan of the images already added keeps each source only once.
                foreach (ImageItem tmpImage in myCar.Images)
                {
                    if (tmpImage.Source == imageitem.Source)
                    {
                        alreadyAdded = true;
                    }
                }
                if (!alreadyAdded)
                {
                    myCar.Images.Add(imageitem);
                }
            }
            myCar.Url = url;
            return myCar;
        }

        private static string _quaryUrl = "";
        private static bool isFast = false;

        /// <summary>
        /// Splits a results page into listings and decodes each one into an Item, refilling the
        /// shared static list. It runs synchronously and returns that shared list itself.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] substr = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string tmpStr = "";
            long tmpLng = 0;

            items.Clear();
            _quaryUrl = quaryUrl;
            isFast = fast;

            // Index 0 is the page text before the first listing marker, so decoding starts at 1.
            for (int i = 1; i < substr.Length; i++)
            {
                Item myCar = new Item();
                myCar.Site = "CountryCars";

                tmpStr = substr[i];
                myCar.Location = _location;

                string substring = ExtractKeyword(tmpStr, priceString, "</").Replace(",", string.Empty);
                tmpLng = 0;
                long.TryParse(substring, out tmpLng);
                // A missing, unparsable or zero price is stored as -1 rather than 0; for example,
                // "12,990" parses to 12990.
                if (tmpLng == 0)
                {
                    myCar.PriceInt = -1;
                }
                else
                {
                    myCar.PriceInt = (int)tmpLng;
                }

                int strPos = 0;

                // The kilometre figure sits just before " Km<", so the code looks back 20
                // characters and takes the text between the "<li>" found there and the marker. For
                // example, "<li>85,000 Km<" gives 85000, and if nothing parses, KmInt becomes 0.
                strPos = tmpStr.IndexOf(odometerString);

                if (strPos > 0)
                {
                    string kmText = ExtractKeyword(tmpStr.Substring(strPos-20), "<li>", odometerString).Replace(",", string.Empty);
                    long.TryParse(kmText, out tmpLng);
                    myCar.KmInt = (int)tmpLng;
                }

                // The link path after "-car/" up to the query string is split on slashes; for
                // example, "2015/toyota/corolla/12345" gives four parts. At least four parts are
                // needed. A leading nonzero number is taken as the year and skipped, so Make and
                // Model come from the next two parts.
                string[] titleParts = ExtractKeyword(tmpStr, titleStartString, "?").Split(new string[] { "/" }, StringSplitOptions.None);

                if (titleParts.Length >= 4)
                {
                    int j = 0;
                    int x = 0;
                    int.TryParse(titleParts[j],out x);
                    if (x != 0)
                    {
                        myCar.YearInt = x; 
                        j++;
                    }
                    myCar.Make = titleParts[j++];
                    myCar.Model = titleParts[j++];
                }
                // The main picture is the first image source in the listing, prefixed with the
                // site address.
                myCar.Image = siteBaseUrl + ExtractKeyword(tmpStr, imageString, "\"");

                string[] imageParts = tmpStr.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);

                if (imageParts.Length == 0)
                {
                    ImageItem itemImage = new ImageItem();
                    itemImage.Source = myCar.Image;
                    myCar.Images.Add(itemImage);
                }

                // Unlike ExtractItem, listing images start from the first tag and are not
                // de-duplicated.
                for (int j = 1; j < imageParts.Length; j++)
                {
                    ImageItem imageitem = new ImageItem();
                    imageitem.Source = "https://www.countrycars.com.au/" + ExtractKeyword(imageParts[j], "/", "\"");
                    myCar.Images.Add(imageitem);
                }

                myCar.Url = siteBaseUrl + ExtractKeyword(tmpStr, urlString, "\"");

                // A listing is kept only when Badge and Model are at most 20 characters and
                // YearInt is not -1. Any other listing is left out of the results.
                if (myCar.Badge.Length <= 20 && myCar.Model.Length <= 20 && myCar.YearInt != -1)
                {
                    items.Add(myCar);
                }
            }
            return items;
        }
    }


}
