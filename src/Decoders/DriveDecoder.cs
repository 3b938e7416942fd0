/*
 * Scrapes used-car listings from drive.com.au using marker-to-marker string cutting.
 * GetCarUrlFromSearch builds a cars-for-sale URL that carries its price, year and kilometre
 * filters in the fragment after #. ExtractCarsAsync splits a results page on each variant card and
 * stores the Items in the static items list. ExtractItem adds fuel, transmission, comments,
 * description and images from a detail page to an Item the caller already has. Lookups through
 * ExtractKeyword take the first match, so the order of markers in the page decides which value is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

namespace EvvoDex
{
    internal class DriveDecoder
    {
        /// <summary>
        /// Shared by every instance. ExtractCarsAsync clears and refills it on each call and
        /// returns this same object, so a list obtained earlier changes on the next decode.
        /// </summary>
        public static List<Item> items = new List<Item>();

        /// <summary>
        /// Each result card starts with this text, and the results page is split on it.
        /// </summary>
        private const string carsSeperatorString = "<div class=\"variant-card";

        private const string catagoryString = "formType\" value=";
        private const string makeString = "make\" value=";
        private const string modelString = "model\" value=";
        private const string yearString = "img alt=\"";
        private const string priceString = ">$";
        private const string colorString = "colour\" value=";
        private const string odometerString = "km<";
        private const string imageString = "src=\"";
        private const string urlString = " href=\"";
        private const string transString = "transmission\" value=";
        private const string titleStartString = "<img alt=\"";
        private const string titleEndString = "\" ";

        private const string carCountString = "<div class=\"result-counter\">\nViewing ";
        private const string carCountStartString = " of ";
        private const string carCountEndString = " results";

        private const string siteBaseUrl = "https://www.drive.com.au";

        /// <summary>
        /// These detail-page markers point into embedded JSON-style text: the image array,
        /// fuelType, vehicleTransmission and comments values.
        /// </summary>
        private const string itemImagesStart = "\"image\":[\"";
        private const string itemImagesEnd = "],\"offers";
        private const string itemImagesSeprator = "\",\"";
        private const string itemTitle = "<title>";
        private const string itemKm = "";
        private const string itemFuel = "fuelType\":\"";
        private const string itemTrans = "vehicleTransmission\":\"";
        private const string itemPrice = "cc-advert-price\">";
        private const string itemComments = "comments\":\"";
        private const string itemImageUrl = "https";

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
            if (j > 0){
                str = str.Substring(0, j) ;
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
        /// Lowercases the whole string, then capitalises the first character, so "tOYOTA" becomes
        /// "Toyota". Null or empty input gives an empty string.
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

        private string GetLocation(string html)
        {
            string[] locations = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };

            for (int i = 0; i < locations.Length; i++)
            {
                if (html.Contains(">" + locations[i] + "<"))
                {
                    return locations[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a URL of the form /cars-for-sale/{state}/all/all/{make}/{model}/ with the ranges
        /// in the fragment. Blank values fall back to prices 600 to 200000, years 1960 to 2021 and
        /// 0 to 100000 km. A value that fails to parse becomes 0.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {

            int intValue = 0;
            int priceFrom = 600;
            int priceTo = 200000;
            int kmFrom = 0;
            int kmTo = 100000;

            string stringQuery = "";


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

            if (kmMin != "" && kmMin != null)
            {
                intValue = 0;
                kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMin, out intValue);
                kmFrom = intValue;
            }

            if (kmMax != "" && kmMax != null)
            {
                intValue = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                int.TryParse(kmMax, out intValue);
                kmTo = intValue;
            }

            if (yearMax == "" && yearMax != null)
            {
                yearMax = "2021";
            }

            if (yearMin == "" && yearMin != null)
            {
                yearMin = "1960";
            }

            // The state becomes a lowercase path segment such as "/nsw". An empty or null location
            // adds nothing to the path.
            if (location != "" && location != null)
            {
                location = "/" + location.ToLower();
            }


            if (make != "" && make != null)
            {
                stringQuery = "/" + make;
            }

            if (make != "" && make != null && model != "" && model != null)
            {
                stringQuery = "/" + make + "/" + model;
            }

            // Make and model are lowercased together, so "Toyota" and "Corolla" give
            // "/toyota/corolla". A model given without a make is dropped.
            stringQuery = stringQuery.ToLower();

            return "https://www.drive.com.au/cars-for-sale"+location+"/all/all"+ stringQuery+ "/#price=[" + priceFrom + "," + priceTo + "]&year=[" + yearMin + "," + yearMax + "]&kms=[" + kmFrom + "," + kmTo + "]";

        }

        /// <summary>
        /// Parses the number between " of " and " results" that follows the counter marker. It
        /// returns 0 when any marker is missing or the text is not a number.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            int i = 0;
            int j = 0;
            string result = "";
            int intResult = 0;

            i = html.IndexOf(carCountString);
            if (i > 0)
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
        /// Returns the text between the first keyword and the next endKeyword. It gives an empty
        /// string when the keyword is at position 0 or absent, when the end marker is missing, or
        /// when the end marker comes right after the keyword.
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
        /// Changes and returns the caller's own Item, so values already set from the listing stay
        /// unless they are overwritten here. Site is reset to lowercase "drive", unlike the "Drive"
        /// that ExtractCarsAsync sets.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item myCar = itemIn;
            myCar.Site = "drive";

            // Fuel and transmission are read from key/value text up to the closing quote. Fuel
            // type also loses every space.
            myCar.FuelType = ExtractKeyword(html, itemFuel, "\"").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            myCar.Transmission = ExtractKeyword(html, itemTrans, "\"").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            myCar.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty).Replace("\n\n", string.Empty);
            // The description is the page title up to the first "|", with "Used " removed and
            // hyphens turned into spaces.
            myCar.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ", string.Empty).Replace("-", " ");

            // The image array text, up to the marker before "offers", is split on the
            // quote-comma-quote separator and empty pieces are dropped. If the array is absent,
            // ExtractKeyword returns an empty string and the split gives no pieces.
            string[] substr = ExtractKeyword(html, itemImagesStart, itemImagesEnd).Split(new string[] { itemImagesSeprator }, StringSplitOptions.RemoveEmptyEntries);

            // With no gallery images, the main Image is added as an entry, so the item still
            // carries a picture.
            if (substr.Length == 0)
            {
                ImageItem itemImage = new ImageItem();
                itemImage.Source = myCar.Image;
                myCar.Images.Add(itemImage);
            }

            for (int i = 0; i < substr.Length; i++)
            {
                ImageItem imageitem = new ImageItem();
                imageitem.Source = substr[i];

                // Sources already on the item, including any added before this call, are not added
                // again.
                bool alreadyAdded = false;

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
            return myCar;
        }

        private static string _quaryUrl = "";
        private static bool isFast = false;

        /// <summary>
        /// Splits a results page into cards and decodes each into an Item, refilling the shared
        /// static list. It runs synchronously and returns that list.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            string[] substr = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
            string tmpStr = "";
            long tmpLng = 0;

            items.Clear();
            _quaryUrl = quaryUrl;
            isFast = fast;

            for (int i = 1; i < substr.Length; i++)
            {
                Item myCar = new Item();
                myCar.Site = "Drive";

                tmpStr = substr[i];
                myCar.Location = _location;

                // A missing, unparsable or zero price is stored as -1; for example, "$24,990<"
                // gives 24990.
                string substring = ExtractKeyword(tmpStr, priceString, "<").Replace(",", string.Empty);
                tmpLng = 0;
                long.TryParse(substring, out tmpLng);
                if (tmpLng == 0)
                {
                    myCar.PriceInt = -1;
                }
                else
                {
                    myCar.PriceInt = (int)tmpLng;
                }

                // The year is the first word of the first image alt text. It is replaced below
                // when the title yields a nonzero leading number.
                string yearText = ExtractKeyword(tmpStr, yearString, " ");
                tmpLng = 0;
                long.TryParse(yearText, out tmpLng);
                myCar.YearInt = (int)tmpLng;

                int strPos = 0;

                strPos = tmpStr.IndexOf(odometerString);

                if (strPos > 0)
                {
                    // Takes the 10 characters before "km<" and reads from ">" up to the next
                    // space. For example, "n>45,000 km<" gives "45,000", which parses to 45000. If
                    // ">" is the first of those 10 characters, nothing is read and KmInt becomes
                    // 0.
                    string kmText = ExtractKeyword(tmpStr.Substring(strPos-10, 10), ">", " ").Replace(",", string.Empty);
                    tmpLng = 0;
                    long.TryParse(kmText, out tmpLng);
                    myCar.KmInt = (int)tmpLng;
                }

                // The alt text is split on spaces after double spaces are collapsed. "2018 Mazda
                // CX-5 Maxx" gives YearInt 2018, Make Mazda, Model CX-5 and Badge Maxx. Without a
                // leading year, Make is the first word. Fewer than four words leaves these fields
                // unset.
                string[] titleParts = ExtractKeyword(tmpStr, titleStartString, titleEndString).Replace("  ", " ").Split(new string[] { " " }, StringSplitOptions.None);

                if (titleParts.Length >= 4)
                {
                    int j = 0;
                    int x = 0;
                    int.TryParse(titleParts[j], out x);
                    if (x != 0)
                    {
                        myCar.YearInt = x;
                        j++;
                    }
                    myCar.Make = titleParts[j++];
                    myCar.Model = titleParts[j++];
                    myCar.Badge = titleParts[j++];
                }
                myCar.Image = ExtractKeyword(tmpStr, imageString, "\"");
                // Every Drive item gets the same fixed logo path as its Source.
                myCar.Source = "sites/drive.png";

                myCar.Url = siteBaseUrl + ExtractKeyword(tmpStr, urlString, "\"");

                // Transmission is decided from the whole card text. Any "auto" or "ctv", in any
                // letter case, marks it automatic; otherwise it is manual.
                if (tmpStr.ToLower().Contains("auto") || tmpStr.ToLower().Contains("ctv"))
                {
                    myCar.Transmission = "automatic";                
                }
                else
                {
                    myCar.Transmission = "manual";
                }

                // A card is kept only when Badge and Model are at most 20 characters.
                if (myCar.Badge.Length <= 20 && myCar.Model.Length <= 20)
                {
                    items.Add(myCar);
                }

            }
            return items;
        }
    }
}
