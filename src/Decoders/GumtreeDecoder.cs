/*
 * Turns a classifieds site's search form into result URLs, then pulls car listings out of the
 * returned search and ad pages by plain substring matching on HTML and embedded JSON text.
 * GetCarUrlFromSearch stores the requested location and badge in static fields, and
 * ExtractCarsAsync later stamps that location onto every listing it builds, so a URL must be built
 * before its results are parsed. ExtractCarsAsync clears the shared static items list and
 * ExtractCarAsync appends to it, so all instances read and write one list. ExtractItem adds detail
 * from a single ad page to an item it is given, and GetCarFoundCount reads the total hit count.
 */
using EvvoDex.Models;
using EvvoDex.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvvoDex
{
	class GumtreeDecoder
	{
		/// <summary>
		/// Marker between attribute blocks on an ad page; ExtractCarAsync finds a label in one
		/// block and reads its value from the next block.
		/// </summary>
		string carSplit = "vip-ad-attributes__";
		/// <summary>
		/// Marker that splits a results page into one chunk per listing; both ExtractLinks and
		/// ExtractCarsAsync skip the text before the first marker.
		/// </summary>
		string carsSplit = "locationState";
		string lineLeftTrim = "</span></span></button></a><a href=\"";
		string urlString = "icon-star\">";
		string yearString = "alt=";


		string carMakeLine = ">Make<";
		string carModeLine = ">Model<";
		string BadgeLine = ">Variant<";
		string carBodyTypeLine = ">Body Type<";
		string carYearLine = ">Year<";
		string carKilometersLine = ">Kilometres<";
		string carTransmissionLine = ">Transmission<";
		string carFuelLine = ">Fuel Type<";
		string sellerTypeLine = ">Seller Type<";
		string priceLine = "title__price\"><span class=\"user-ad-price__price\">";
		string imageLine = "https://i.ebayimg.com";
		const int noImagesOffset = 6;
		string imageNotLine = "null.jpg";
		string imageExtention1 = ".JPG";
		string imageExtention2 = ".PNG";
		string privateUrlSring = "forsaleby-ownr";
		string dealerUrlString = "forsaleby-delr";
		string carsPrices = "class=\"user-ad-price__price\">$";
		string carsTitle = " aria-label=\"";
		string carsUrlEnd = "\" id=";
		string carsUrlBase = "https://www.gumtree.com.au/s-ad/";

		string carsKm = "carmileageinkms\",\"name\":\"";
		string carKmEndKeyword = " km";
		string carTransKeyword = "cartransmission\",\"name\":\"";
		string carTitleKeyword = "ariaLabel\":\"";
		const string carCountStartString = "numberFound\":";
		string carPrice = "Price: $";
		string carUrl = "url\":\"";
		string carImageStart = "mainImageUrl\":\"";

		string carIsWanted = "iswanted\":true";
		string carIsSwape = "isswaptrade\":true";
		string carIsByDealer = "isPostedByCarDealer\":true";

		const string itemImagesSeprator = "xlarge\":\"";
		const string itemTitle = "<title>";
		const string itemKm = "carmileageinkms\":\"";
		const string itemFuel = "Fuel Type\",\"name\":\"";
		const string itemTrans = "cartransmission\",\"name\":\"";
		const string itemPrice = "cc-advert-price\">";
		const string itemComments = "description\" content=\"";
		const string itemImageUrl = "https";
		string carCarbody = "carbodytype\",\"name\":\"";

		/// <summary>
		/// Set by GetCarUrlFromSearch and copied into each listing by ExtractCarsAsync.
		/// </summary>
		static string locationRequsted = "";
		public static string badgeSearch = "";

		/// <summary>
		/// Shared by every instance and by the static methods; ExtractCarsAsync clears it, while
		/// ExtractCarAsync only appends to it.
		/// </summary>
		public static List<Item> items = new List<Item>();
		static List<string> links = new List<string>();

		static string quaryUrl = "";
		static bool isFast = false;

		/// <summary>
		/// Accepts an item only when make and model are both non-empty and at most 15 characters
		/// long, so a 16-character model is rejected.
		/// </summary>
		bool CheckCar(EvvoDex.Models.Item item)
		{
			if (item.Make == "" || item.Make == null || item.Model == "" || item.Model == null) return false;
			if ((item.Model.Length > 15) || (item.Make.Length > 15)) return false;
			return true;
		}

		/// <summary>
		/// Returns "" for input longer than 15 characters; otherwise returns the trimmed text
		/// before the first '&lt;', e.g. "Manual&lt;/td&gt;" gives "Manual". When '&lt;' is absent
		/// or is the first character, the input comes back untrimmed.
		/// </summary>
		string TrimString(string line)
		{
			line.Replace(" ", string.Empty);
			var index = line.IndexOf("<");
			if (line.Length > 15)
				return "";
			if (index > 0 && index < line.Length)
				return line.Substring(0, index).Trim();
			return line;
		}

		/// <summary>
		/// Matches case-insensitively and returns the first hit in the order amt, manual,
		/// automatic, as a lowercase word, or null when none matches.
		/// </summary>
		string ExtractTransmission(string line)
		{
			var transTypes = new string[] { "amt", "manual", "automatic" };
			for (int i = 0; i < transTypes.Length; i++)
			{
				if (line.ToLower().Contains(transTypes[i]))
				{
					return transTypes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Tests the years 1920 through 2018 in ascending order, so the lowest year found wins:
		/// "2015 ... 1999" returns 1999. Returns 0 when no year in that range appears.
		/// </summary>
		int ContainsYear(string line)
		{
			for (int y = 1920; y < 2019; y++)
			{
				if (line.Contains(y.ToString()))
				{
					return y;
				}
			}
			return 0;
		}

		/// <summary>
		/// Stores the query URL and fast flag in static fields, then collects one ad URL per
		/// listing chunk that has an "alt=" token after its first token. It returns the static
		/// links list itself, which the next call clears.
		/// </summary>
		public List<string> ExtractLinks(string html, string fileName, string location, string quarlUrl, bool fast)
		{
			var lines = html.Split(new string[] { carsSplit }, StringSplitOptions.None);
			var gumTreeUrl = "";
			var found = false;

			quaryUrl = quarlUrl;
			isFast = fast;
			links.Clear();

			for (int i = 1; i < lines.Length; i++)
			{
				var lineBits = lines[i].Replace(lineLeftTrim, string.Empty).Split(' ');

				for (int x = 1; x < lineBits.Length; x++)
				{
					found = false;
					if (lineBits[x].Contains(yearString))
					{
						// The chunk's first token, minus the star-icon prefix and any surrounding
						// backslashes or quotes, is taken as the ad path.
						gumTreeUrl = "https://www.gumtree.com.au/s-ad/" + lineBits[0].Replace(urlString, string.Empty).Trim('\\', '"');

						// A linear scan keeps the list free of duplicates, because a chunk with
						// several "alt=" tokens produces the same URL each time.
						for (int z = 0; z < links.Count; z++)
							if (links[z] == gumTreeUrl)
							{
								found = true;
								break;
							}
						if (!found)
							links.Add(gumTreeUrl);
					}
				}
			}
			Console.WriteLine("Car links found on GumTree:" + links.Count.ToString() + "=====================================================================");
			return links;
		}

		/// <summary>
		/// Returns the text between the first '&gt;' and the first '&lt;', e.g.
		/// `"&gt;Toyota&lt;/span` gives "Toyota". Returns "" when '&gt;' is missing.
		/// </summary>
		string ExtractStringValue(string data)
		{
			var startPos = 0;
			var endPos = 0;
			string value = "";

			startPos = data.IndexOf('>') + 1;
			endPos = data.IndexOf('<');
			if (startPos > 0 && endPos > 0)
			{
				value = data.Substring(startPos, endPos - startPos);
			}
			return value;
		}

		/// <summary>
		/// Reads the text after the price marker up to the next '&lt;' and strips '$' and ',', so
		/// "$12,500&lt;" gives "12500". A marker at index 0 is treated the same as a missing one.
		/// </summary>
		string ExtractStringValuePrice(string data)
		{
			var startPos = 0;
			var endPos = 0;
			string value = "";

			startPos = data.IndexOf(priceLine);
			if (startPos > 0)
			{
				string keep = data.Substring(startPos + priceLine.Length);
				endPos = keep.IndexOf('<');
				if (endPos > 0)
				{
					value = keep.Substring(0, endPos).Replace("$", string.Empty).Replace(",", string.Empty);
				}
			}

			return value;
		}

		/// <summary>
		/// Works the same way as ExtractStringValuePrice, but with a marker chosen by the caller.
		/// </summary>
		string ExtractStringValuePrices(string data, string keyword)
		{
			var startPos = 0;
			var endPos = 0;
			string value = "";

			startPos = data.IndexOf(keyword);
			if (startPos > 0)
			{
				string keep = data.Substring(startPos + keyword.Length);
				endPos = keep.IndexOf('<');
				if (endPos > 0)
				{
					value = keep.Substring(0, endPos).Replace("$", string.Empty).Replace(",", string.Empty);
				}
			}

			return value;
		}

		/// <summary>
		/// Takes the image URL from the image-host prefix up to and including the first ".JPG", or
		/// else the first ".PNG". The match is case-sensitive, so lowercase extensions give "".
		/// </summary>
		string ExtractStringValueImage(string data)
		{
			var startPos = 0;
			var endPos = 0;
			string value = "";
			string r = "";

			startPos = data.IndexOf(imageLine);
			r = data.Substring(startPos);
			endPos = r.IndexOf(imageExtention1);
			if (endPos > 0)
			{
				value = r.Substring(0, endPos) + imageExtention1;
			}
			else
			{
				endPos = r.IndexOf(imageExtention2);
				if (endPos > 0)
				{
					value = r.Substring(0, endPos) + imageExtention2;
				}
			}
			return value;
		}

		/// <summary>
		/// Returns the text between the first occurrence of keyword and the next endKeyword after
		/// it, e.g. keyword `url":"` and end `"` on `url":"/s-ad/x/1"` give "/s-ad/x/1". Returns ""
		/// when either is missing or the end follows the keyword directly.
		/// </summary>
		static string ExtractKeyword(string data, string keyword, string endKeyword)
		{
			string val = "";
			int startIndex = 0;
			int endIndex = 0;

			startIndex = data.IndexOf(keyword);
			if (startIndex >= 0)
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

		/// <summary>
		/// Fills in the item that was passed in and returns that same object.
		/// </summary>
		public static Item ExtractItem(string html, string url, Item itemIn)
		{
			Item item = itemIn;
			item.Site = "Gumtree";
			item.Km = ExtractKeyword(html, itemKm, "\"");
			item.FuelType = ExtractKeyword(html, itemFuel, "\"").Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("<td>", string.Empty);
			item.Transmission = ExtractKeyword(html, itemTrans, "\"").Replace("\n", string.Empty).Replace("<td>", string.Empty);
			item.Comments = ExtractKeyword(html, itemComments, "\"").Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("<br/>", string.Empty).Replace("<ol><li>", string.Empty).Replace("</li></ol>", string.Empty);
			// The page title is cut at its first '|', "Used " is dropped and hyphens become
			// spaces.
			item.Description = ExtractKeyword(html, itemTitle, "|").Replace("Used ", string.Empty).Replace("-", " ");

			var imagesHtml = html.Split(new string[] { itemImagesSeprator }, StringSplitOptions.None);
			// With no gallery marker, the listing thumbnail becomes the only image.
			if (imagesHtml.Length == 1)
			{
				ImageItem newImage = new ImageItem();
				newImage.Source = item.Image;
				item.Images.Add(newImage);
			}
			for (int x = 1; x < imagesHtml.Length; x++)
			{
				ImageItem newImage = new ImageItem();

				// Rebuilds each gallery URL as "https" plus the text from the chunk's first
				// "https" up to the next quote.
				newImage.Source = itemImageUrl + ExtractKeyword(imagesHtml[x], itemImageUrl, "\"");

				// Skips a source that is already present, including images the item held before
				// this call.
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


		/// <summary>
		/// Runs synchronously. It builds one Item per listing chunk, skipping "wanted" and
		/// swap/trade ads, and returns the cleared-and-refilled static list.
		/// </summary>
		public List<Item> ExtractCarsAsync(string html, string fileName, string _location, string quaryUrl, bool fast = false)
		{
			// The local array shadows the marker field, so the field has to be reached through
			// this.
			var carsSplit = html.Split(new string[] { this.carsSplit }, StringSplitOptions.None);
			var value = "";
			var number = 0;

			items.Clear();
			for (int i = 1; i < carsSplit.Count(); i++)
			{
				// The lowercase copy is used only for the wanted and swap flags, whose keys are
				// lowercase; other keys such as ariaLabel are mixed case and are searched in the
				// original chunk.
				var line = carsSplit[i].ToLower();

				if (!line.Contains(carIsWanted) && !line.Contains(carIsSwape))
				{
					var item = new Item();
					item.Location = locationRequsted;
					item.Site = "GumTree";

					if (carsSplit[i].Contains(carTitleKeyword))
					{
						// The title runs up to the first '.' and needs at least four words. A
						// leading nonzero number is taken as the year and shifts the other fields:
						// "2015 Toyota Corolla Ascent" gives year 2015, make Toyota, model Corolla
						// and badge Ascent.
						value = ExtractKeyword(carsSplit[i], carTitleKeyword, ".");
						var title = value.Split(new string[] { " " }, StringSplitOptions.None);
						if (title.Length >= 4)
						{
							int.TryParse(title[0], out number);
							var x = 0;
							if (number != 0)
							{
								item.YearInt = number;
								x++;
							}
							item.Make = title[x++];
							item.Model = title[x++];
							item.Badge = title[x++];
						}
					}

					if (carsSplit[i].Contains(carUrl) && item.Url == "")
					{
						value = ExtractKeyword(carsSplit[i], carUrl, "\"");
						// The extracted path is relative, so the site host is put in front of it.
						item.Url = "https://www.gumtree.com.au" + value;
						if (carsSplit[i].Contains(carIsByDealer))
						{
							item.Catagory = "Dealer";
						}
						else
						{
							item.Catagory = "Private";
						}
						if (carsSplit[i].Contains(carCarbody))
						{
							item.BodyType = ExtractKeyword(carsSplit[i], carCarbody, "\"}");
						}
					}

					if (carsSplit[i].Contains(carImageStart) && item.Image == "")
					{
						value = ExtractKeyword(carsSplit[i], carImageStart, "\",");
						item.Image = value;
					}
					item.Source = "sites/gumtree.png";
					if (carsSplit[i].Contains(carPrice) && item.PriceInt == -1)
					{
						// The price runs to the next space with commas removed, so "Price: $12,990
						// " gives 12990. Text that does not parse gives 0, because TryParse writes
						// 0 on failure.
						value = ExtractKeyword(carsSplit[i], carPrice, " ").Replace(",", string.Empty);
						int.TryParse(value, out number);
						item.PriceInt = number;
					}

					if (carsSplit[i].Contains(carsKm) && item.KmInt == -1)
					{
						value = ExtractKeyword(carsSplit[i], carsKm, carKmEndKeyword);
						int.TryParse(value, out number);
						item.KmInt = number;
					}

					if (carsSplit[i].Contains(carTransKeyword) && item.Transmission == "")
					{
						// Any value that contains "Auto" counts as Automatic, and every other
						// value counts as Manual.
						value = ExtractKeyword(carsSplit[i], carTransKeyword, "\"}]");
						if (value.Contains("Auto"))
						{
							item.Transmission = "Automatic";
						}
						else
						{
							item.Transmission = "Manual";
						}
					}
					// The count is checked before each add, so the list holds at most 13 items.
					if (items.Count <= 12)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}

		/// <summary>
		/// Missing filters fall back to price 600–500000, km 0–500000 and years 0–2020. A non-empty
		/// keyword skips every other filter and returns a plain keyword search. With no filters at
		/// all, the result is
		/// ".../s-cars-vans-utes/carmileageinkms-0__500000//caryear-0__2020//c18320?price=600.00__500000.00&amp;sort=price_asc".
		/// </summary>
		public static string GetCarUrlFromSearch(string yearMin, string yearMax, string make, string model, string badge, string kmMin, string kmMax, string location, string category, string body, string priceMin, string priceMax, string trans, string seats, string keyword, int page = 0)
		{
			string makeString = "";
			string badgeString = "";
			int number = 0;
			int priceMinInt = 600;
			int priceMaxInt = 500000;
			int kmMinInt = 0;
			int kmMaxInt = 500000;
			string aux = "";
			string gearBoxString = "";
			string seatsString = "";
			string pageString = "";
			if (location != "" && location != null) locationRequsted = location;
			else locationRequsted = "";
			// Pages 0 and 1 both produce no page segment, and page 3 adds "page-3/".
			if (page > 1)
				pageString = "page-" + page.ToString() + "/";
			badgeSearch = badge;
			if (priceMin != "" && priceMin != null)
			{
				number = 0;
				priceMin = priceMin.Replace("$", string.Empty).Replace(",", string.Empty);
				// A value that does not parse gives 0, not the default.
				int.TryParse(priceMin, out number);
				priceMinInt = number;
			}
			if (priceMax != "" && priceMax != null)
			{
				number = 0;
				priceMax = priceMax.Replace("$", string.Empty).Replace(",", string.Empty);
				int.TryParse(priceMax, out number);
				priceMaxInt = number;
			}
			if (kmMin != "" && kmMin != null)
			{
				number = 0;
				kmMin = kmMin.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMin, out number);
				kmMinInt = number;
			}
			if (kmMax != "" && kmMax != null)
			{
				number = 0;
				kmMax = kmMax.Replace(",", string.Empty).Replace(" km", string.Empty);
				int.TryParse(kmMax, out number);
				kmMaxInt = number;
			}
			if (yearMax == "" && yearMax != null) yearMax = "2020";
			if (yearMin == "" && yearMin != null) yearMin = "0";
			if (make != "" && make != null)
			{
				// Multi-word makes are reduced to the site's slugs, so any make containing
				// "mercedes" becomes "mercedes".
				if (make.ToLower().Contains("mercedes")) make = "mercedes";
				if (make.ToLower().Contains("alfa")) make = "alfaromeo";
				if (make.ToLower().Contains("great")) make = "greatwall";
				if (make.ToLower().Contains("rolls")) make = "rollsroyce";
				// A BMW model that starts with a digit is cut down to that digit, so "320i"
				// becomes "3".
				if ((make.ToLower() == "bmw") && (model != "") && (model != null))
				{
					if ((model[0] >= '0' && model[0] <= '9'))
					{
						model = model[0].ToString();
					}
				}
				makeString = "carmake-" + make + "/";
			}
			// Uses the already normalised make with hyphens removed from the model, so Alfa Romeo
			// "Giulia-Q" gives "carmodel-alfaromeo_GiuliaQ/".
			if (model != "" && model != null && make != "" && make != null)
			{
				model = model.Replace("-", string.Empty);
				model = "carmodel-" + make + "_" + model + "/";
			}

			// A badge adds its own path segment and puts "k0" in front of the location key.
			if (badge != null && badge != "")
			{
				badgeString = badge + "/";
				aux = "k0";
			}
			// Every value other than "automatic" (case-insensitive) is treated as manual.
			if (trans != "" && trans != null)
			{
				if (trans.ToLower() == "automatic")
				{
					trans = "cartransmission-a/";
				}
				else
				{
					trans = "cartransmission-m/";
				}
			}
			if (seats != "" && seats != null)
			{
				seatsString = seats + "+seats/";
			}
			if (keyword != "" && keyword != null)
			{
				return "https://www.gumtree.com.au/s-" + keyword + "/k0";
			}
			var url = "https://www.gumtree.com.au/s-cars-vans-utes/"+ seatsString + keyword + badgeString + gearBoxString
					+ TypeToGumTree(category) + BodyToGumTree(body) + makeString + "carmileageinkms-"
					+ kmMinInt.ToString() + "__" + kmMaxInt.ToString() + "/" + model + trans + "/caryear-"
					+ yearMin + "__" + yearMax + "/"
					+ pageString
					+ SateToGumtreeKey(location, aux)
					+ "?price=" + priceMinInt.ToString()
					+ ".00__" + priceMaxInt.ToString() + ".00&"
					+ "sort=price_asc";
			return url;
		}

		/// <summary>
		/// Maps a state code to its location key, with aux placed in front of it; an unknown, empty
		/// or null state gives only the base key.
		/// </summary>
		static string SateToGumtreeKey(string state, string aux)
		{
			switch (state)
			{
				case "ACT": return "/" + aux + "c18320l3008838";
				case "NSW": return "/" + aux + "c18320l3008839";
				case "NT": return "/" + aux + "c18320l3008840";
				case "QLD": return "/" + aux + "c18320l3008841";
				case "SA": return "/" + aux + "c18320l3008842";
				case "TAS": return "/" + aux + "c18320l3008843";
				case "VIC": return "/" + aux + "c18320l3008844";
				case "WA": return "/" + aux + "c18320l3008845";
				default: return "/" + aux + "c18320";
			}
		}

		/// <summary>
		/// The listed names map to site slugs, and any other name passes through unchanged, so
		/// "Ute" gives "carbodytype-Ute/".
		/// </summary>
		static string BodyToGumTree(string body)
		{
			if (body == "" || body == null) return "";
			switch (body)
			{
				case "Sedan": return "carbodytype-sedan/";
				case "Convertible": return "carbodytype-conv/";
				case "Coupe": return "carbodytype-coup/";
				case "Hatch": return "carbodytype-htchbck/";
				case "Light Truck": return "carbodytype-truk/";
				case "Van": return "carbodytype-vanmini/";
				default: return "carbodytype-" + body + "/";
			}
		}

		/// <summary>
		/// An unrecognised category adds no seller filter.
		/// </summary>
		static string TypeToGumTree(string type)
		{
			if (type == "" || type == null) return "";
			switch (type)
			{
				case "Private": return "forsaleby-ownr/";
				case "Dealer": return "forsaleby-delr/";
				case "New": return "forsaleby-delrnew/";
				case "Demo": return "forsaleby-dealer_demo/";
				default: return "";
			}
		}

		/// <summary>
		/// Reads the integer after `numberFound":` up to the next comma. Returns 0 when the key is
		/// absent, at index 0, or not a number.
		/// </summary>
		public static int GetCarFoundCount(string html)
		{
			int startIndex = 0;
			int endIndex = 0;
			string value = "";
			int found = 0;

			startIndex = html.IndexOf(carCountStartString);
			if (startIndex > 0)
			{
				value = html.Substring(startIndex + carCountStartString.Length);
				endIndex = value.IndexOf(",");
				if (endIndex > 0)
				{
					value = value.Substring(0, endIndex);
					int.TryParse(value, out found);
					return found;
				}
			}
			return 0;
		}

		/// <summary>
		/// Parses one ad page, where each attribute label sits in one block and its value in the
		/// next. It appends the item to the shared list and returns 1, or returns 0 without adding
		/// anything when the page has no attribute marker.
		/// </summary>
		public async Task<int> ExtractCarAsync(string html, string fileName, string location, string url)
		{
			var lines = html.Split(new string[] { carSplit }, StringSplitOptions.None);
			int iTemp = 0;
			if (lines.Length <= 1) return 0;
			Item item = new Item();
			item.Url = url;
			item.Location = location;
			item.Site = "GumTree";
			if (url.Length > 10)
			{
				// The Id is the last 10 characters of the URL with slashes removed, so
				// ".../123456789/" gives "123456789".
				item.Id = item.Url.Substring(item.Url.Length - 10).Replace("/", string.Empty);
			}
			// When a label appears more than once, the later value overwrites the earlier one;
			// price is the exception and keeps the first value while PriceInt is still -1.
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Contains(carMakeLine))
				{
					if (i + 1 < lines.Length)
					{
						item.Make = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(carModeLine))
				{
					if (i + 1 < lines.Length)
					{
						item.Model = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(BadgeLine))
				{
					if (i + 1 < lines.Length)
					{
						item.Badge = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(carBodyTypeLine))
				{
					if (i + 1 < lines.Length)
					{
						item.BodyType = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(carYearLine))
				{
					if (i + 1 < lines.Length)
					{
						iTemp = 0;
						int.TryParse(ExtractStringValue(lines[i + 1]), out iTemp);
						item.YearInt = iTemp;
					}
				}
				if (lines[i].Contains(carKilometersLine))
				{
					if (i + 1 < lines.Length)
					{
						iTemp = 0;
						int.TryParse(ExtractStringValue(lines[i + 1]), out iTemp);
						item.KmInt = iTemp;
					}
				}
				if (lines[i].Contains(carTransmissionLine))
				{
					if (i + 1 < lines.Length)
					{
						item.Transmission = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(carFuelLine))
				{
					if (i + 1 < lines.Length)
					{
						item.FuelType = ExtractStringValue(lines[i + 1]);
					}
				}
				if (lines[i].Contains(sellerTypeLine))
				{
					if (i + 1 < lines.Length)
					{
						// "Private seller" becomes "Private".
						item.Catagory = ExtractStringValue(lines[i + 1]).Replace(" seller", string.Empty).Replace(" used", string.Empty);
					}
				}
				if (lines[i].Contains(priceLine))
				{
					iTemp = 0;
					int.TryParse(ExtractStringValuePrice(lines[i]), out iTemp);
					if (item.PriceInt == -1) item.PriceInt = iTemp;
				}
				if (lines[i].Contains(imageLine))
				{
					// Image blocks that contain the null.jpg placeholder are skipped, and the last
					// real image wins.
					if (!lines[i].Contains(imageNotLine))
					{
						item.Image = ExtractStringValueImage(lines[i]);
					}
				}
			}
			items.Add(item);
			return 1;
		}

		/// <summary>
		/// Uses only the keyword; the price, location and page arguments are ignored.
		/// </summary>
		public static string GetStuffUrlFromSearch(string minPrice, string maxPrice, string location, string keyword, int page)
		{
			return "https://www.gumtree.com.au/s-" + keyword + "/k0";
		}
	}
}
