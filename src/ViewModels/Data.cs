using System.Collections.ObjectModel;
using EvvoDex.Models;

namespace EvvoDex.ViewModels
{
    // what a list page (boats, caravans) is given: its items and the text its share sends
    public class Data
    {
        public ObservableCollection<Item> Items { get; set; }
        public string Share { get; set; }

        /// <summary>
        /// starts with an empty list and empty share text rather than nulls, so a page can bind
        /// before anything is loaded
        /// </summary>
        public Data()
        {
            Items = new ObservableCollection<Item>();
            Share = "";
        }
    }
}
