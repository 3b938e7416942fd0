/*
 * Collects listings for one make, model and location by querying each listing site in enum order
 * and merging the results into one list. For most sites a search URL is built, the page is fetched
 * through Connection and a decoder turns the HTML into Items. The Facebook response is read as a
 * JSON list of Items, while Pickles and Manheim return their Items from a single call. Sites are
 * awaited one after another, so a slow site delays every site after it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EvvoDex.Models;
using EvvoDex.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    # region "- BikePage -"

    public partial class BikePage : ContentPage
    {
        #region "- BikePage Enum -"
        /// <summary>
        /// Member order matters: the search loop runs from BikeSales through TradingPost, so
        /// NoneSite, Test and LastSite are never queried, and a member inserted between those
        /// bounds becomes part of the search.
        /// </summary>
        enum BikeSite
        {
            NoneSite,
            BikeSales,
            BikeBiz,
            GumTree,
            eBay,
            Graysonline,
            Facebook,
            Pickles,
            Manheim,
            TradingPost,
            Test,
            LastSite
        }
        #endregion \ BikePage Enum \

        // the bikes of every BikeSite that has a decoder
        internal static async Task<List<Item>> GetBikesAsync(string make, string model, string location)
        {
            List<Item> bikes = new List<Item>();
            // Incrementing the enum works because its members have consecutive int values;
            // BikeSales (1) to TradingPost (9) inclusive gives nine passes.
            for (BikeSite site = BikeSite.BikeSales; site <= BikeSite.TradingPost; site++)
            {
                // Reset on each pass so a site that yields nothing adds nothing, rather than
                // adding the previous site's items again.
                List<Item> list = null;
                string url = String.Empty;
                string contents = String.Empty;
                switch (site)
                {
                    case BikeSite.BikeSales:
                        // Only make, model and location are filled in; every other search argument
                        // is passed as an empty string.
                        url = BikeSalesDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new BikeSalesDecoder().ExtractCarsAsync(contents, String.Empty, location, url);
                        break;
                    case BikeSite.BikeBiz:
                        url = BikeBizDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new BikeBizDecoder().ExtractCarsAsync(contents, String.Empty, location, url);
                        break;
                    case BikeSite.GumTree:
                        // an index past the decoder's own make list: the make is used as given
                        url = GumtreeBikesDecoder.GetBikeUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "", Int32.MaxValue);
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new GumtreeBikesDecoder().ExtractBikesAsync(contents, String.Empty, location, url);
                        break;
                    case BikeSite.eBay:
                        url = EbayDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new EbayDecoder().ExtractCarsAsync(contents, String.Empty, location, url);
                        break;
                    case BikeSite.Graysonline:
                        url = GraysDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new GraysDecoder().ExtractCarsAsync(contents, String.Empty, location, url);
                        break;
                    case BikeSite.Facebook:
                        url = FacebookDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlGzip(url);
                        // On an empty response no JSON is parsed, list stays null and Facebook
                        // contributes no items.
                        if (contents != "")
                        {
                            list = JsonConvert.DeserializeObject<List<Item>>(contents);
                        }
                        break;
                    case BikeSite.Pickles:
                        // No page is fetched here; the call returns Items directly, with the
                        // trailing 0 passed as given.
                        list = PickelsDecoder.GetCarsFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "", 0);
                        break;
                    case BikeSite.Manheim:
                        list = ManheimDecoder.GetCarsFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "", 0);
                        break;
                    case BikeSite.TradingPost:
                        url = TradingPostDecoder.GetCarUrlFromSearch("", "", make, model, "", "", "", location, "", "", "", "", "", "", "");
                        contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, false, "");
                        list = new TradingPostDecoder().ExtractCarsAsync(contents, String.Empty, location, url);
                        break;
                }
                // A null list is logged as 0, so every site in the range appears in the console
                // output.
                Console.WriteLine(site.ToString() + ": " + (list == null ? 0 : list.Count) + " bikes");
                if (list != null)
                {
                    // Items are appended in site order, and duplicates across sites are kept.
                    bikes.AddRange(list);
                }
            }
            // Never null: if no site yields items, the result is an empty list.
            return bikes;
        }
    }

    # endregion \ BikePage \
}
