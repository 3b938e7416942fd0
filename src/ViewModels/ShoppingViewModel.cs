using EvvoDex.Models;

namespace EvvoDex.ViewModels
{
    // a shopping result as its detail popup reads it
    public class ShoppingViewModel
    {
        public string ProductName { get; set; }
        public string Description { get; set; }

        public ShoppingViewModel(Item item)
        {
            // the product name comes from the item's Description, not its Text; the description is
            // the item's embedded text form
            ProductName = item.Description;
            Description = item.ToStringEmbedded();
        }
    }
}
