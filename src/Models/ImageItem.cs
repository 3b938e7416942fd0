/*
 * One picture of an item, given by its source text.
 */
namespace EvvoDex.Models
{
    public class ImageItem
    {
        public string Source { get; set; }
    }
}
