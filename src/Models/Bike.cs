namespace EvvoDex.Models
{
    // a bike row: an Item from a bike site, with the members the bike page reads
    public class Bike : Item
    {
        public int VehicleId { get; set; }
        public string vehicleMileage { get; set; }
        public string vehiclePrice { get; set; }
        public string Title { get; set; }
        public bool IsFavourite { get; set; }
        public bool showAd { get; set; }

        /// <summary>
        /// Derived from Url alone, so two bikes with the same Url share this id.
        /// </summary>
        public string FormattedAdId
        {
            get { return "BikeFav_" + Url; }
        }
    }
}
