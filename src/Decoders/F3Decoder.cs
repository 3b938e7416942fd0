/*
 * Turns F3 Motor Auctions search pages and lot pages into Item records, and builds F3 search URLs.
 * ExtractCarsAsync splits a results page on the result image class, strips tabs and quotes from
 * each chunk, and splits it again on "class=". It parses only chunks that give exactly 19 pieces,
 * reading the URL, image, dash-separated description and odometer from fixed piece positions.
 * Results go into the static items list, which is cleared on each call and also returned by
 * GetCarsFound. ExtractItem fills in kilometres, fuel, transmission, comments and images from a
 * single lot page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;

namespace EvvoDex
{
    class F3Decoder
    {
        /// <summary>
        /// Each listing chunk begins after this class name. The piece before the first occurrence
        /// is skipped.
        /// </summary>
        const string carsSeperatorString = "result-item-image";
        const string catagoryString =   "formType\" value=";

        const string makeString =       "make\" value=";
        const string modelString =      "model\" value=";

        const string yearString =       "data-ProductionYear=\"";
        const string priceString =      "<h3 class=\"price-value\">$";
        const string colorString =      "colour\" value=";
        const string odometerString =   "data-InitialKms=\"";
        const string imageString =      "tmcauvsvcs.blob.core.windows.net/live-images";

        const string urlString =        "data-vehicle-id=\"";

        const string imageStartString = "<img src=";
        const string imageEndString =   ".jpg";

        const string urlStartString =   "<a href=";
        const string urlEndString =     " class=";

        const string desStartString =   "&/";
        const string desEndString =     ">";

        const string kmStartString = "<li>";
        const string kmEndString = " kms";

        /// <summary>
        /// Ends in a backslash, which ExtractCarsAsync turns into "/" after building each URL.
        /// </summary>
        const string baseUrlString =    "https://www.f3motorauctions.com.au\\";
        const string carCountString =   "<div class=\"result-counter\">\nViewing ";
        const string carCountStartString=" of ";
        const string carCountEndString = " results";

        const string itemImagesSeprator = "<img src=";

        const string itemTitle = "<title>";
        const string itemKm = "lblKlm\">";
        const string itemFuel = "lblFuelType\">";
        const string itemTrans = "lblTransmission\">";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "description\" content=\"";
        const string itemImageUrl = "https";

        /// <summary>
        /// Static and shared by all instances. ExtractCarsAsync clears and refills this same list,
        /// and GetCarsFound returns it.
        /// </summary>
        public static List<Item> items = new List<Item>();
        static string yearMin_ = "";
        static string yearMax_ = "";
        static string make_= "";
        static string model_ = "";
        static string badge_ = "";
        static string kmMin_ = "";
        static string kmMax_ = "";
        static string location_ = "";
        static string category_ = "";
        static string body_ = "";
        static string priceMin_ = "";
        static string priceMax_ = "";
        static string trans_ = "";
        static string seats_ = "";

        static int car_count = 0;

        /// <summary>
        /// Returns the text after the keyword up to the first "&lt;", with commas removed. If no
        /// "&lt;" follows, it uses the first quote instead. If neither follows, it returns the
        /// whole remainder. It returns "" when the keyword is missing or at index 0.
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            string value = "";
            int index = 0;
            int endIndex = 0;

            index = data.IndexOf(keyword);
            if (index > 0)
            {
                value= data.Substring(index + keyword.Length);
                endIndex = value.IndexOf("<");
                if (endIndex > 0)
                {
                    value = value.Substring(0, endIndex);
                    value = value.Replace(",", string.Empty);
                }
                else
                {
                    endIndex = value.IndexOf("\"");
                    if (endIndex > 0)
                    {
                        value = value.Substring(0, endIndex);
                        value = value.Replace(",", string.Empty);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the first state, in array order, whose ", XX" form appears in the page, or null
        /// if none does.
        /// </summary>
        string GetLocation(string html)
        {
            string[] locations = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };

            for (int x = 0; x < locations.Length; x++)
            {
                if (html.Contains(", " + locations[x]))
                    return locations[x];
            }

            return null;
        }
        /// <summary>
        /// Keeps everything after "&lt;a href=" to the end of the piece and prefixes the base URL.
        /// The quotes were already stripped and the piece ends at "class=", so trailing spaces can
        /// remain.
        /// </summary>
        string GetCarUrl(string line)
        {
            int index = 0;
            int size = 0;
            string value = "";

            index = line.IndexOf(urlStartString);
            if (index > 0)
            {
                value = line.Substring(index + urlStartString.Length);
                size = value.Length;
                if (size > 0)
                {
                    value = baseUrlString + value.Substring(0, size);
                    return value;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the text from "&lt;img src=" up to the first ".jpg", re-appending the extension,
        /// or "" if either marker is missing.
        /// </summary>
        string GetCarImageUrl(string line)
        {
            int index = 0;
            int size = 0;
            string value = "";

            index = line.IndexOf(imageStartString);
            if (index > 0)
            {
                value = line.Substring(index + imageStartString.Length);
                size = value.IndexOf(imageEndString);
                if (size > 0)
                {
                    value = value.Substring(0, size) + imageEndString;
                    return value;
                }
            }
            return "";
        }

        /// <summary>
        /// Ignores its argument and returns the static car_count.
        /// </summary>
        static public int GetCarFoundCount(string html)
        {
            return car_count;
        }


        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string value = "";
            int start = 0;
            int end = 0;

            start = data.IndexOf(keyword);
            if (start >= 0)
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
        /// Writes into the Item it is given and returns that same object. Values run from each
        /// label marker to the next "&lt;", and Description runs up to "&lt;/title&gt;".
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {
            Item item = itemIn;

            item.Site = "F3";

            item.Km = ExtractKeyword(html, itemKm, "<");
            item.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Transmission = ExtractKeyword(html, itemTrans, "<").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty)
                .Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            item.Description = ExtractKeyword(html, itemTitle, "</title>").Replace("Used ", string.Empty).Replace("-", " ");

            //Images
            string[] imagesHtmlArray = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
            // With three or fewer pieces the loop below adds nothing, so the item's existing Image
            // becomes its only image instead.
            if (imagesHtmlArray.Length <= 3)
            {
                ImageItem image = new ImageItem();

                image.Source = item.Image;
                item.Images.Add(image);
            }
            // Pieces 1 and 2 are skipped. Each later piece contributes "https" plus the text up to
            // the next quote, and duplicates are dropped by a linear scan.
            for (int x = 3; x < imagesHtmlArray.Length; x++)
            {
                ImageItem image = new ImageItem();

                image.Source = itemImageUrl + ExtractKeyword(imagesHtmlArray[x], itemImageUrl, "\"");

                bool found = false;
                foreach (ImageItem _image in item.Images)
                {
                    if (_image.Source == image.Source)
                        found = true;
                }
                if (!found)
                    item.Images.Add(image);
            }

            return item;
        }


        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
       {
            string[] carsHtmlArray = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);

            string[] listRawData = null;

            int value = 0;

            value = 0;
            int.TryParse(kmMin_.Replace(",", string.Empty).Replace(" km", string.Empty), out value);


            value = 0;
            int.TryParse(kmMax_.Replace(",", string.Empty).Replace(" km", string.Empty), out value);

            value = 0;
            int.TryParse(yearMin_, out value);

            value = 0;
            int.TryParse(yearMax_, out value);

            items.Clear();
            // Every item is tagged as an NSW auction regardless of where the lot actually is.
            for (int x = 1; x < carsHtmlArray.Length; x++)
            {
                Item item = new Item();
                item.Site = "F3";
                item.Catagory = "Auction";
                item.Location = "NSW";
                listRawData = carsHtmlArray[x].Replace("\t", string.Empty).Replace("\"", string.Empty).Split(new string[] { "class=" }, StringSplitOptions.None); 
                // Chunks whose "class=" split does not give exactly 19 pieces are skipped, because
                // every field below is read by a fixed index.
                if(listRawData.Length == 19)
                {
                    item.Url = GetCarUrl(listRawData[0]).Replace(".au\\", ".au/");
                        item.Image = GetCarImageUrl(listRawData[1]);
                        // A placeholder image containing "blank" is replaced by the site logo.
                        if (item.Image.Contains("blank"))
                            item.Image = "https://www.f3motorauctions.com.au/images/logo.png";
                    item.Source = "f3.png";

                    // Piece 5's description splits on "-" into year, make, model, badge, an unread
                    // field, colour and so on, with body type taken from the last part. A missing
                    // description gives a one-element array, so the check for 8 or more parts
                    // fails.
                    string[] desArray = GetCarDescription(listRawData[5]);
                    if(desArray.Length >=8)
                    {
                        value = 0;
                        int.TryParse(desArray[0], out value);
                        // A non-numeric first part leaves YearInt at 0.
                        item.YearInt = value;

                        item.Make = desArray[1];
                        item.Model = desArray[2];
                        item.Badge = desArray[3];
                        item.Color = desArray[5];
                        // Manual is the default, and only an upper-case "AUTOMATIC" in piece 5
                        // changes it.
                        item.Transmission = "Manual";
                        if (listRawData[5].Contains("AUTOMATIC"))
                            item.Transmission = "Automatic";

                        item.BodyType = desArray[desArray.Length - 1];
                        item.KmInt = GetCarOdometer(listRawData[16]);

                        // The check runs before adding, so it admits items while the count is 0 to
                        // 12, for at most 13 items per page.
                        if ((item.Url != "") && (items.Count <= 12))
                            items.Add(item);

                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Finds " kms", then looks for "&lt;li&gt;" within the 20 characters before it, clamped to
        /// the start of the line, and parses the number between them. For example, "&lt;li&gt;85000
        /// kms" gives 85000. It returns -1 when a marker is missing, and 0 when the text does not
        /// parse, such as "85,000".
        /// </summary>
        int GetCarOdometer(string line)
        {
            int index = 0;
            int endIndex = 0;
            string value = "";

            index = line.IndexOf(kmEndString);
            if (index > 0)
            {
                value = line.Substring(Math.Max(0, index - 20));
                index = value.IndexOf(kmStartString);
                if (index > 0)
                {
                    value = value.Substring(index + kmStartString.Length);
                    endIndex = value.IndexOf(kmEndString);
                    if (endIndex > 0)
                    {
                        value = value.Substring(0, endIndex);
                        index = 0;
                        int.TryParse(value, out index);
                        return index;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the text between "&amp;/" and the next "&gt;", split on "-". When a marker is
        /// missing, the result is a one-element array holding null.
        /// </summary>
        string[] GetCarDescription(string line)
        {
            string[] value = new string[1];
            int index = 0;
            int size = 0;
            string rData = "";

            index = line.IndexOf(desStartString);
            if (index > 0)
            {
                rData = line.Substring(index + desStartString.Length);
                size = rData.IndexOf(desEndString);
                if (size > 0)
                {
                    rData = rData.Substring(0, size);
                    value = rData.Split(new string[] { "-" }, StringSplitOptions.None);
                }
            }
            return value;
        }

        public List<Item> GetCarsFound()
        {
            return items;

        }

        /// <summary>
        /// Defaults are price 0 to 500000, years 1980 to 2020, and all makes and models. Non-empty
        /// inputs override them: "$5,000" becomes 5000, and unparsable numbers become 0. Make and
        /// model are upper-cased and keyword spaces become "+". For example, make "Toyota" with
        /// yearMin "2010" gives
        /// "&amp;make=TOYOTA&amp;model=All+Models&amp;keyword=&amp;fromyear=2010&amp;toyear=2020…".
        /// Body is inserted unchanged, and the km, location, category, badge, trans, seats and page
        /// arguments do not appear in the URL.
        /// </summary>
        static public string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body,
            string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            int value = 0;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            int yearBuiltMin = 1980;
            int yearBuiltMax = 2020;
            string make_ = "";
            string model_ = "";
            if ((priceMin != "") && (priceMin != null))
            {
                value = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMin, out value);
                priceMinInt = value;
            }
            if ((priceMax != "") && (priceMax != null))
            {
                value = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
                int.TryParse(priceMax, out value);
                priceMaxInt = value;
            }
            if ((yearMin != "") && (yearMin != null))
            {
                value = 0;
                int.TryParse(yearMin, out value);
                yearBuiltMin = value;
            }
            if ((yearMax != "") && (yearMax != null))
            {
                value = 0;
                int.TryParse(yearMax, out value);
                yearBuiltMax = value;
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


            make_ = "&make=All+Makes"; //All+Makes
            if ((make != "") && (make != null))
            {
                make_ = "&make=" + make.ToUpper();
            }

            model_ = "&model=All+Models";
            if ((model != "") && (model != null))
            {
                model_ = "&model=" + model.ToUpper();
            }

            if ((keyword != "") && (keyword != null))
            {
                keyword = keyword.Replace(" ", "+");
            }

            return "https://f3motorauctions.com.au/search_results.aspx?sitekey=F3A" + make_ + model_ + "&keyword=" + keyword + "&fromyear=" + yearBuiltMin.ToString() + "&toyear=" + yearBuiltMax.ToString() + "&body=" + body + "&trans=&fromprice=" + priceMinInt.ToString() + "&toprice=" + priceMaxInt.ToString() + "&fromklm=From+Any&toklm=To+Any&fuel=";
        }
    }
}
