/*
 * Turns listing HTML from a bike classifieds site into Item objects, and builds that site's
 * range-based search query URL. ExtractCarsAsync splits the page on the listing-card class and
 * pulls each field with ExtractKeyword, the helper that returns the text between a start marker
 * and the next end marker. Results go into the static items list, which each call clears and
 * refills, so every instance shares it. GetCarUrlFromSearch composes the query from fixed default
 * ranges, optional filters and the CatagoryAdapter and SateToCarSalesState segments.
 */
using System;
using System.Collections.Generic;
using EvvoDex.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using static EvvoDex.Globals;

namespace EvvoDex
{
    internal class BikeSalesDecoder
    {
		/// <summary>
		/// Returns the text after keyword plus one more character up to the next quote, then cuts
		/// at any '?'. For example, `model" value="MT-07"` gives "MT-07". A keyword at index 0
		/// counts as not found, and the result is then "".
		/// </summary>
		private string CarGetItem(string data, string keyword)
		{
			string value = "";
			var startPos = 0;
			var endPos = 0;

			startPos = data.IndexOf(keyword);
			if (startPos > 0)
			{
				value = data.Substring(startPos + keyword.Length + 1);
				endPos = value.IndexOf("\"");
				if (endPos > 0) 
				{
					value = value.Substring(0, endPos);
				}
			}
			endPos = value.IndexOf("?");
			if (endPos > 0)
			{
				value = value.Substring(0, endPos);
			}

			return value;
		}

		/// <summary>
		/// Keeps the first word of the text between keyword and the next '&lt;'. It gives "UNKNOWN"
		/// when that '&lt;' is missing or directly follows the keyword, and "" when the keyword is
		/// missing.
		/// </summary>
		private string CarGetBadge(string data, string keyword)
		{
			string value = "";
			var startPos = 0;
			var endPos = 0;

			startPos = data.IndexOf(keyword);
			if (startPos > 0)
			{
				value = data.Substring(startPos + keyword.Length);
				endPos = value.IndexOf("<");
				if (endPos > 0)
				{
					value = value.Substring(0, endPos);
				}
				else
				{
					return "UNKNOWN";
				}

			}
			string[] result = value.Split(' ');

			if (result.Count() > 1)
			{
				value = result[0];
			}

			return value;
		}

		/// <summary>
		/// "hONDA" becomes "Honda": the whole string is lower-cased first, then only the first
		/// character is upper-cased.
		/// </summary>
		public string FirstLetterToUpper(string s)
		{
			// Check for empty string.
			if (string.IsNullOrEmpty(s))
			{
				return string.Empty;
			}
			// Return char and concat substring.
			s = s.ToLower();
			char[] c = s.ToCharArray();
			c[0] = char.ToUpper(c[0]);
			return (new string(c));
		}

		/// <summary>
		/// Each listing starts with a card element carrying this class, so splitting on it gives
		/// one piece of HTML per listing after the first piece.
		/// </summary>
		const string carsSeperatorString = "class=\"listing-item card showcase";
        const string locationSperatorString = "/suburb-";

        const string locationStartString = "seller-location d-flex\">";

        const string catagoryString = "formType\" value=";

		const string makeString = "make\" value=";
		const string modelString = "model\" value=";
		const string yearString = "year='";
		const string priceString = "sv-price\">$";
		const string bodyString = "Category\">";
		const string colorString = "colour\" value=";

		const string odometerString = "Odometer\">";
		const string urlString = " href=\"";
		const string urlStartString = "https://www.bikesales.com.au";
		const string imageString = "src=\"";
		const string titleStartString = "sv-title\">";
		const string titleEndString = "<";
		const string transString = "transmission\" value=";

		const string carCountString = "<div class=\"result-counter\">\nViewing ";
		const string carCountStartString = " of ";
		const string carCountEndString = " results";

		/// <summary>
		/// Returns the first abbreviation, in array order, that appears as a complete element text
		/// such as "&gt;NSW&lt;".
		/// </summary>
		private string GetLocation(string html)
		{
			string[] states = new string[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };
			int x;
			for (x = 0; x < states.Length; x++)
			{
				if (html.Contains(">" + states[x] + "<"))
				{
					return (states[x]);
				}
			}
			return ("");
		}
        /// <summary>
        /// Builds a query of year, price and odometer ranges, then the keyword, category, state,
        /// gear type and make segments, closed by ".)". Any bound that is given but fails to parse
        /// becomes 0, because TryParse writes 0 on failure. For example, yearMin "2015", make
        /// "Yamaha" and model "MT-07" give Year.range(2015..next year), Price.range(0..500000),
        /// Odometer.range(0..500000), then "._.CarAll.keyword(MT-07)._.Make.Yamaha.)".
        /// </summary>
        public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, 
			string badge, string kmMin, string kmMax, string location, string category, string body, 
			string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
		{
			string keywordResult = "";
			int minPrice = 0;
			int maxPrice = 500000;
			int minOdo = 0;
			int maxOdo = 500000;
			int minYear = 1960;
			// next year's models are sold from late this year
			int maxYear = DateTime.Now.Year + 1;
			string transResult = "";
			string idResult = "";
			string endResult = ".)";

			int num;
			if (yearMin != "" && yearMin != default(string))
			{
				int.TryParse(yearMin, out minYear);
			}
			if (yearMax != "" && yearMax != default(string))
			{
				int.TryParse(yearMax, out maxYear);
			}
			// Dollar signs and commas are removed before parsing, so "$12,500" gives 12500.
			if (priceMin != "" && priceMin != default(string))
			{
				num = 0;
				priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
				int.TryParse(priceMin, out num);
				minPrice = num;
			}
			if (priceMax != "" && priceMax != default(string))
			{
				num = 0;
				priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
				int.TryParse(priceMax, out num);
				maxPrice = num;
			}
			// Commas and a trailing " km" are removed, so "20,000 km" gives 20000.
			if (kmMin != "" && kmMin != default(string))
			{
				num = 0;
				kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMin, out num);
				minOdo = num;
			}
			if (kmMax != "" && kmMax != default(string))
			{
				num = 0;
				kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMax, out num);
				maxOdo = num;
			}

			if (trans != "" && trans != default(string))
			{
				transResult = "._.GenericGearType." + trans;
			}
			if (keyword != "" && keyword != default(string))
			{
				keywordResult = "._.CarAll.keyword(" + keyword + ")";
			}
			if (make != "" && make != default(string))
			{
				idResult = "._.Make." + make;
				endResult = ".)";
			}

			// With both make and model given, the model replaces any free-text keyword. With a
			// badge as well, the keyword becomes "model badge". The free keyword is therefore used
			// only when no model is given.
			if (make != "" && make != default(string) && model != "" && model != default(string))
			{
				idResult = "._.Make." + make;
				endResult = ".)";
				keywordResult = "._.CarAll.keyword(" + model + ")";
			}

			if (make != "" && make != default(string) && model != "" && model != default(string)  && badge != "" && badge != default(string))
			{
				idResult = "._.Make." + make;
				endResult = ".)";
				keywordResult = "._.CarAll.keyword(" + model + " " + badge + ")";
			}

			return "https://www.bikesales.com.au/bikes/?q=(And.Year.range(" + minYear.ToString() + ".." 
						+ maxYear.ToString() + ")._.Price.range(" + minPrice.ToString() + ".." + maxPrice.ToString() + ")._.Odometer.range(" 
						+ minOdo.ToString() + ".." + maxOdo.ToString() + ")" + keywordResult + CatagoryAdapter(category)
						+ SateToCarSalesState(location) + transResult + idResult + endResult;
		}

		/// <summary>
		/// Lower-cases the choice and maps it to a seller-type or condition segment. "auction" and
		/// unlisted values add nothing.
		/// </summary>
		private static string CatagoryAdapter(string condition)
		{
			switch (condition.ToLower())
			{
			case "auction":
				return "";
			case "private":
				return "._.SellerType.Private";
			case "dealer":
				return "._.SellerType.Dealer";
			case "new":
				return "._.Condition.New";
			case "demo":
				return "._.Condition.Demo+and+Near+New";
		}
			return "";
		}

		/// <summary>
		/// The match is case-sensitive on the upper-case abbreviation. Any other value adds no
		/// state filter.
		/// </summary>
		private static string SateToCarSalesState(string state)
		{
			switch (state)
			{
				case "NSW":
					return "._.State.new+south+wales";
				case "VIC":
					return "._.State.victoria";
				case "QLD":
					return "._.State.queensland";
				case "WA":
					return "._.State.western+australia";
				case "NT":
					return "._.State.northern+territory";
				case "SA":
					return "._.State.south+australia";
				case "ACT":
					return "._.State.act";
				case "TAS":
					return "._.State.tasmania";

			}
			return "";
		}

		/// <summary>
		/// For "Viewing 1 - 12 of 345 results" this returns 345. It returns 0 when a marker is
		/// missing or the text between " of " and " results" does not parse.
		/// </summary>
		public static int GetCarFoundCount(string html)
		{
			int startPos = 0;
			int endPos = 0;
			string value = "";
			int result = 0;

			startPos = html.IndexOf(carCountString);

			if (startPos > 0)
			{
				value = html.Substring(startPos + carCountString.Length);
				startPos = value.IndexOf(carCountStartString);
				if (startPos > 0)
				{
					value = value.Substring(startPos + carCountStartString.Length);
					endPos = value.IndexOf(carCountEndString);
					if (endPos > 0)
					{
						value = value.Substring(0, endPos);

						int.TryParse(value, out result);
						return (result);
					}
				}
			}
			return (0);
		}
		/// <summary>
		/// Gives the text between keyword and the next endKeyword. It gives "" if keyword is at
		/// index 0 or absent, or if endKeyword is absent or immediately follows keyword.
		/// </summary>
		private string ExtractKeyword(string data, string keyword, string endKeyword)
		{
			string value = "";
			var startPos = 0;
			var endPos = 0;

			startPos = data.IndexOf(keyword);
			if (startPos > 0)
			{
				value = data.Substring(startPos + keyword.Length);
				endPos = value.IndexOf(endKeyword);
				if (endPos > 0)
				{
					value = value.Substring(0, endPos);
					return (value);
				}
			}
			return ("");
		}
		/// <summary>
		/// Pairs states with suburbs from "/suburb-" link pieces that split into at least four '-'
		/// parts. The state is the upper-cased part 0, and the suburb is the text in part 1 between
		/// "&gt; " and " (". It returns the state of the first suburb equal to suburbSearch,
		/// ignoring case, or "" if none matches.
		/// </summary>
		public string GetState(string html, string suburbSearch)
		{
			string foundSuburb = "";

			string[] suburbs = html.Split(new string[] { locationSperatorString }, StringSplitOptions.None);

			var states = new List<string>();
			var suburbList = new List<string>();
			int i = 0;

			for (i = 1; i < suburbs.Length; i++)
			{
				string[] suburbParts = suburbs[i].Split(new string[] { "-" }, StringSplitOptions.None);

				if (suburbParts.Length > 3)
				{
					states.Add(suburbParts[0].ToUpper());
					foundSuburb = ExtractKeyword(suburbParts[1], "> ", " (");
					suburbList.Add(foundSuburb);
				}
			}
			i = 0;
			foreach (string suburb in suburbList)
			{
				if (suburb.ToLower() == suburbSearch.ToLower())
				{
					return (states.ElementAt(i));
				}
				i++;
			}

			return ("");
		}
		//This is the start. This is given an HTML string
		private static bool isFast = false;
        private static string _quaryUrl = "";
		public static List<Item> items = new List<Item>();
		/// <summary>
		/// Clears and refills the shared static list, keeping at most 13 listings, and returns that
		/// list object. The last split piece is never parsed.
		/// </summary>
		public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
        {
			string[] values = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
			string[] titleWords = null;
			// walk through the data adding all the cars to the list

			items.Clear();
			_quaryUrl = quaryUrl;
			isFast = fast;

			if (values.Length != 0)
			{

				for (int i = 1; i < values.Length - 1; i++)
				{
					//this loop starts at element 1 becuase anything less is not a product

					var item = new Item();
					item.Site = "BikeSales";
					string chunk = values[i];
					// The location is the text of the seller-location element up to the next tag.
					item.Location = ExtractKeyword(chunk, locationStartString, "<");
					int number;
					// Price and odometer are both read up to the next space. Commas (and '*' for
					// the price) are removed before parsing, and a failed parse leaves 0.
					int.TryParse(ExtractKeyword(chunk, priceString, " ").Replace("*", string.Empty).Replace(",", string.Empty), out number);
					item.PriceInt = number;
					int.TryParse(ExtractKeyword(chunk, odometerString, " ").Replace(",", string.Empty), out number);
					item.KmInt = number;
					item.BodyType = ExtractKeyword(chunk, bodyString, "<");
					// The href is relative, so the site root is prefixed. The href and the image
					// source are both cut at '?' to drop query strings.
					item.Url = urlStartString + ExtractKeyword(chunk, urlString, "?");
					item.Image = ExtractKeyword(chunk, imageString, "?");
					item.Source = "https://pbs.twimg.com/profile_images/1067568718694166529/gcUE2TJm.jpg";
					// A numeric first word is taken as the year and skipped, so "2019 Yamaha MT-07
					// LAMS" gives year 2019, make Yamaha, model MT-07 and badge LAMS. A
					// non-numeric first word parses to 0 and becomes the make.
					titleWords = ExtractKeyword(chunk, titleStartString, "<").Split(' ');
					if (titleWords.Length >= 3)
					{
						int x = 0;
						int.TryParse(titleWords[x], out number);
						if (number != 0)
						{
							x++;
							item.YearInt = number;
						}
						item.Make = titleWords[x++];
						item.Model = titleWords[x++];
						// The badge is set only when the title has exactly four words, so a
						// three-word title with a year, or a five-word title, gets no badge.
						if (titleWords.Length == 4)
						{
							item.Badge = titleWords[x++];
						}
					}

					// A listing with an over-long badge or model is skipped, and the listings
					// after it are still parsed.
					if (item.Badge.Length > 20 || item.Model.Length > 20)
					{
						continue;
					}

					if (items.Count <= 12)
					{
						items.Add(item);
					}
				}
			}
			return (items);
		}
    }
}
