/*
 * Data shapes for the bike search: pick-list entries, whose ToString returns Label so a picker
 * shows the label while Value carries the key, and the classes that the stock server's JSON
 * answers deserialize into.
 */
using System.Collections.Generic;

namespace EvvoDex.Models
{
    /// <summary>
    /// Has only one value; BikeSearchViewModel and PopAd take it in their constructors.
    /// </summary>
    public enum FormFactor
    {
        Page
    }

    // pick-list entries of the bike page
    public class VehicleOption
    {
        public string Value { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    // the page keeps its makes in the list it searches for a bike's detail
    public class VehicleMake : Bike
    {
        /// <summary>
        /// Value is what IsMake compares a searched text with; because it is a Bike, a make can
        /// share the Bikes collection with bikes.
        /// </summary>
        public string Value { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    public class VehicleModel : VehicleOption { }
    public class VehicleTransmission : VehicleOption { }
    public class VehicleLocation : VehicleOption { }
    public class VehicleBodyType : VehicleOption { }
    public class VehicleSeats : VehicleOption { }

    public class VehicleType : VehicleOption
    {
        /// <summary>
        /// Plain integer codes; RetreiveSearchBikes stores MoterCycle's value as each ad's vehicle
        /// type text.
        /// </summary>
        public const int Bikes = 1;
        public const int MoterCycle = 1;
        public const int MoterCycleScooter = 2;
    }

    public class VehicleKilometer
    {
        public int Id { get; set; }
        /// <summary>
        /// Value is the numeric distance; Label is the text shown.
        /// </summary>
        public int Value { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    // one ad of a bike search
    public class VehicleAdId
    {
        public string vehicleId { get; set; }
        public string vehicleYear { get; set; }
        public string vehicleMake { get; set; }
        public string vehicleModel { get; set; }
        public string vehicleTransmission { get; set; }
        public string vehicleType { get; set; }
        public string state { get; set; }
        public string vehicleMileage { get; set; }
        public string vehiclePrice { get; set; }
    }

    // the stock server's answers (JSON)
    public class VehicleResponse
    {
        /// <summary>
        /// Each list stays null when its key is missing from the answer; Json.NET matches these
        /// names to JSON keys without regard to case.
        /// </summary>
        public List<VehicleCode> Vehicles { get; set; }
        public List<AdYear> ad_years { get; set; }
        public List<AdPrice> ad_price { get; set; }
        public List<AdMileage> ad_mileage { get; set; }
        public List<VehicleAdId> AdsList { get; set; }
    }

    public class VehicleCode
    {
        public string camp_cod { get; set; }
        public string camp_desc { get; set; }
    }

    public class AdYear
    {
        public string yearslabel { get; set; }
    }

    public class AdPrice
    {
        public string price { get; set; }
    }

    public class AdMileage
    {
        public string value { get; set; }
    }
}
