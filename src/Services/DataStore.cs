/*
 * Keeps the favourites and the viewing history as JSON strings in the app settings, along with the
 * detail page's current item and a welcome flag. Each public list call reads the list back from
 * settings, changes it and writes the whole list again, so no copy stays in memory between calls.
 * Both lists are kept newest first.
 */
using System;
using System.Collections.Generic;
using EvvoDex.Models;
using Newtonsoft.Json;
using Plugin.Settings;

namespace EvvoDex.Services
{
    // favourites and history, kept as JSON through CrossSettings so they outlive a restart
    public static class DataStore
    {
        const string favsKey = "FavsList";
        const string historyKey = "HistoryList";

        // the item that the detail page shows, set by whoever opens it
        public static string ItemUrl { get; set; }
        public static string ItemJson { get; set; }

        public static string WelcomeMessage
        {
            // Defaults to "0" until something stores a value.
            get { return CrossSettings.Current.GetValueOrDefault("WelcomeMessage", "0"); }
            set { CrossSettings.Current.AddOrUpdateValue("WelcomeMessage", value); }
        }

        static List<Item> LoadList(string key)
        {
            string json = CrossSettings.Current.GetValueOrDefault(key, "");
            // Nothing saved yet gives an empty list; saved entries come back as plain Item
            // objects.
            if (json == "")
            {
                return new List<Item>();
            }
            return JsonConvert.DeserializeObject<List<Item>>(json);
        }

        static void SaveList(string key, List<Item> list)
        {
            CrossSettings.Current.AddOrUpdateValue(key, JsonConvert.SerializeObject(list));
        }

        public static List<Item> GetFavsList()
        {
            return LoadList(favsKey);
        }

        public static List<Item> GetHistoryList()
        {
            return LoadList(historyKey);
        }

        public static bool IsFavorite(string url)
        {
            foreach (Item fav in LoadList(favsKey))
            {
                // Matching is by Url only.
                if (fav.Url == url)
                {
                    return true;
                }
            }
            return false;
        }

        public static void AddFavorite(Item item)
        {
            // A null item, or one whose Url is already a favourite, is ignored, so each Url
            // appears at most once.
            if (item == null || IsFavorite(item.Url))
            {
                return;
            }
            List<Item> favs = LoadList(favsKey);
            // The "g" format gives the short date and time in the current culture.
            item.TimeFav = DateTime.Now.ToString("g");
            favs.Insert(0, item);
            SaveList(favsKey, favs);
        }

        public static void RemoveFavorite(Item item)
        {
            List<Item> favs = LoadList(favsKey);
            // item must not be null; every entry with its Url is removed, and the list is saved
            // even if none matched.
            favs.RemoveAll(x => x.Url == item.Url);
            SaveList(favsKey, favs);
        }

        public static void AddHistory(Item item)
        {
            if (item == null)
            {
                return;
            }
            List<Item> history = LoadList(historyKey);
            // Dropping the earlier entry first keeps one entry per Url, moved to the front on each
            // view.
            history.RemoveAll(x => x.Url == item.Url);
            item.TimeViewed = DateTime.Now.ToString("g");
            history.Insert(0, item);
            SaveList(historyKey, history);
        }
    }
}
