/*
 * Turns the HTML of a used-car search site's results and vehicle pages into Item objects, and
 * builds that site's search URL from filter strings. GetCarUrlFromSearch assembles the query with
 * default ranges, GetCarFoundCount reads the total from the results header, and ExtractCarsAsync
 * cuts the results page into one chunk per listing and scans each chunk line by line for marker
 * strings. ExtractItem adds detail-page fields to an Item it is handed. The static items list is
 * cleared and refilled by ExtractCarsAsync and also returned by GetCarsFound.
 */
using System;
using System.Collections.Generic;
using EvvoDex.Models;

namespace EvvoDex
{
    class ToyotaDecoder
    {
        /// <summary>
        /// Shared by every instance and returned by reference, so a later ExtractCarsAsync call
        /// empties and refills a list obtained earlier.
        /// </summary>
        public static List<Item> items = new List<Item>();

        const string carCountStartString = "<h4 class=\"header hidden-xs\">";
        const string carCountEndString = " search results";
        /// <summary>
        /// Each occurrence starts a listing; ExtractCarsAsync skips the text before the first one.
        /// </summary>
        const string carsSeperatorString = "data-listing-id=";
        const string catagoryString = "formType\" value=";
        const string makeString = "make\" value=";
        const string modelString = "model\" value=";
        const string yearString = "data-ProductionYear=\"";
        const string priceString = "price-value\">$";
        const string colorString = "colour\" value=";
        const string odometerString = "<li class=\"tu-vehicle-summary__list-item\">";
        /// <summary>
        /// Used both to find a listing's image and as part of the rebuilt image URL, since
        /// CarGetItem returns only the text after it.
        /// </summary>
        const string imageString = "tmcauvsvcs.blob.core.windows.net/live-images";
        const string urlString = "data-vehicle-id=\"";
        const string carDescriptionHeader = "alt=\"";
        /// <summary>
        /// When this text is on the page, ExtractCarsAsync returns null instead of a list and
        /// GetCarFoundCount returns 0, before any other parsing.
        /// </summary>
        const string noResultsString = "Sorry, no matching cars were found.";
              
        /// <summary>
        /// Image sources follow this marker without a scheme, so ExtractItem puts itemImageUrl in
        /// front of the extracted text.
        /// </summary>
        const string itemImagesStart = "srcset=\"//";
        const string itemImagesEnd = "\"";
        const string itemImagesSeprator = "tu-vehicle-carousel__image";
        const string itemTitle = "vehicle-detail__vehicle-name\">";
        const string itemKm = "";
        const string itemFuel = "<td>Fuel type</td>";
        const string itemTrans = "<td>Transmission</td>";
        const string itemPrice = "vehicle-detail__price-value\">";
        const string itemComments = "sellers-comment__comment\" data-collapse-limit=\"250\">";
        const string itemImageUrl = "https://";

        /// <summary>
        /// Returns the text after keyword up to the next '&lt;', or, if none follows at a positive
        /// offset, up to the next double quote, with commas removed; e.g.
        /// price-value"&gt;$24,990&lt; gives 24990. If neither end is found the whole remainder is
        /// returned unchanged, and a missing keyword, or one at position 0, gives an empty string.
        /// </summary>
        string CarGetItem(string data, string keyword)
        {
            var output = "";
            var index = 0;
            var endIndex = 0;
            index = data.IndexOf(keyword);

            if (index > 0)
            {
                output = data.Substring(index + keyword.Length);
                endIndex = output.IndexOf("<");
                if (endIndex > 0)
                {
                    output = output.Substring(0, endIndex);
                    output = output.Replace(",", string.Empty);
                }
                else
                {
                    endIndex = output.IndexOf("\"");
                    if (endIndex > 0)
                    {
                        output = output.Substring(0, endIndex);
                        output = output.Replace(",", string.Empty);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns the first state code, in array order, that appears after a comma and space, e.g.
        /// Parramatta, NSW gives NSW; null when none appears.
        /// </summary>
        string GetLocation(string html)
        {
            var states = new string[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
            

            for (int i = 0; i < states.Length; i++)
            {
                if (html.Contains(", " + states[i]))
                {
                    return states[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as CarGetItem but with a caller-chosen end marker and no comma removal; any
        /// missing marker, or a keyword at position 0, gives an empty string.
        /// </summary>
        static string ExtractKeyword(string data, string keyword, string endKeyword)
        {
            var output = "";
            var index = 0;
            var endIndex = 0;
            index = data.IndexOf(keyword);
         
            if (index > 0)
            {
                output = data.Substring(index + keyword.Length);
                endIndex = output.IndexOf(endKeyword);
                if (endIndex > 0)
                {
                    output = output.Substring(0, endIndex);
                    return output;
                }
            }
            return "";
        }


        /// <summary>
        /// Fills detail-page fields into the Item passed in and returns that same object; its
        /// Images list must already exist. Price stays a string here, and Description is the
        /// vehicle name with Used removed and hyphens turned into spaces.
        /// </summary>
        public static Item ExtractItem(string html, string url, Item itemIn)
        {

            Item item = itemIn;
            item.Site = "Toyota";
            // The label cell is followed by the value cell, so the text up to the next </td> holds
            // the value's opening tag: <td>Fuel type</td>\n<td>Petrol</td> yields \n<td>Petrol,
            // which the replacements reduce to Petrol. Spaces are removed for fuel but kept for
            // transmission.
            item.FuelType = ExtractKeyword(html, itemFuel, "</td>").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
            item.Transmission = ExtractKeyword(html, itemTrans, "</td>").Replace("\n", string.Empty).Replace("<td>", string.Empty);
            item.Price = ExtractKeyword(html, itemPrice, "<").Replace("\n", string.Empty).Replace(" ", string.Empty);
            item.Comments = ExtractKeyword(html, itemComments, "<").Replace("\r   ", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty).Replace("\n\n",string.Empty);
            item.Description = ExtractKeyword(html, itemTitle, "<").Replace("Used ", string.Empty).Replace("-", " "); ;
            var images = html.Split(new[] { itemImagesSeprator }, StringSplitOptions.None);
           
            if (images.Length == 0)
            {
                var img = new ImageItem();
                img.Source = item.Image;
                item.Images.Add(img);
            }

            for (int i = 0; i < images.Length; i++)
            {
                var img = new ImageItem();
                img.Source = itemImageUrl + ExtractKeyword( images[i], itemImagesStart, "\"");
                bool skip = false;

                foreach (var dupe in item.Images)
                {
                    if (dupe.Source == img.Source)
                    {
                        skip = true;
                    }
                }

                if (!skip)
                {
                    item.Images.Add(img);
                }
            }

            return item;
        }

        /// <summary>
        /// Each chunk is scanned in CRLF-separated lines, so a marker and its value must sit on the
        /// same line. Later lines overwrite price, km, location and transmission, while Image and
        /// Url keep the first match.
        /// </summary>
        public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
            var cars = html.Split(new[] { carsSeperatorString }, StringSplitOptions.None);
            var data = "";
            var parsed = 0;
            items.Clear();
            var spaceArray = new string[] { };


            if (html.Contains(noResultsString))
            {
                return null;
            }

            for (int i = 1; i < cars.Length; i++)
            {
                Item item = new Item();
                item.Site = "Toyota";
                item.Catagory = "Dealer";
                var lines = cars[i].Split(new[] { "\r\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    data = line;


                    // With more than four words after alt=", e.g. 2020 A B C D, the first four set
                    // YearInt, Make, Model and Badge. data is then reassigned to the text after
                    // alt=", so the remaining checks on this line see only that part.
                    if (data.Contains(carDescriptionHeader))
                    {
                        var index = 0;
                        index = data.IndexOf(carDescriptionHeader);
                        if (index > 0)
                        {
                            data = data.Substring(index + carDescriptionHeader.Length);

                            spaceArray = data.Split(new[] { " " }, StringSplitOptions.None);

                            if (spaceArray.Length > 4)
                            {
                                parsed = 0;
                                Int32.TryParse(spaceArray[0], out parsed);
                                item.YearInt = parsed;
                                item.Make = spaceArray[1];
                                item.Model = spaceArray[2];
                                item.Badge = spaceArray[3];
                            }
                        }
                    }
                    if (data.Contains(priceString))
                    {
                        Int32.TryParse(CarGetItem(data, priceString).Replace(",", string.Empty), out parsed);
                        item.PriceInt = parsed;
                    }
                    // Both markers must share the line; CarGetItem stops at '<' and drops commas,
                    // so 45,000 km becomes 45000 km and then 45000.
                    if (data.Contains(odometerString) && data.Contains(" km"))
                    {
                        Int32.TryParse(CarGetItem(data, odometerString).Replace(" km", string.Empty), out parsed);
                        item.KmInt = parsed;
                    }

                    // Each line with a comma-and-state pattern overwrites Location, so the last
                    // such line in the chunk decides it.
                    if (GetLocation(data) != null)
                    {
                        item.Location = GetLocation(data);
                    }
                    if (data.Contains(imageString) && item.Image == "")
                    {
                        item.Image = "https://" + imageString + CarGetItem(data, imageString);
                    }
                    item.Source = "sites/toyota.png";
                    if (data.Contains(urlString) && item.Url == "")
                    {
                        item.Url = "https://www.toyota.com.au/used-cars/for-sale/" + CarGetItem(data, urlString);
                    }
                    // Checked on every line, Manual after Auto, so a later match replaces an
                    // earlier one.
                    if (data.Contains(">Auto<"))
                    {
                        item.Transmission = "Automatic";
                    }
                    if (data.Contains(">Manual<"))
                    {
                        item.Transmission = "Manual";
                    }
                }

                // A listing is kept only with a URL and a model other than -, and adding stops
                // once 13 items are held, since the check allows a count of 12 before adding.
                if (item.Url != "" && item.Model != "-" && items.Count <= 12)
                {
                    items.Add(item);
                }

            }

            return items;
        }

        /// <summary>
        /// Returns the static list from the most recent ExtractCarsAsync call, which is empty if
        /// that call found no results or none has run.
        /// </summary>
        public List<Item> GetCarsFound()
        {
            return items;
        }

        /// <summary>
        /// Finds the results header, steps back ten characters, and takes the 100 characters after
        /// the first '&gt;' from there; the count is the text before " search results" with commas
        /// removed, e.g. 1,234 search results gives 1234. The header must lie at least ten
        /// characters into the page and 100 characters must follow that '&gt;', or Substring
        /// throws; other misses give 0.
        /// </summary>
        public static int GetCarFoundCount(string html)
        {
            var index = 0;
            var endIndex = 0;
            var data = "";
            var result = 0;

            if (html.Contains(noResultsString))
            {
                return 0;
            }

            index = html.IndexOf(carCountStartString);

            if (index > 0)
            {
                data = html.Substring(index - 10);

                index = data.IndexOf(">");
                if (index > 0)
                {
                    data = data.Substring(index + 1, 100);
                    endIndex = data.IndexOf(carCountEndString);

                    if (endIndex > 0)
                    {
                        data = data.Substring(0, endIndex);
                        data = data.Replace(",", string.Empty);
                        Int32.TryParse(data, out result);

                        return result;
                    }
                }
            }
            return 0;

        }

        /// <summary>
        /// Builds the results URL with 20 listings per page. Price defaults to 600 to 500000 and
        /// odometer to 0 to 500000; a supplied bound that fails to parse becomes 0. An empty year
        /// minimum becomes 0 and an empty maximum the current year, while a null year stays null
        /// and adds nothing.
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model,
                                                 string badge, string kmMin, string kmMax, string location, string category,
                                                 string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
        {
            var parsed = 0;

            var priceIntMin = 600;
            var priceIntMax = 500000;

            var kmIntMin = 0;
            var kmIntMax = 500000;

            var urlMake = "";
            var urlBody = "";
            var urlSeats = "";

            var itemsPerPage = 20;
            var resultsPage = "";


            // Page 0, the default, omits the page parameter.
            if (page > 0)
            {
                resultsPage = "&page=" + page.ToString();
            }

            // Seats are capped at 7 and used for both seat bounds, e.g. 8 becomes 7; text that
            // does not parse becomes 0.
            if(seats != "" && seats != null)
            {
                parsed = 0;
                Int32.TryParse(seats, out parsed);
                if(parsed > 7)
                {
                    parsed = 7;
                }

                urlSeats = "&seats=" + parsed.ToString();
                seats = parsed.ToString();
            }

            if (body != "" && body != null)
            {
                urlBody = "&body=" + body;
            }


            if (priceMin != "" && priceMin != null)
            {
                parsed = 0;
                priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
                Int32.TryParse(priceMin, out parsed);

                priceIntMin = parsed;
            }

            if (priceMax != "" && priceMax != null)
            {
                parsed = 0;
                priceMax = priceMax.Replace("$", string.Empty).Replace(",",string.Empty);
                Int32.TryParse(priceMax, out parsed);

                priceIntMax = parsed;
            }

            if (kmMin != "" && kmMin != null)
            {
                    parsed = 0;
                    kmMin = kmMin.Replace(",",string.Empty).Replace(" km",string.Empty);
                    Int32.TryParse(kmMin, out parsed);

                kmIntMin = parsed;
            }

            if (kmMax != "" && kmMax != null)
            {
                parsed = 0;
                kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
                Int32.TryParse(kmMax, out parsed);

                kmIntMax = parsed;
            }

            if (yearMax == "" && yearMax != null)
            {
                yearMax = DateTime.Now.Year.ToString();
            }

            if (yearMin == "" && yearMin != null)
            {
                yearMin = "0";
            }

            if (trans != "" && trans != null)
            {
                // Any value containing automatic, ignoring case, becomes auto; other values pass
                // through unchanged.
                if (trans.ToLower().Contains("automatic"))
                {
                    trans = "auto";
                }
            }

            // Only the first four characters of the make are sent, e.g. Abcdef becomes Abcd.
            if(make != "" && make != null)
            {
                if (make.Length >= 4)
                {
                    urlMake = make.Substring(0, 4);
                }
                else
                {
                    urlMake = make;
                }
            }

            // A category containing demo becomes the certified flag; any other non-empty category
            // is dropped.
            if (category != "" && category != null)
            {
                if (category.ToLower().Contains("demo"))
                {
                    category = "&IsToyotaCertified=true";
                }
                else
                {
                    category = "";
                }
            }

            if(keyword != "" && keyword != null)
            {
                keyword = "&keywords=" + keyword;
            }

            var url = "https://www.toyota.com.au/used-cars/for-sale?myLocation=&itemsPerPage=" + itemsPerPage.ToString() +
                  "&sorting=%7CTrue" +
                  category +
                  "&make=" + urlMake +
                  "&model=" + model +
                  "&badge=" + badge +
                  "&series=" +
                  "&location=" + location +
                  "&radius=" +
                  "&price.Minimum=" + priceIntMin.ToString() +
                  "&price.Maximum=" + priceIntMax.ToString() +
                  "&year.Minimum=" + yearMin +
                  "&year.Maximum=" + yearMax +
                  "&odometer.Minimum=" + kmIntMin.ToString() +
                  "&odometer.Maximum=" + kmIntMax.ToString() +
                  "&doors.Minimum=" +
                  "&doors.Maximum=" +
                  "&seats.Minimum=" + seats +
                  "&seats.Maximum=" + seats +
                  "&body=" + body +
                  keyword +
                  "&transmission=" + trans +
                  "&engineSize.Minimum=" +
                  "&engineSize.Maximum=" +
                  "&cylinders.Minimum=" +
                  "&cylinders.Maximum=" +
                  "&fuelType=" +
                  "&driveType=" +
                  resultsPage;
          
            return url;
        }


    }
}
