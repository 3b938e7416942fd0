/*
 * Two small holders each carrying one string: badge or model.
 */
namespace EvvoDex.Views
{
    class CarBadgeModel
    {
        public string Badge { get; set; }
    }

    class CarSmallModel
    {
        public string Model { get; set; }
    }

}
