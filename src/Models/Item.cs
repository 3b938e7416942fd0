/*
 * Holds one listing, keeping each numeric attribute both as display text and as an int in which -1
 * marks an unknown value. The default constructor fills in those -1 values and empty or "-"
 * strings, so Check can compare fields and run its ToLower calls without null checks. The
 * two-argument constructor sets only the image and the site. Check applies a search's filter
 * strings to a listing in a fixed order and returns false at the first rule that fails, after
 * writing the reason to the console. Keyword matching runs against the text built by
 * ToStringEmbedded, so that method decides which fields a keyword can match.
 */
using System;
using System.Collections.Generic;

namespace EvvoDex.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }

        public string Year { get; set; }
        /// <summary>
        /// Parsed form of Year, where -1 means unknown; Check skips both year bounds for such
        /// listings.
        /// </summary>
        public int YearInt { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Badge { get; set; }
        public string Price { get; set; }
        /// <summary>
        /// Parsed form of Price, where -1 means no price; Check handles this apart from known
        /// prices below 600.
        /// </summary>
        public int PriceInt { get; set; }
        public string Site { get; set; }
        public string Source { get; set; }
        public string Km { get; set; }
        /// <summary>
        /// Parsed form of Km, where -1 means an unknown odometer reading, which passes both km
        /// bounds.
        /// </summary>
        public int KmInt { get; set; }
        public string Url { get; set; }

        public string Color { get; set; }
        public string FuelType { get; set; }
        public string Location { get; set; }
        public string Catagory { get; set; }
        public string Transmission { get; set; }
        public string BodyType { get; set; }
        public string FavSource { get; set; }
        public string TimeViewed { get; set; }
        public string TimeFav { get; set; }

        public ItemType Type { get; set; }

        public bool isBusy { get; set; }
        public string Image { get; set; }

        public string Comments { get; set; }

        public List<ImageItem> Images { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Sets all three ints to -1 and most strings to empty or "-", so the sentinel tests and
        /// ToLower comparisons in Check work on a new listing; Images starts as an empty list.
        /// </summary>
        public Item()
        {
            this.Id = "0";
            this.Year = "-1";
            this.YearInt = -1;
            this.Make = "";
            this.Model = "";
            this.Badge = "";
            this.Price = "";
            this.PriceInt = -1;
            this.Source = "";
            this.Km = "";
            this.KmInt = -1;
            this.Url = "";
            this.Location = "-";
            this.Catagory = "";
            this.Transmission = "";
            this.Image = "";
            this.Description = "";
            this.FuelType = "-";
            this.isBusy = false;

            Images = new List<ImageItem>();
        }

        /// <summary>
        /// Only Image and Site are set here; every other property keeps its type default, so the
        /// strings are null and Images is null.
        /// </summary>
        public Item(string image, string site)
        {
            this.Image = image;
            Site = site;
        }

        /// <summary>
        /// Text that Check's keyword filter searches: description, price and site joined by ", ",
        /// then the URL on its own line.
        /// </summary>
        public string ToStringEmbedded()
        {
            return Description + ", " + Price + ", " + Site + "\n" + Url;
        }

        /// <summary>
        /// Returns true only if the listing passes every rule, so only the first failing rule is
        /// reported. An empty filter string turns its rule off. kmMin, kmMax, priceMin and priceMax
        /// must not be null, because Replace is called on them.
        /// </summary>
        public static bool Check(Models.Item car, String yearMin, String yearMax, String make, String model, String badge, String kmMin, String kmMax, string location,
            string category, string seats, string body, string priceMin, string priceMax, string trans, string keyword)
        {
            // TryParse leaves 0 when the text does not parse, so a yearMin of "abc" gives mnY 0
            // and every known year passes the minimum.
            int mnY = 0, mxY = 0, mnO = 0, mxO = 0, mnP = 0, mxP = 0;
            Int32.TryParse(yearMin, out mnY);
            Int32.TryParse(yearMax, out mxY);

            // Removes thousands separators and the unit suffix, so "120,000 km" parses as 120000.
            kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
            Int32.TryParse(kmMin, out mnO);

            kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
            Int32.TryParse(kmMax, out mxO);

            // Removes the currency sign and commas, so "$5,000" parses as 5000.
            priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
            Int32.TryParse(priceMin, out mnP);

            priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
            Int32.TryParse(priceMax, out mxP);

            // A listing with no parsed year whose make and model are both "-" is rejected whatever
            // the filters are.
            if (car.YearInt == -1 && car.Make == "-" && car.Model == "-")
            {
                Console.WriteLine("Rejected because of:bad title");
                return false;
            }

            // Listings with an unknown year (-1) pass the year bounds instead of being rejected.
            if (yearMin != "" && car.YearInt != -1 &&
                car.YearInt < mnY)
            {
                Console.WriteLine("Rejected because of:min year");
                return false;
            }

            if (yearMax != "" && car.YearInt != -1 && car.YearInt > mxY)
            {
                Console.WriteLine("Rejected because of:max year");
                return false;
            }

            if (make != "" && make != null &&
                car.Make.ToLower() != make.ToLower())
            {
                Console.WriteLine("Rejected because of:make");
                return false;
            }

            if (model != "" && model != null &&
                car.Model.ToLower() != model.ToLower())
            {
                Console.WriteLine("Rejected because of:model");
                return false;
            }

            // The badge is not compared for listings whose Site is "Shopforcars".
            if (badge != "" && badge != null && car.Site != "Shopforcars" &&
                car.Badge.ToLower() != badge.ToLower())
            {
                Console.WriteLine("Rejected because of:badge");
                return false;
            }

            if (kmMin != "" && car.KmInt != -1 && car.KmInt < mnO)
            {
                Console.WriteLine("Rejected because of:odometer min");
                return false;
            }

            if (kmMax != "" && car.KmInt != -1 && car.KmInt > mxO)
            {
                Console.WriteLine("Rejected because of:odometer max");
                return false;
            }

            if (location != "" && location != null &&
                car.Location.ToLower() != location.ToLower())
            {
                Console.WriteLine("Rejected because of:location");
                return false;
            }

            if (category != null && category != "" &&
                car.Catagory.ToLower() != category.ToLower())
            {
                Console.WriteLine("Rejected because of:category");
                return false;
            }

            // A known price under 600 is always rejected, even when no price filter is set.
            if (car.PriceInt < 600 && car.PriceInt != -1)
            {
                Console.WriteLine("Rejected because of: price < 600");
                return false;
            }

            // An unpriced listing is rejected only when both price bounds are given and its
            // category is not auction; with just one bound, or as an auction, it passes.
            if (car.PriceInt == -1 && priceMin != "" && priceMax != "" &&
                car.Catagory.ToLower() != "auction")
            {
                Console.WriteLine("Rejected because of: price is specified");
                return false;
            }

            // Prices of -1 skip both bounds, so only listings with a known price are compared
            // here.
            if (priceMin != "" && car.PriceInt != -1 && car.PriceInt < mnP)
            {
                Console.WriteLine("Rejected because of:min price");
                return false;
            }

            if (priceMax != "" && car.PriceInt != -1 && car.PriceInt > mxP)
            {
                Console.WriteLine("Rejected because of:max price");
                return false;
            }

            if (trans != "" && trans != null &&
                car.Transmission.ToLower() != trans.ToLower())
            {
                Console.WriteLine("Rejected because of:transmission");
                return false;
            }

            if (car.Url == "" || car.Url == null)
            {
                Console.WriteLine("Rejected because of:empty url");
                return false;
            }

            if (car.Image == "" || car.Image == null)
            {
                Console.WriteLine("Rejected because of:empty image");
                return false;
            }

            // Image links longer than 300 characters are rejected.
            if (car.Image.Length > 300)
            {
                Console.WriteLine("Rejected because of:empty long image link");
                return false;
            }

            // Keyword terms are separated by '+' and every one must match: "red+auto" needs both
            // "red" and "auto" to appear, ignoring case, in the text from ToStringEmbedded.
            if (keyword != "" && keyword != null)
            {
                String[] arrOfStr = keyword.Split('+');

                foreach (String a in arrOfStr)
                {
                    if (!car.ToStringEmbedded().ToLower().Contains(a.ToLower()))
                    {
                        Console.WriteLine("Rejected because of:does not match keyword");
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
