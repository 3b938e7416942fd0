/*
 * Holds the bike search page's state and fetches its data. RetreiveSearchBikes fetches listings
 * through BikePage and turns each into a Bike with a number, display texts and a favourite flag.
 * It keeps them as the found bikes and returns one ad summary per bike. Assigning those ads to
 * BikesSearch then fills cars by looking each number up among the found bikes, so the search must
 * run before the assignment. The Retreive methods load pick lists from the stock server, and
 * SortType prefers a sort stored by the PopAd popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.Views;
using Newtonsoft.Json;
using Plugin.Settings;

namespace EvvoDex.ViewModels
{
    // the bike page's state: pick lists from the stock server, ads from the bike sites
    public class BikeSearchViewModel
    {
        const string server_url = "https://stock-server.example/BikeModels/";

        /// <summary>
        /// Bikes from the latest search; RetreiveSearchBikes replaces this list, and FindBike,
        /// LoadBikes and BikeBodyTypeDetails read it.
        /// </summary>
        List<Bike> found = new List<Bike>();
        List<VehicleAdId> bikesSearch = new List<VehicleAdId>();
        /// <summary>
        /// Fallback sort, used only while no pick is stored under "SortType".
        /// </summary>
        PopAd.eSortType sortType = PopAd.eSortType.Yearasc;

        public BikeSearchViewModel(FormFactor formFactor)
        {
        }

        public string SelectedMake { get; set; }
        public string SelectedModel { get; set; }
        public string SelectedTransmission { get; set; }
        public string SelectedLocation { get; set; }
        public string SelectedVehicleType { get; set; }
        public string SelectedBodyType { get; set; }
        public string SelectedSeats { get; set; }

        public int YearMin { get; set; }
        public int YearMax { get; set; }
        public decimal PriceMin { get; set; }
        public decimal PriceMax { get; set; }
        public int KilometerMin { get; set; }
        public int KilometerMax { get; set; }

        public ObservableCollection<Bike> Bikes { get; } = new ObservableCollection<Bike>();
        public ObservableCollection<VehicleModel> Models { get; } = new ObservableCollection<VehicleModel>();
        public ObservableCollection<VehicleTransmission> Transmissions { get; } = new ObservableCollection<VehicleTransmission>();
        public ObservableCollection<VehicleLocation> Locations { get; } = new ObservableCollection<VehicleLocation>();
        public ObservableCollection<VehicleType> Types { get; } = new ObservableCollection<VehicleType>();
        public ObservableCollection<string> Years { get; } = new ObservableCollection<string>();
        public ObservableCollection<decimal> Pricies { get; } = new ObservableCollection<decimal>();
        public ObservableCollection<VehicleKilometer> Kilometers { get; } = new ObservableCollection<VehicleKilometer>();
        public List<VehicleCode> DoorsSource { get; set; }
        public List<VehicleCode> SeatsSource { get; set; }

        // the listed bikes (the page's list binds to "cars")
        public ObservableCollection<Bike> cars { get; } = new ObservableCollection<Bike>();

        public Bike BikeDetail { get; set; }

        // PopAd("SortType") keeps the user's pick under that key; it wins over the page's own
        public PopAd.eSortType SortType
        {
            get
            {
                // A stored name that isn't an eSortType member makes Enum.Parse throw
                // ArgumentException.
                string picked = CrossSettings.Current.GetValueOrDefault("SortType", "");
                if (picked == "")
                {
                    return sortType;
                }
                return (PopAd.eSortType)Enum.Parse(typeof(PopAd.eSortType), picked);
            }
            // Setting this changes only the fallback, so it has no effect once a pick is stored.
            set { sortType = value; }
        }

        public List<VehicleAdId> BikesSearch
        {
            get { return bikesSearch; }
            set
            {
                // Setting the ads rebuilds cars at once.
                bikesSearch = value;
                LoadBikes();
            }
        }

        public List<Bike> BikeBodyTypeDetails
        {
            get
            {
                // Builds a new list on each read, holding the found bikes that have a body type,
                // in search order.
                List<Bike> list = new List<Bike>();
                foreach (Bike bike in found)
                {
                    if (!String.IsNullOrEmpty(bike.BodyType))
                    {
                        list.Add(bike);
                    }
                }
                return list;
            }
        }

        public void LoadBikes()
        {
            // Cleared first so the list shows only the current ads; an ad whose number isn't among
            // the found bikes is skipped.
            cars.Clear();
            foreach (VehicleAdId ad in bikesSearch)
            {
                // vehicleId must be a decimal integer; Int32.Parse throws on anything else, such
                // as null or "".
                Bike bike = FindBike(Int32.Parse(ad.vehicleId));
                if (bike != null)
                {
                    cars.Add(bike);
                }
            }
        }

        public Bike LoadBikeIdData(int id)
        {
            // BikeDetail becomes null when no found bike has this number.
            BikeDetail = FindBike(id);
            return BikeDetail;
        }

        // the body type comes with each bike from its site: nothing more to load
        public void LoadBikeBodyData(int id)
        {
        }

        Bike FindBike(int id)
        {
            // A linear search in which the first bike with the number wins.
            foreach (Bike bike in found)
            {
                if (bike.VehicleId == id)
                {
                    return bike;
                }
            }
            return null;
        }

        // value is a make or a model (field 0) or a location (field 1); the rest are the picked ones
        public VehicleResponse RetreiveSearchBikes(string value, int vehicleType, int field)
        {
            // Unpicked values are passed as empty strings.
            string make = SelectedMake ?? "";
            string model = SelectedModel ?? "";
            string location = SelectedLocation ?? "";
            // Example: field 1 with "NSW" changes only the location. Field 0 with a value matching
            // a make's Value sets the make and clears the model, and any other value replaces the
            // model while keeping the picked make.
            if (field == 1)
            {
                location = value;
            }
            else if (IsMake(value))
            {
                make = value;
                model = "";
            }
            else
            {
                model = value;
            }

            // Blocks until the listings arrive.
            List<Item> items = BikePage.GetBikesAsync(make, model, location).Result;
            List<Bike> bikes = new List<Bike>();
            VehicleResponse response = new VehicleResponse { AdsList = new List<VehicleAdId>() };
            foreach (Item item in items)
            {
                // The JSON round trip copies the Item's serialized members into a new Bike.
                Bike bike = JsonConvert.DeserializeObject<Bike>(JsonConvert.SerializeObject(item));
                // Numbers run 1, 2, 3 in result order and restart with each search, so a number
                // identifies a bike only within the latest search.
                bike.VehicleId = bikes.Count + 1;
                bike.vehicleMileage = bike.KmInt.ToString();
                bike.vehiclePrice = bike.PriceInt.ToString();
                // Example: year 2015, make "A", model "B" and an empty badge give "2015 A B"; Trim
                // removes the trailing space.
                bike.Title = (bike.YearInt + " " + bike.Make + " " + bike.Model + " " + bike.Badge).Trim();
                bike.Description = bike.Title;
                // A PriceInt of -1 shows no price; 12345 shows as "$12,345", with the separator
                // following the current culture.
                bike.Price = bike.PriceInt == -1 ? "" : "$" + bike.PriceInt.ToString("N0");
                // 45000 shows as "45,000 km"; zero or less shows as "  -".
                bike.Km = bike.KmInt > 0 ? bike.KmInt.ToString("N0") + " km" : "  -";
                // IsFavorite reads the favourites from settings once for each bike.
                bike.IsFavourite = DataStore.IsFavorite(bike.Url);
                bike.FavSource = bike.IsFavourite ? "favorite.png" : "fav.png";
                bikes.Add(bike);

                response.AdsList.Add(new VehicleAdId
                {
                    vehicleId = bike.VehicleId.ToString(),
                    vehicleYear = bike.YearInt.ToString(),
                    vehicleMake = bike.Make,
                    vehicleModel = bike.Model,
                    vehicleTransmission = bike.Transmission,
                    vehicleType = VehicleType.MoterCycle.ToString(),
                    state = bike.Location,
                    vehicleMileage = bike.vehicleMileage,
                    vehiclePrice = bike.vehiclePrice
                });
            }
            // The new bikes replace the previous search's bikes only after the whole loop.
            found = bikes;
            return response;
        }

        bool IsMake(string value)
        {
            // Only entries of Bikes that are VehicleMake objects count; plain bikes are passed
            // over.
            foreach (Bike bike in Bikes)
            {
                VehicleMake make = bike as VehicleMake;
                if (make != null && make.Value == value)
                {
                    return true;
                }
            }
            return false;
        }

        // pick lists: the stock server keeps them as JSON, keys in the path
        VehicleResponse Retreive(string path)
        {
            string json = Connection.GetHtmlStringAsync(server_url + path, HttpMethod.Get, false, "").Result;
            // An empty answer, which is what a failed fetch returns, gives null, so each Retreive
            // method can return null; malformed JSON throws from DeserializeObject.
            if (json == "")
            {
                return null;
            }
            return JsonConvert.DeserializeObject<VehicleResponse>(json);
        }

        public VehicleResponse RetreiveBikeMakes(int vehicleType)
        {
            // Example: vehicle type 1 requests the path "GetMakeList/1".
            return Retreive("GetMakeList/" + vehicleType);
        }

        public VehicleResponse RetreiveModels(int vehicleType)
        {
            return Retreive("GetModelList/" + vehicleType);
        }

        public VehicleResponse RetreiveTransmissions()
        {
            return Retreive("GetTransmissionList");
        }

        public VehicleResponse RetreiveTypes()
        {
            return Retreive("GetTypeList");
        }

        public VehicleResponse RetreiveYears()
        {
            return Retreive("GetYearList");
        }

        public VehicleResponse RetreivePrice()
        {
            return Retreive("GetPriceList");
        }

        public VehicleResponse RetreiveKilometer()
        {
            return Retreive("GetKilometerList");
        }

        public VehicleResponse RetreiveLocations()
        {
            return Retreive("GetLocationList");
        }

        public VehicleResponse RetreiveBikeDoors(string bodyType)
        {
            // The body type is escaped, so "Sports Tourer" is sent as "Sports%20Tourer".
            return Retreive("GetDoorList/" + Uri.EscapeDataString(bodyType));
        }

        public VehicleResponse RetreiveBikeSeats(string bodyType)
        {
            return Retreive("GetSeatList/" + Uri.EscapeDataString(bodyType));
        }
    }
}
