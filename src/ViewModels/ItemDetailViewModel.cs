using System.Collections.Generic;
using EvvoDex.Models;

namespace EvvoDex.ViewModels
{
    // what the item detail page binds to: the item, its pictures and the picture shown
    public class ItemDetailViewModel
    {
        public Item Item { get; set; }
        public string Title { get; set; }
        public int CurrentIndex { get; set; }
        public List<ImageItem> Images { get; set; }

        public ItemDetailViewModel(Item item)
        {
            Title = item.Text;
            Item = item;
            // shares the item's own list rather than a copy: a picture added or removed through
            // either is seen by both
            Images = item.Images;
        }
    }
}
