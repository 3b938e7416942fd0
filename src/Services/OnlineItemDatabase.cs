/*
 * Builds the stock server's addresses for a make's models and for a make-and-model pair's badges,
 * and turns the server's JSON answer into a list of names.
 */
using System;
using System.Collections.Generic;
using EvvoDex.Views;
using Newtonsoft.Json;

namespace EvvoDex.Services
{
    // model and badge lists from the app's stock server (ShoppingPage names it);
    // make and model go in the path, the answer is a JSON array of names
    public static class OnlineItemDatabase
    {
        public static string GetUrlFromCarMake(string make)
        {
            // Names are escaped for the path, so make "A B" is sent as "A%20B".
            return ShoppingPage.server_url + ShoppingPage.models_url + "/" + Uri.EscapeDataString(make);
        }

        public static string GetUrlFromCarMakeModel(string make, string model)
        {
            return ShoppingPage.server_url + ShoppingPage.badges_url + "/" + Uri.EscapeDataString(make) + "/" + Uri.EscapeDataString(model);
        }

        public static List<string> GetCarModelsFromHtml(string html, string make)
        {
            return GetNames(html);
        }

        public static List<string> GetCarBadgesFromHtml(string html, string make, string model)
        {
            return GetNames(html);
        }

        static List<string> GetNames(string html)
        {
            // Invalid JSON is logged and, like a JSON null, gives an empty list, so callers never
            // get null.
            List<string> names = null;
            try
            {
                names = JsonConvert.DeserializeObject<List<string>>(html);
            }
            catch (JsonException e)
            {
                Console.WriteLine(e.Message);
            }
            if (names == null)
            {
                names = new List<string>();
            }
            return names;
        }
    }
}
