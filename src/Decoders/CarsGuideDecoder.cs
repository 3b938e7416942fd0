/*
 * Builds carsguide search URLs and reads cars from the structured listing data embedded in its
 * search pages. ExtractCarsAsync splits the page at each ListItem position marker, breaks each
 * piece on commas, and fills an Item from every field whose text contains a known property name.
 * Cars that pass CheckItem go into the static items list shared by all instances. ExtractItem
 * later enriches one chosen Item from another page's HTML with comments, km, fuel type,
 * transmission, a description and a de-duplicated image list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Models;
using EvvoDex;

namespace EvvoDex
{
    class CarsGuideDecoder
    {
        /// <summary>
        /// Shared by every instance; ExtractCarsAsync clears items and sets isFast on each call.
        /// </summary>
        static bool isFast = false;
        static public List<Item> items = new List<Item>();

        
        /// <summary>
        /// Accepts a car only when make and model are both non-empty and at most 15 characters
        /// long, and an image was found.
        /// </summary>
        bool CheckItem(Item item)
        {
            if(item.Make == null || item.Make == "" || item.Model == null || item.Model == "")
            {
                return false;
            }
            if(item.Model.Length > 15 || item.Make.Length > 15)
            {
                return false;
            }
            if (item.Image == "" || item.Image == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the 12 characters right after cars-for-sale and strips D_, backslashes and slashes
        /// from them. At least 12 characters must follow the marker, or Substring throws. Returns
        /// an empty string when the marker is absent or at position 0.
        /// </summary>
        string GetCarId(string data)
        {
            string result = "";
            int inx = 0;
            inx = data.IndexOf(carIdString);
            if (inx > 0)
            {
                // i think its a fixed 12 characters so we trim this down//
                result = data.Substring(inx + carIdString.Length, 12).Replace("D_",string.Empty).Replace("\\",string.Empty).Replace("/", string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Tests plain substrings in the order NSW, VIC, QLD, WA, NT, SA, ACT, TAS and returns the
        /// first one present, so text containing both NSW and SA gives NSW. Returns an empty string
        /// when none appear.
        /// </summary>
        private string GetLocation(string data)
        {
            string[] locations = { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            for (int i = 0; i < locations.Length; i++)
            {
                if (data.Contains(locations[i]))
                {
                    return locations[i];
                }
            }
            return "";
        }
        /// <summary>
        /// Same extraction as GetCarId, callable without an instance.
        /// </summary>
        private static string GetCarsGuideId(string data)
        {
            string result = "";
            int inx = 0;
            inx = data.IndexOf(carIdString);
            if (inx > 0)
            {
                // i think its a fixed 12 characters so we trim this down//
                result = data.Substring(inx + carIdString.Length, 12).Replace("D_", string.Empty).Replace("\\", string.Empty).Replace("/", string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Builds a path of state/all-locations (all-states when there is no location), an optional
        /// body, and /make/make or /make/make_model, then a query string. Prices are stripped of $
        /// and commas but inserted as the cleaned text. Years and trans are inserted as given, so a
        /// null one leaves its parameter empty. Only the state part is lowercased; make toyota with
        /// model corolla gives /toyota/toyota_corolla.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            string locationPath = "";
            string url = "";
            string bodyString = "";
            string makeString = "";
            string modelString = "";
            string condition = "";

            var code = 0;
            int priceMinInt = 0;
            int priceMaxInt = 500000;
            int kmMinInt = 0;
            int kmMaxInt = 500000;


            if (priceMin != "" && priceMin != null)
            {
                code = 0;
                priceMin = priceMin.Replace("$", string.Empty);
                priceMin = priceMin.Replace(",", string.Empty);
                int.TryParse(priceMin, out code);
                priceMinInt = code;
            }
            if (priceMax != "" && priceMax != null)
            {
                code = 0;
                priceMax = priceMax.Replace("$", string.Empty);
                priceMax = priceMax.Replace(",", string.Empty);
                int.TryParse(priceMax, out code);
                priceMaxInt = code;
            }
            // Km values are parsed and written back as plain numbers. An absent value becomes an
            // empty string, so the range below can leave that bound open.
            if (kmMin != "" && kmMin != null)
            {
                code = 0;
                kmMin = kmMin.Replace(",", string.Empty);
                kmMin = kmMin.Replace(" km", string.Empty);
                int.TryParse(kmMin, out code);
                kmMinInt = code;
                kmMin = kmMinInt.ToString();
            }
            else
            {
                kmMin = "";
            }
            if (kmMax != "" && kmMax != null)
            {
                code = 0;
                kmMax = kmMax.Replace(",", string.Empty);
                kmMax = kmMax.Replace(" km", string.Empty);
                int.TryParse(kmMax, out code);
                kmMaxInt = code;
                kmMax = kmMaxInt.ToString();
            }
            else
            {
                kmMax = "";
            }
            if (category != "" && category != null)
            {
                condition = category.ToLower() + "-used/";
            }
            if (location != "" && location != null)
            {
                locationPath = location + "/all-locations";
            }
            else
            {
                locationPath = "all-states/all-locations";
            }


            if (make != "" && make != null)
            {
                makeString = "/" + make + "/" + make;
            }
            if (make != "" && make != null && model != "" && model != null)
            {
                makeString = "/" + make + "/" + make + "_" + model;
            }

            string kmsUrl = "";

            // %5B, %2C and %5D are the percent-encoded [ , and ]. kmMin 10,000 km with no maximum
            // gives &kilometers=%5B10000%2C%5D, and with neither bound the parameter is left
            // empty.
            if (kmMin == "" && kmMax == "")
            {
                kmsUrl = "&kilometers=";
            }
            else
            {
                kmsUrl = "&kilometers=%5B" + kmMin + "%2C" + kmMax + "%5D";
            }

            if (body != "" && body != null)
            {
                bodyString = "/" + body;
            }
            url = "https://www.carsguide.com.au/buy-a-car/all-new-and-used/" + locationPath.ToLower() + bodyString + makeString + "/?priceFrom=" + priceMin + "&priceTo=" + priceMax + "&yearFrom=" + yearMin + "&yearTo=" + yearMax + kmsUrl + "&transmissions=" + trans;
            return url;
        }

        /// <summary>
        /// ExtractCarsAsync splits the page on this marker, giving one piece per listing entry.
        /// </summary>
        const string carsSeperatorString = "@type\":\"ListItem\",\"position";
        // list car info delimiter to dertermine each car has complete

        const string carMakeString = "name";
        /// <summary>
        /// Property names are matched with Contains against each comma-separated field. Short names
        /// such as name, url and value can match several fields, and for every property except the
        /// image the last matching field wins.
        /// </summary>
        const string carModelString = "model";
        const string carYearString = "vehicleModelDate";
        const string carBadgeString = "vehicleConfiguration";
        const string carOdometerString = "value";
        const string carPriceString = "priceCurrency";
        const string carPriceTrimString = "price";
        const string carTransString = "vehicleTransmission";
        const string carImageString1 = "url";
        const string carImageString2 = ".jpg";
        const string carUrlString = "www.carsguide.com.au";
        const string carUrlTrimString = "url";
        const string carLocationSeparatorString = "--";

        const string carIdString = "cars-for-sale";

        /// <summary>
        /// Labels and end markers that ExtractItem uses on the other page's HTML; image links are
        /// rebuilt by putting itemImageUrl back in front.
        /// </summary>
        const string itemImagesSeprator = "<div class=\"swiper-slide\">";
        const string itemTitle = "<title>";
        const string itemKm = "<th>Kilometres</th>";
        const string itemFuel = "<th>Fuel type</th>";
        const string itemTrans = "<th>Transmission</th>";
        const string itemPrice = "cc-advert-price\">";
        const string itemComments = "id=\"comments\">";
        const string itemImageUrl = "https";

        /// <summary>
        /// Returns the text between the first keyword and the next endKeyword. A keyword at
        /// position 0 still counts here, but an endKeyword that is missing or immediately follows
        /// gives an empty string.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            string token = "";
            int inx = 0;
            int endInx = 0;
            inx = data.IndexOf(keyword);
            if (inx >= 0)
            {
                token = data.Substring(inx + keyword.Length);
                endInx = token.IndexOf(endKeyword);
                if (endInx > 0)
                {
                    token = token.Substring(0, endInx);
                    return token;
                }
            }
            return "";
        }

        /// <summary>
        /// Pieces before index 3 are skipped, and within each piece so are fields 0 to 2. Each
        /// matching field is cleaned by removing the property name and trimming backslashes,
        /// quotes, colons and closing braces from both ends, so the escaped field
        /// \"model\":\"Corolla\" becomes Corolla.
        /// </summary>
        public List<Item> ExtractCarsAsync(string htmlData, string csvFileLocation, string location, string quaryUrl, bool fast = false)
        {

            string[] tokens = htmlData.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);

            string token = "";
            items.Clear();
            isFast = fast;
            for (int i = 3; i < tokens.Length; i++)
            {
                string line = tokens[i];
                Item car = new Item();
                string[] fields = line.Split(',');
                for (int y = 3; y < fields.Length; y++)
                {
                    // Finding a name field also marks the car as a CarsGuide dealer listing. The
                    // fallback below replaces Catagory only while it is still "-".
                    if (fields[y].Contains(carMakeString))
                    {
                        car.Make = fields[y].Replace(carMakeString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                        car.Site = "CarsGuide";
                        car.Catagory = "Dealer";
                    }
                    if (fields[y].Contains(carModelString))
                    {
                        car.Model = fields[y].Replace(carModelString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                    }
                    if (fields[y].Contains(carTransString))
                    {
                        car.Transmission = fields[y].Replace(carTransString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                    }
                    if (fields[y].Contains(carYearString))
                    {
                        token = fields[y].Replace(carYearString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                        int number = 0;
                        int.TryParse(token, out number);
                        car.YearInt = number;
                    }
                    if (fields[y].Contains(carBadgeString))
                    {
                        car.Badge = fields[y].Replace(carBadgeString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                    }
                    if (fields[y].Contains(carOdometerString))
                    {
                        token = fields[y].Replace(carOdometerString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                        int number = 0;
                        int.TryParse(token, out number);
                        car.KmInt = number;
                    }
                    // The price value sits in the field after the priceCurrency field. It is
                    // parsed as a double, so a value such as 25990.00 works, and then truncated to
                    // int.
                    if (fields[y].Contains(carPriceString))
                    {
                        token = fields[y+1].Replace(carPriceTrimString, string.Empty).Trim('\\', '\"', ':', '\\', '}');
                        double number = 0;
                        double.TryParse(token, out number);
                        car.PriceInt = (int)number;
                    }
                    // A field counts as an image only if it contains both url and .jpg; removing
                    // backslashes turns escaped slashes into plain ones.
                    if (fields[y].Contains(carImageString1) && fields[y].Contains(carImageString2))
                    {
                        if(car.Image =="" || car.Image == null)  // makes first picture the dfault picture
                        {
                            car.Image = fields[y].Replace(carImageString1, string.Empty).Trim('\\', '\"', ':', '\\', '}').Replace("\\",string.Empty);
                        }
                       
                    }
                    car.Source = "sites/carguide.png";
                    // The field holding the site host is the listing URL. Id and Location are
                    // derived from it, so a car without that field gets no Id or Location from
                    // this loop.
                    if (fields[y].Contains(carUrlString))
                    {
                        car.Url = fields[y].Replace(carUrlTrimString, string.Empty).Trim('\\', '\"', ':', '\\', '}').Replace("\\", string.Empty);
                        car.Id = GetCarId(car.Url);
                        car.Location = GetLocation(fields[y]);
                    }
                }

                // These scans search the whole piece, checking Dealer before Private and Automatic
                // before Manual.
                if (car.Catagory == "-" )
                {
                    if (tokens[i].Contains("Dealer"))
                    {
                        car.Catagory = "Dealer";
                    }
                    else if (tokens[i].Contains("Private"))
                    {
                        car.Catagory = "Private";
                    }
                }
                if (car.Transmission == "-")
                {
                    if (tokens[i].Contains("Automatic"))
                    {
                        car.Transmission = "Automatic";
                    }
                    else if (tokens[i].Contains("Manual"))
                    {
                        car.Transmission = "Manual";
                    }
                }

               if(CheckItem(car))
                {
                    // The count is checked before adding, so up to 13 cars are kept per call.
                    if (items.Count <= 12)
                    {
                        items.Add(car);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Changes itemIn in place and returns it. Each field comes from ExtractKeyword between a
        /// label and an end marker, with newlines, tabs, cell tags and spaces stripped. The
        /// description is the title text before the first |, with Used removed and hyphens turned
        /// into spaces.
        /// </summary>
        static public Item ExtractItem(string html, string url, Item itemIn)
        {
            Item newItem = itemIn;

            newItem.Site = "CarsGuide";

            newItem.Comments = ExtractKeyword(html, itemComments, "</div>").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
            newItem.Km = ExtractKeyword(html, itemKm, " km").Replace("<td>",string.Empty).Replace("\n", string.Empty).Replace("  ", string.Empty);
            newItem.FuelType = ExtractKeyword(html, itemFuel, "<").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            newItem.Transmission = ExtractKeyword(html, itemTrans, "</td>").Replace("\n", string.Empty).Replace("<td>", string.Empty).Replace(" ", string.Empty);

            newItem.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ", string.Empty).Replace("-", " ").Replace("<br>", string.Empty);

            string[] tokens = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
            // Without any swiper slide, the existing Image is added as the only new gallery entry.
            if (tokens.Length == 1)
            {
                ImageItem newImageItem = new ImageItem();
                newImageItem.Source = newItem.Image;
                newItem.Images.Add(newImageItem);
            }
            else
            {
                // Slides are read from index 3 onward. ExtractKeyword returns only the part after
                // the first https, so itemImageUrl is put back in front. A source already in
                // Images, including any that itemIn had before this call, is not added again.
                for (int i = 3; i < tokens.Length; i++)
                {
                    ImageItem newImage = new ImageItem();
                    newImage.Source = itemImageUrl + ExtractKeyword(tokens[i], itemImageUrl, "\"");
                    // dont allow duping
                    bool found = false;
                    foreach (ImageItem imageNew in newItem.Images)
                    {
                        if (imageNew.Source == newImage.Source)
                        {
                            found = true;
                        }
                    }
                    if (found == false)
                    {
                        newItem.Images.Add(newImage);
                    }
                }
            }
            return newItem;
        }
    }
}
