/*
 * Builds search URLs for one dealer's used-car listings and parses that site's result and ad pages
 * by substring matching. GetCarUrlFromSearch returns "" unless the location is exactly "WA" or "",
 * so searches for other states leave this source out. ExtractCarsAsync cuts the page before its
 * recommendation section, splits the rest into listing chunks and refills the shared static items
 * list, which it clears on each call. ExtractItem adds ad-page details to an item it is given, and
 * GetCarFoundCount reads the page's result total.
 */
using EvvoDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace EvvoDex
{
	class JohnhughesVolkswagenDecoder
	{
		const string carsSeperatorString = "itemCondition";
		const string locationSperatorString = "/suburb-";
		const string locationStartString = "f-location listing_list_detail\">";
		const string catagoryString = "formType\" value=";
		const string makeString = "make\" value=";
		const string modelString = "model\" value=";
		const string yearString = "park/view/";
		const string priceString = "-price\">$";
		const string bodyString = "body='";
		const string colorString = "colour\" value=";
		const string odometerString = "Odometer</td> <td>";
		const string urlString = " href=\"";
		const string urlStartString = "https://www.motorfind.com.au";
		const string imageString = "url(";
		const string titleStartString = "itemprop=\"name\">";
		const string titleEndString = "<";
		const string transString = "item_transimition\">";
		const string carCountString = "<div class=\"result-counter\">\nViewing ";
		const string carCountStartString = " of ";
		const string carCountEndString = " results";
		const string carTrimString = "You might also be interested in";
		const string itemImagesSeprator = "<img src=";
		const string itemTitle = "<title>";
		const string itemKm = "ServiceKilometers\":[";
		const string itemFuel = "fuelType\":\"";
		const string itemTrans = "<th>Transmission Type</th>";
		const string itemPrice = "cc-advert-price\">";
		const string itemComments = "og:description\" content=\"";
		const string itemImageUrl = "https";

		public static List<Item> items = new List<Item>();

		/// <summary>
		/// Skips the one character after keyword, takes the text up to the next quote and then cuts
		/// at '?'. For example, `make" value="VW?x"` gives "VW".
		/// </summary>
		string CarGetItem(string data, string keyword)
		{
			string value = "";
			int startIndex = 0;
			int endIndex = 0;

			startIndex = data.IndexOf(keyword);
			if (startIndex > 0)
			{
				value = data.Substring(startIndex + keyword.Length + 1);
				endIndex = value.IndexOf("\"");
				if (endIndex > 0)
				{
					value = value.Substring(0, endIndex);
				}
			}
			endIndex = value.IndexOf("?");
			if (endIndex > 0)
			{
				value = value.Substring(0, endIndex);
			}
			return value;
		}

		/// <summary>
		/// Takes the text after keyword up to '&lt;' and keeps only its first word. Returns
		/// "UNKNOWN" when '&lt;' is missing or follows the keyword directly.
		/// </summary>
		string CarGetBadge(string data, string keyword)
		{
			string value = "";
			int startIndex = 0;
			int endIndex = 0;

			startIndex = data.IndexOf(keyword);
			if (startIndex > 0)
			{
				value = data.Substring(startIndex + keyword.Length);
				endIndex = value.IndexOf("<");
				if (endIndex > 0)
				{
					value = value.Substring(0, endIndex);
				}
				else
				{
					return "UNKNOWN";
				}
			}
			var words = value.Split(' ');
			if(words.Count() > 1)
			{
				value = words[0];
			}
			return value;
		}

		/// <summary>
		/// Lowercases the whole string and then capitalises the first letter, so "GOLF gti" becomes
		/// "Golf gti".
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
		/// Returns the first state, in array order, that appears after ", ".
		/// </summary>
		string GetLocation(string html)
		{
			var locations = new string[] { "NSW", "VIC", "QLD", "WA", "NT", "SA", "ACT", "TAS" };

			for (int i = 0; i < locations.Length; i++)
			{
				if (html.Contains(", " + locations[i]))
				{
					return locations[i];
				}
			}
			return "";
		}

		static string _quaryUrl = "";
		static bool isFast = false;

		public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model,
			string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin,
			string priceMax, string trans, string seats, string keyword, int page = 0)
		{
			int intTemp = 0;
			int minPrice = 0;
			int maxPrice = 500000;
			int minYear = 1980;
			// With no year filter, the range runs from 1980 to the current year.
			int maxYear = DateTime.Now.Year;
			int minKm = 0;
			int maxKm = 500000;
			string makeParam = "";

			if (location != "WA" && location != "") return "";
			if (priceMin != "" && priceMin != null)
			{
				intTemp = 0;
				priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
				int.TryParse(priceMin, out intTemp);
				minPrice = intTemp;
			}
			if (priceMax != "" && priceMax != null)
			{
				intTemp = 0;
				priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
				int.TryParse(priceMax, out intTemp);
				maxPrice = intTemp;
			}

			if (yearMin != "" && yearMin != null)
			{
				intTemp = 0;
				int.TryParse(yearMin, out intTemp);
				minYear = intTemp;
			}
			if (yearMax != "" && yearMax != null)
			{
				intTemp = 0;
				int.TryParse(yearMax, out intTemp);
				maxYear = intTemp;
			}
			if (kmMin != "" && kmMin != null)
			{
				intTemp = 0;
				kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMin, out intTemp);
				minKm = intTemp;
			}
			if (kmMax != "" && kmMax != null)
			{
				intTemp = 0;
				kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMax, out intTemp);
				maxKm = intTemp;
			}
			// Each later block overrides the one before it, so the filter narrows from make to
			// model to series. Make "VW", model "Golf" and badge "GTI" give
			// "(%7Bmake:VW(model:Golf(series:GTI))%7D),", where %7B and %7D are encoded braces. A
			// keyword replaces all of them.
			if (make != "" && make != null)
			{
				makeParam = "(%7Bmake:" + make + "%7D),";
			}
			if (make != "" && make != null && model != "" && model != null)
			{
				makeParam = "(%7Bmake:" + make + "(model:" + model + ")%7D),";
			}
			if (make != "" && make != null && model != "" && model != null && badge != "" && badge != null)
			{
				makeParam = "(%7Bmake:" + make + "(model:" + model + "(series:" + badge + "))%7D),";
			}
			if (keyword != "" && keyword != null)
			{
				makeParam = "freetext:"+keyword;
			}
			// The price range appears twice, and trans is appended as given.
			return "https://www.johnhughesvolkswagen.com.au/used-volkswagen-victoria-park/list?q="+ makeParam + ",price:" + minPrice.ToString() + "-" + maxPrice.ToString() 
					+ ",year:" + minYear.ToString() + "-" + maxYear.ToString() + ",price:" + minPrice.ToString() 
					+ "-" + maxPrice.ToString() + ",odometer%3A"+ minKm.ToString()+"-"+maxKm.ToString()
					+ ",transmission%3A"+ trans;
		}

		/// <summary>
		/// Finds the "Viewing" counter, then reads the number between " of " and " results", so
		/// "1-12 of 48 results" gives 48. Returns 0 if any marker is missing.
		/// </summary>
		public static int GetCarFoundCount(string html)
		{
			int startIndex = 0;
			int endIndex = 0;
			string value = "";
			int found = 0;

			startIndex = html.IndexOf(carCountString);
			if (startIndex > 0)
			{
				value = html.Substring(startIndex + carCountString.Length);
				startIndex = value.IndexOf(carCountStartString);
				if (startIndex>0)
				{
					value = value.Substring(startIndex + carCountStartString.Length);
					endIndex = value.IndexOf(carCountEndString);
					if (endIndex > 0)
					{
						value = value.Substring(0, endIndex);
						int.TryParse(value, out found);
						return found;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Treats a keyword found at index 0 as missing, because the check is &gt; 0.
		/// </summary>
		static string ExtractKeyword(string data, string keyword, string endKeyword)
		{
			string val = "";
			int startIndex = 0;
			int endIndex = 0;

			startIndex = data.IndexOf(keyword);
			if (startIndex > 0)
			{
				val = data.Substring(startIndex + keyword.Length);
				endIndex = val.IndexOf(endKeyword);
				if (endIndex > 0)
				{
					val = val.Substring(0, endIndex);
					return val;
				}
			}
			return "";
		}

		public static Item ExtractItem(string html, string url, Item itemIn)
		{
			string value = "";
			Item item = itemIn;
			item.Site = "John Hughes";
			// Km keeps the raw text inside the brackets, without converting it to a number.
			value = ExtractKeyword(html, itemKm, "]");
			item.Km = value;
			item.FuelType = ExtractKeyword(html, itemFuel, "\"").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
			item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
			item.Description = ExtractKeyword(html, itemTitle, "<").Replace("Used ", string.Empty).Replace("-", " ");

			var imagesHtml = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
			// Gallery images are read only from split chunk 5 onward. When there are five or fewer
			// chunks, the thumbnail becomes the only image.
			if (imagesHtml.Length <= 5)
			{
				ImageItem newImage = new ImageItem();
				newImage.Source = item.Image;
				item.Images.Add(newImage);
			}
			for (int x = 5; x < imagesHtml.Length; x++)
			{
				ImageItem newImage = new ImageItem();

				newImage.Source = itemImageUrl + ExtractKeyword(imagesHtml[x], itemImageUrl, "\"");

				bool found = false;
				foreach (var image in item.Images)
				{
					if (image.Source == newImage.Source)
					{
						found = true;
					}
				}
				if (!found)
					item.Images.Add(newImage);
			}
			return item;
		}

		public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
		{
			string[] carsSeperatorSplit;
			string[] itemSplit = null;
			string value = "";
			int intValue = 0;

			// Drops everything from the recommendation section onward, so suggested cars are not
			// parsed as results.
			intValue = html.IndexOf(carTrimString);
			if(intValue > 0)
			{
				html = html.Substring(0, intValue);
			}

			carsSeperatorSplit = html.Split(new string[] { carsSeperatorString }, StringSplitOptions.None);
			_quaryUrl = quaryUrl;
			isFast = fast;
			items.Clear();
			for (int i = 1; i < carsSeperatorSplit.Length; i++)
			{
				Item item = new Item();
				item.Site = "JohnHughesVolkswagen";
				item.Catagory = "Dealer";
				value = carsSeperatorSplit[i];
				item.Location = "WA";
				// The year is the text after "park/view/" up to the next '-'. Reusing intValue is
				// harmless, because TryParse writes 0 on failure.
				int.TryParse(ExtractKeyword(value, yearString, "-"), out intValue);
				item.YearInt = intValue;
				int.TryParse(ExtractKeyword(value, priceString, "</h2>").Replace(",", string.Empty), out intValue);
				item.PriceInt = intValue;
				int.TryParse(ExtractKeyword(value, odometerString, " kms").Replace(",", string.Empty).Replace(" ", string.Empty).Replace("\r\n", string.Empty), out intValue);
				item.KmInt = intValue;
				item.Url = ExtractKeyword(value, urlString, "\">");
				item.Image = ExtractKeyword(value, imageString, ");");
				item.Source = "sites/vw.png";
				// The title needs at least three words, and a leading nonzero number is taken as
				// the year. "2018 VW Golf 110TSI" gives make VW, model Golf and badge 110TSI. For
				// "Mercedes" the make is expanded and the next word is skipped.
				itemSplit = ExtractKeyword(value, titleStartString, "<").Split(new string[] { " " }, StringSplitOptions.None);
				if (itemSplit.Length >= 3)
				{
					var tempCount = 0;
					int.TryParse(itemSplit[tempCount], out intValue);
					if (intValue != 0) tempCount++;
					item.Make = itemSplit[tempCount++];
					if (item.Make == "Mercedes")
					{
						item.Make = "Mercedes-Benz";
						tempCount++;
					}
					item.Model = tempCount < itemSplit.Length ? itemSplit[tempCount++] : string.Empty;
					item.Badge = tempCount < itemSplit.Length ? itemSplit[tempCount++] : string.Empty;
				}
				// "Automatic" is checked first, so a chunk that contains both words is recorded as
				// automatic.
				if(value.Contains("Automatic"))
				{
					item.Transmission = "Automatic";
				}
				else if(value.Contains("Manual"))
				{
					item.Transmission = "Manual";
				}
				item.Id = "-1";

				// Listings whose badge or model is longer than 20 characters are dropped.
				if ((item.Badge.Length > 20) || item.Model.Length > 20)
				{
					continue;
				}
				// The count is checked before each add, so at most 13 listings are kept.
				if (items.Count <= 12)
				{
					items.Add(item);
				}
			}
			return items;
		}
	}
}
