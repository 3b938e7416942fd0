/*
 * Builds a bike search screen entirely in code: filter pickers for make, model, transmission,
 * location, type, year, price, kilometres, body and seats above a two-column results list bound to
 * BikeSearchViewModel. When the page appears it either opens a guide modal or loads every option
 * list from the view model into the pickers. Each picker change writes its choice into the view
 * model and calls LoadBikes, and make, model, location and body first fetch more data. Search
 * walks BikesSearch, drops ads that fail the current filters, registers further checks with
 * mintPlayer, then sorts by viewModel.SortType. The busy indicator is flipped rather than set, so
 * every loader calls TaskBikeIsBusyIndicator once at its start and once at its end.
 */
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.ViewModels;
using Newtonsoft.Json;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikePage : ContentPage
    {    
        #region - Constructors -
        /// <summary>
        /// Order matters here: InitializeComponent (the method defined in this class) creates every
        /// control, and the lines after it use AdBanner, listView and the pickers.
        /// </summary>
        public BikePage()
        {
            InitializeComponent();
            // One expression stores the view model in the field and makes it the binding context,
            // so the list's "cars" binding resolves against it.
            base.BindingContext = this.viewModel = new BikeSearchViewModel(FormFactor.Page);
            AdBanner.LoadAd();
            listView.ItemTemplate = CreateBikeTemplate();

            // Starts with no model or transmission on the view model, so the make, model and
            // transmission chain begins empty.
            viewModel.SelectedModel = null;
            viewModel.SelectedTransmission = null;
        }

        /// <summary>
        /// Resets the make, model and transmission chain in two steps: first the view model values,
        /// then the picker indices. A picker whose index really changes to -1 raises its
        /// SelectedIndexChanged handler with a null SelectedItem, which runs that handler's null
        /// branch and LoadBikes. Location, type, year, price, kilometre, body and seats pickers are
        /// not touched here.
        /// </summary>
        private void ClearButton_Clicked(object sender, EventArgs e)
        {
            viewModel.SelectedMake = null;
            viewModel.SelectedModel = null;
            viewModel.SelectedTransmission = null;

            MakePicker.SelectedIndex = -1;
            ModelPicker.SelectedIndex = -1;
            TransPicker.SelectedIndex = -1;
        }
        #endregion

        #region - Event Handlers -
        /// <summary>
        /// Runs on each appearance and replaces mintPlayer with a new instance built from the
        /// analytics key.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            mintPlayer = new MintPlayer(Services.Constants.AnalyticsKey);
            bool hasShownDialog = false;
            // An empty or missing "GuidePageLastPromptTime" setting sends the user to GuidePage,
            // and vehicle data is not loaded on that appearance. This page only reads the key and
            // never writes it.
            string sLastPromptTime = CrossSettings.Current.GetValueOrDefault("GuidePageLastPromptTime", "");
            if (String.IsNullOrEmpty(sLastPromptTime))
            {
                await Navigation.PushModalAsync(new GuidePage());
                hasShownDialog = true;
            }
            if (!hasShownDialog)
            {
                await LoadVehicleData();
            }
        }
        /// <summary>
        /// Switches the result list between SelectionMode.None and Single and keeps the
        /// selectionMode field in step with it. The field starts at None while listView is built
        /// with Single, so the first tap sets Single and the list looks the same.
        /// </summary>
        private void FilterToolItem_Clicked(object sender, EventArgs e)
        {
            if (selectionMode.Equals(SelectionMode.None))
            {
                listView.SelectionMode = SelectionMode.Single;
                selectionMode = SelectionMode.Single;
                ((ToolbarItem)sender).Text = "";
            }
            else
            {
                listView.SelectionMode = SelectionMode.None;
                selectionMode = SelectionMode.None;
                ((ToolbarItem)sender).Text = "";
            }
        }
        /// <summary>
        /// A chosen make empties the dependent model and transmission selections and lists before
        /// reloading. The make is stored only after LoadMakeData has replaced BikesSearch and
        /// refilled Models.
        /// </summary>
        private async void MakePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedMake = (VehicleMake)picker.SelectedItem;
            if (selectedMake != null)
            {
                viewModel.SelectedModel = null;
                viewModel.Models.Clear();
                viewModel.SelectedTransmission = null;
                viewModel.Transmissions.Clear();
                // LoadMakeData also re-enables ModelPicker once models arrive.
                await LoadMakeData(selectedMake.Value);
                viewModel.SelectedMake = selectedMake.Value;
            }
            else
            {
                // With no make, the model picker is disabled and emptied. SelectedMake itself
                // keeps its previous value here; only ClearButton_Clicked nulls it.
                viewModel.SelectedModel = null;
                viewModel.SelectedTransmission = null;
                viewModel.Models.Clear();
                ModelPicker.IsEnabled = false;
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Mirrors the make handler one level down. SelectedModel is nulled while LoadModelData
        /// runs and set only after the model's ads have been stored.
        /// </summary>
        private async void ModelPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedModel = (VehicleModel)picker.SelectedItem;
            if (selectedModel != null)
            {
                viewModel.SelectedModel = null;
                viewModel.SelectedTransmission = null;
                viewModel.Transmissions.Clear();
                await LoadModelData(selectedModel.Value);
                viewModel.SelectedModel = selectedModel.Value;
            }
            else
            {
                viewModel.SelectedTransmission = null;
                viewModel.Transmissions.Clear();
            }
            viewModel.LoadBikes();
        }

        /// <summary>
        /// Transmission has no dependent lists, so it only stores or clears the value before
        /// refreshing.
        /// </summary>
        private void TransPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedTrans = (VehicleTransmission)picker.SelectedItem;
            if (selectedTrans != null)
            {
                viewModel.SelectedTransmission = selectedTrans.Value;
            }
            else
            {
                viewModel.SelectedTransmission = null;
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Location ads come from the same search call as make and model, but with 1 as the last
        /// argument instead of 0. A null selection leaves the previous SelectedLocation in place.
        /// </summary>
        private async void LocationPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedLocation = (VehicleLocation)picker.SelectedItem;
            if (selectedLocation != null)
            {
                await LoadLocationData(selectedLocation.Value);
                viewModel.SelectedLocation = selectedLocation.Value;

            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Only a non-null type is stored, so clearing the picker keeps the last
        /// SelectedVehicleType.
        /// </summary>
        private void TypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedType = (VehicleType)picker.SelectedItem;
            if (selectedType != null)
            {
                viewModel.SelectedVehicleType = selectedType.Value;

            }
            viewModel.LoadBikes();

        }
        /// <summary>
        /// Years lists start with an empty entry (see LoadVehicleData), and that entry or no
        /// selection becomes "0". Search treats a YearMin of 0 as no lower bound. For example
        /// "2015" gives YearMin 2015, and the empty entry gives 0.
        /// </summary>
        private void YearMinPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedYear = (string)picker.SelectedItem;
            if (String.IsNullOrEmpty(selectedYear))
                selectedYear = "0";
            if (!String.IsNullOrEmpty(selectedYear))
            {
                // Int32.Parse throws FormatException if a year label is not a plain integer.
                viewModel.YearMin = Int32.Parse(selectedYear);
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// The empty entry or no selection becomes "9999", so a four-digit year such as 2020 still
        /// passes the YearMax &gt;= year test in search.
        /// </summary>
        private void YearMaxPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedYear = (string)picker.SelectedItem;
            if (String.IsNullOrEmpty(selectedYear))
                selectedYear = "9999";
            if (!String.IsNullOrEmpty(selectedYear))
            {
                viewModel.YearMax = Int32.Parse(selectedYear);
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Pricies holds boxed decimals with a leading 0, so the cast works. No selection falls
        /// back to 0m, which search treats as no lower price bound.
        /// </summary>
        private void PriceMinPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedPrice = (decimal)(picker.SelectedItem ?? 0m);
            viewModel.PriceMin = selectedPrice;
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Same as the minimum, so 0 here means no upper price bound in search rather than a cap of
        /// zero.
        /// </summary>
        private void PriceMaxPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedPrice = (decimal)(picker.SelectedItem ?? 0m);
            viewModel.PriceMax = selectedPrice;
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Reads Id, not Value. Only a positive Id becomes the bound; a non-positive Id or no
        /// selection gives 0, which search treats as unbounded. For example a selected entry with
        /// Id 50000 sets KilometerMin to 50000.
        /// </summary>
        private void KmMinPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedKm = (VehicleKilometer)picker.SelectedItem;
            if (selectedKm != null)
            {
                if (selectedKm.Id > 0)
                {
                    viewModel.KilometerMin = selectedKm.Id;
                }
                else
                {
                    viewModel.KilometerMin = 0;
                }
            }
            else
            {
                viewModel.KilometerMin = 0;
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// Same rule as the minimum: a positive Id becomes KilometerMax and anything else gives 0,
        /// meaning no upper limit.
        /// </summary>
        private void KmMaxPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedKm = (VehicleKilometer)picker.SelectedItem;
            if (selectedKm != null)
            {
                if (selectedKm.Id > 0)
                {
                    viewModel.KilometerMax = selectedKm.Id;
                }
                else
                {
                    viewModel.KilometerMax = 0;
                }
            }
            else
            {
                viewModel.KilometerMax = 0;
            }
            viewModel.LoadBikes();
        }
        /// <summary>
        /// A chosen body type is stored before its doors and seats sources load. Clearing the
        /// picker nulls DoorsSource but leaves SeatsSource as it was.
        /// </summary>
        private async void BodyPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedBodyType = (VehicleBodyType)picker.SelectedItem;
            if (selectedBodyType != null)
            {
                viewModel.SelectedBodyType = selectedBodyType.Value;
                await LoadBodyTypeData(selectedBodyType.Value);
            }
            else
            {
                viewModel.SelectedBodyType = null;
                viewModel.DoorsSource = null;
            }
            viewModel.LoadBikes();

        }
        /// <summary>
        /// Stores or clears the seat value. It plays no part in the search filters in this class.
        /// </summary>
        private void SeatsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var selectedSeats = (VehicleSeats)picker.SelectedItem;
            if (selectedSeats != null)
            {
                viewModel.SelectedSeats = selectedSeats.Value;
            }
            else
            {
                viewModel.SelectedSeats = null;
            }
            viewModel.LoadBikes();

        }
        #endregion
        #region - Popup Handlers -
        /// <summary>
        /// Copies SortType into selectedSortType before the popup is pushed, and the switch then
        /// acts on that copy. The PriceAsc and PriceDesc cases write the same value back, and every
        /// other case leaves SortType unchanged.
        /// </summary>
        private async void SortToolItem_Clicked(object sender, EventArgs e)
        {
            selectedSortType = viewModel.SortType;
            await Navigation.PushPopupAsync(new PopAd("SortType", formFactor: FormFactor.Page));
            switch (selectedSortType)
            {
                case PopAd.eSortType.Yearasc:
                    break;
                case PopAd.eSortType.YearDesc:
                    break;
                case PopAd.eSortType.KmAsc:
                    break;
                case PopAd.eSortType.KmDesc:
                    break;
                case PopAd.eSortType.PriceAsc:
                    viewModel.SortType = PopAd.eSortType.PriceAsc;
                    break;
                case PopAd.eSortType.PriceDesc:
                    viewModel.SortType = PopAd.eSortType.PriceDesc;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Filters the current BikesSearch list in place, sorts it, and writes the result back. The
        /// busy indicator is flipped on at the start and off again at the end.
        /// </summary>
        private async void SearchButton_ClickedAsync(object sender, EventArgs e)
        {
            TaskBikeIsBusyIndicator();
            var resultadVehicle = viewModel.BikesSearch;
            // Walks from the end so that removing the current item only shifts indexes already
            // visited. An item removed twice is harmless, because List.Remove just returns false
            // the second time.
            for (int i = resultadVehicle.Count-1; i >=0 ; i--)
            {
                var item = resultadVehicle[i];
                // Loads the full ad on the thread pool. Its vehicleMileage and vehiclePrice feed
                // the range checks below, while year and location come from the list item.
                var bike = await Task.Run(()=> viewModel.LoadBikeIdData(Int32.Parse(item.vehicleId)));

                // item and bike are declared inside the loop body, so each lambda captures that
                // iteration's pair. The pass command loads the ad's detail on a background task.
                mintPlayer.AddChecker(()=>  IsCarDetail(item),
                    passCommand: async () => { await Task.Run(() =>
                        {
                            LoadCarDetailt(item);
                        });
                    } 
                );


                // Each range treats 0 as unbounded. With YearMin 2015 and YearMax 2020, an ad from
                // "2012" fails because 2015 <= 2012 is false, and the fail command removes it.
                // Every vehicleYear, vehicleMileage and vehiclePrice must parse, or Parse throws.
                mintPlayer.AddChecker(()=>IsContainLocation(item) 
                    && (viewModel.YearMin == 0 || viewModel.YearMin <= Int32.Parse(item.vehicleYear))
                    && (viewModel.YearMax == 0 || viewModel.YearMax >= Int32.Parse(item.vehicleYear))
                    && (viewModel.KilometerMin == 0 || viewModel.KilometerMin <= Int32.Parse(bike.vehicleMileage))
                    && (viewModel.KilometerMax == 0 || viewModel.KilometerMax >= Int32.Parse(bike.vehicleMileage))
                    && (viewModel.PriceMin == 0 || viewModel.PriceMin <= Decimal.Parse(bike.vehiclePrice))
                    && (viewModel.PriceMax == 0 || viewModel.PriceMax >= Decimal.Parse(bike.vehiclePrice)),
                    failCommand: () => resultadVehicle.Remove(item)
                );

                // SelectedIndex 0 or -1 counts as all transmissions; otherwise the ad's
                // transmission must equal the selected Value.
                mintPlayer.AddChecker(()=> IsAllTrans() || IsContainTrans(item),
                    failCommand: () => resultadVehicle.Remove(item)
                );

                mintPlayer.AddChecker(()=> IsAllModels() || IsContainModel(item),
                    failCommand: () => resultadVehicle.Remove(item)
                );
                // The condition holds when the ad or its body-type detail is missing, and the pass
                // command then loads body data in the background. The fail command resets sorting
                // to ascending year.
                mintPlayer.AddChecker(
                    () => IsBodyTypeDetails(item), 
                    passCommand: async () => { await Task.Run(() => LoadCarBodyDetailt(item));},
                    failCommand: () => viewModel.SortType = PopAd.eSortType.Yearasc
                    );

                // When the ad matches the chosen body, or no body is chosen, it is kept. It is
                // sorted by body type only if a body entry is actually selected.
                mintPlayer.AddChecker(()=> IsContainBodyType(item),
                   passCommand: () => { if (BodyPicker.SelectedIndex >= 0) viewModel.SortType = PopAd.eSortType.BodyTypeAsc; },
                   failCommand: () => resultadVehicle.Remove(item)
                );
                
                // The inverse of the check above, registered with a pass command that removes the
                // ad.
                mintPlayer.AddChecker(()=> !IsContainBodyType(item),
                    passCommand: () => resultadVehicle.Remove(item)
                );

                // These three checks run at once, not through mintPlayer. IsContainMake passes
                // only motorcycle and scooter ads, so any other vehicleType is always dropped
                // here.
                if (IsContainMake(item) == false)
                    resultadVehicle.Remove(item);

                if (IsContainType(item) == false)
                    resultadVehicle.Remove(item);
                if (IsContainBoddyat(item) == false)
                    resultadVehicle.Remove(item);
            }

            // SortCars replaces the reference with a new list for every known sort type, so the
            // list has to be assigned back to BikesSearch.
            SortCars(ref resultadVehicle);
            viewModel.BikesSearch = resultadVehicle;
            TaskBikeIsBusyIndicator();
        }
        /// <summary>
        /// Returns true when no loaded detail with a positive VehicleId matches the ad; that is the
        /// case the pass command handles by loading it. When a match exists, it is cached in
        /// BikeDetail and false is returned. For example, an ad "42" with no Bikes entry of id 42
        /// gives true.
        /// </summary>
        bool IsCarDetail(VehicleAdId item)
        {
            bool bReval = false;
            var bikeDetail = viewModel.Bikes.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();
            if (bikeDetail == null || bikeDetail.VehicleId <= 0)
                bReval = true;
            else
                viewModel.BikeDetail = bikeDetail;

            return bReval;
        }
        /// <summary>
        /// Runs inside Task.Run, so the indicator flips are posted to the main thread, where
        /// Xamarin.Forms requires view changes to happen. The pair restores the indicator when it
        /// finishes.
        /// </summary>
        void LoadCarDetailt(VehicleAdId item)
        {
            Device.BeginInvokeOnMainThread(TaskBikeIsBusyIndicator);
            viewModel.LoadBikeIdData(Int32.Parse(item.vehicleId));
            var bikeDetail = viewModel.Bikes.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();
            if (bikeDetail != null && bikeDetail.VehicleId > 0)
                viewModel.BikeDetail = bikeDetail;
            Device.BeginInvokeOnMainThread(TaskBikeIsBusyIndicator);
        }
        /// <summary>
        /// True if either the ad record or its body-type record is absent, or has a VehicleId of
        /// zero or less.
        /// </summary>
        bool IsBodyTypeDetails(VehicleAdId item)
        {
            var bikeDetail = viewModel.Bikes.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();
            var bodyTypeDetail = viewModel.BikeBodyTypeDetails.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();
            bool bReval = bikeDetail == null || bikeDetail.VehicleId <= 0 || bodyTypeDetail == null || bodyTypeDetail.VehicleId <= 0;
            return bReval;
        }
        /// <summary>
        /// Background counterpart of LoadCarDetailt for body-type data, with the same main-thread
        /// indicator pair.
        /// </summary>
        void LoadCarBodyDetailt(VehicleAdId item)
        {
            Device.BeginInvokeOnMainThread(TaskBikeIsBusyIndicator);
            viewModel.LoadBikeBodyData(Int32.Parse(item.vehicleId));
            var bikeDetail = viewModel.Bikes.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();
            var bodyTypeDetail = viewModel.BikeBodyTypeDetails.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).ToList().FirstOrDefault();

            // && binds tighter than ||, so this reads as (bike found with a positive id) or (body
            // detail found with this ad's id). Either case resets sorting to ascending year.
            if (bikeDetail != null && bikeDetail.VehicleId > 0 || bodyTypeDetail != null && bodyTypeDetail.VehicleId == Int32.Parse(item.vehicleId))
                viewModel.SortType = PopAd.eSortType.Yearasc;
            Device.BeginInvokeOnMainThread(TaskBikeIsBusyIndicator);
        }
        #endregion

        #region - Service Handlers -
        /// <summary>
        /// Fetches eight option lists one after another, each on the thread pool. The ?. leaves a
        /// list null when its response is null, and its block below is then skipped.
        /// </summary>
        private async Task LoadVehicleData()
        {
            TaskBikeIsBusyIndicator();
            var bikes = (await Task.Run(() => viewModel.RetreiveBikeMakes(VehicleType.Bikes)))?.Vehicles;
            var models = (await Task.Run(() => viewModel.RetreiveModels(VehicleType.Bikes)))?.Vehicles;
            var transMission = (await Task.Run(() => viewModel.RetreiveTransmissions()))?.Vehicles;
            var types = (await Task.Run(() => viewModel.RetreiveTypes()))?.Vehicles;
            var years = (await Task.Run(() => viewModel.RetreiveYears()))?.ad_years;
            var prices = (await Task.Run(() => viewModel.RetreivePrice()))?.ad_price;
            var kilometers = (await Task.Run(() => viewModel.RetreiveKilometer()))?.ad_mileage;
            var locations = (await Task.Run(() => viewModel.RetreiveLocations()))?.Vehicles;

            // Bikes is cleared only when it is non-null and has items, while the other collections
            // are cleared unconditionally and assumed to exist.
            if (viewModel.Bikes != null && viewModel.Bikes.Any())
            {
                viewModel.Bikes.Clear();
            }
            viewModel.Models.Clear();
            viewModel.Transmissions.Clear();
            viewModel.Locations.Clear();
            viewModel.Types.Clear();
            viewModel.Years.Clear();
            viewModel.Pricies.Clear();
            viewModel.Kilometers.Clear();
            // Picker ItemsSource bindings are set only inside this block, so when the makes
            // response is null this call wires no picker to its collection.
            if (bikes != null)
            {
                var listMake = bikes.ToList();
                var listEntry = listMake.Select(n => new VehicleMake
                {
                    Value = n.camp_cod,
                    Label = n.camp_desc
                }).ToList();
                foreach (var oModelGroup in listEntry)
                {
                    viewModel.Bikes.Add(oModelGroup);
                }
                MakePicker.ItemsSource = viewModel.Bikes;

                // Setting -1 on a picker whose index changes raises its handler with a null item
                // before the new sources are bound.
                MakePicker.SelectedIndex = -1;
                ModelPicker.SelectedIndex = -1;
                TransPicker.SelectedIndex = -1;

                MakePicker.ItemsSource = viewModel.Bikes;
                ModelPicker.ItemsSource = viewModel.Models;

                TransPicker.ItemsSource = viewModel.Transmissions;
                LocationPicker.ItemsSource = viewModel.Locations;
                TypePicker.ItemsSource = viewModel.Types;
                // Chained assignment gives the min and max pickers one shared collection, so both
                // offer identical entries.
                YearMinPicker.ItemsSource = YearMaxPicker.ItemsSource = viewModel.Years;
                PriceMinPicker.ItemsSource = PriceMaxPicker.ItemsSource = viewModel.Pricies;
                KmMinPicker.ItemsSource = KmMaxPicker.ItemsSource = viewModel.Kilometers;


            }
            if (models != null)
            {
                var listModel = models.ToList();
                var listEntry = listModel.Select(n => new VehicleModel
                {
                    Value = n.camp_cod,
                    Label = n.camp_desc
                }).ToList();
                foreach (var oModelGroup in listEntry)
                {
                    viewModel.Models.Add(oModelGroup);
                }
            }
            if (transMission != null)
            {
                var listTrans = transMission.ToList();
                var listEntry = listTrans.Select(n => new VehicleTransmission
                {
                    Value = n.camp_cod,
                    Label = n.camp_desc
                }).ToList();
                foreach (var oModelGroup in listEntry)
                {
                    viewModel.Transmissions.Add(oModelGroup);
                }
            }


            // Unlike the earlier blocks, the Select here is enumerated lazily inside the foreach
            // with no ToList, and the same goes for types below.
            if (locations != null)
            {
                var listType = locations.ToList();
                var listEntry = listType.Select(n => new VehicleLocation
                {
                    Value = n.camp_cod,
                    Label = n.camp_desc
                });

                foreach (var oModelGroup in listEntry)
                {
                    viewModel.Locations.Add(oModelGroup);
                }
            }
            if (types != null)
            {
                var listType = types.ToList();
                var listEntry = listType.Select(n => new VehicleType
                {
                    Value = n.camp_cod,
                    Label = n.camp_desc
                });

                foreach (var oModelGroup in listEntry)
                {
                    viewModel.Types.Add(oModelGroup);
                }
            }
            if (years != null)
            {
                // The leading empty entry is the "no year" choice, which the year handlers map to
                // 0 for the minimum and 9999 for the maximum.
                viewModel.Years.Add("");
                foreach (var oModelGroup in years)
                {
                    viewModel.Years.Add(oModelGroup.yearslabel);
                }
            }
            if (prices != null)
            {
                // The leading 0 is the "no price bound" choice. Every later price string must
                // parse as a decimal.
                viewModel.Pricies.Add(0);
                foreach (var item in prices)
                {
                    viewModel.Pricies.Add(Decimal.Parse(item.price));
                }
            }
            if (kilometers != null)
            {
                // The "<All>" entry sets only Value and Label. The kilometre handlers act on Id
                // and turn any Id of zero or less into 0.
                viewModel.Kilometers.Add(new VehicleKilometer { Value = 0, Label = "<All>" });
                foreach (var item in kilometers)
                {
                    // The same string is parsed twice, once for Id and once for Value, and kept as
                    // the label. For example "50000" gives Id 50000 and Label "50000".
                    var oKm = new VehicleKilometer() { Id = Int32.Parse(item.value), Value = Int32.Parse(item.value), Label = item.value.ToString() };
                    viewModel.Kilometers.Add(oKm);
                }
            }
            TaskBikeIsBusyIndicator();
        }
        /// <summary>
        /// Replaces BikesSearch with the make's ads and appends every returned model. The caller
        /// has already emptied Models, so nothing is duplicated. RetreiveModels receives only the
        /// vehicle type, not the make.
        /// </summary>
        private async Task LoadMakeData(string make)
        {
            TaskBikeIsBusyIndicator();
            var resultadVehicle = (await Task.Run(() => viewModel.RetreiveSearchBikes(make, VehicleType.Bikes, 0)))?.AdsList;
            var models = (await Task.Run(() => viewModel.RetreiveModels(VehicleType.Bikes)))?.Vehicles;
            if (resultadVehicle != null)
            {
                viewModel.BikesSearch = resultadVehicle;
            }
            if (models != null)
            {
                foreach (var oModel in models)
                {
                    viewModel.Models.Add(new VehicleModel { Value = oModel.camp_cod, Label = oModel.camp_desc });
                }
                ModelPicker.IsEnabled = true;
            }
            TaskBikeIsBusyIndicator();
        }
        /// <summary>
        /// Replaces BikesSearch with the model's ads, using the same 0-mode search call as
        /// LoadMakeData, and leaves the other lists alone.
        /// </summary>
        private async Task LoadModelData(string model)
        {
            TaskBikeIsBusyIndicator();
            var resultadVehicle = (await Task.Run(() => viewModel.RetreiveSearchBikes(model, VehicleType.Bikes, 0)))?.AdsList;
            if (resultadVehicle != null)
            {
                viewModel.BikesSearch = resultadVehicle;
            }
            TaskBikeIsBusyIndicator();
        }
        /// <summary>
        /// Same as LoadModelData but with search mode 1. A null response keeps the previous
        /// BikesSearch.
        /// </summary>
        private async Task LoadLocationData(string location)
        {
            TaskBikeIsBusyIndicator();
            var resultadVehicle = (await Task.Run(() => viewModel.RetreiveSearchBikes(location, VehicleType.Bikes, 1)))?.AdsList;
            if (resultadVehicle != null)
            {
                viewModel.BikesSearch = resultadVehicle;
            }
            TaskBikeIsBusyIndicator();
        }
        /// <summary>
        /// Fetches doors and then seats for the body type. Each source is replaced only when its
        /// response is non-null, so a failed call leaves the old list in place.
        /// </summary>
        private async Task LoadBodyTypeData(string bodyYype)
        {
            TaskBikeIsBusyIndicator();
            var resultadBodyType = (await Task.Run(() => viewModel.RetreiveBikeDoors(bodyYype)))?.Vehicles;
            var resultadSeat = (await Task.Run(() => viewModel.RetreiveBikeSeats(bodyYype)))?.Vehicles;
            if (resultadBodyType != null)
            {
                viewModel.DoorsSource = resultadBodyType;
            }
            if (resultadSeat != null)
            {
                viewModel.SeatsSource = resultadSeat;
            }
            TaskBikeIsBusyIndicator();
        }
        #endregion

        #region - Private Methods -
        /// <summary>
        /// Flips instead of setting, so calls must come in pairs. Starting from IsRunning true and
        /// IsVisible false, one call gives false and true, and a second call restores both.
        /// </summary>
        private void TaskBikeIsBusyIndicator()
        {
            BikeBusyIndicator.IsRunning = !BikeBusyIndicator.IsRunning;

            if (BikeBusyIndicator.IsVisible)
                BikeBusyIndicator.IsVisible = false;
            else
                BikeBusyIndicator.IsVisible = true;


            // Both branches set true, so after the first call the results stack stays visible.
            if (!BikeResultsStack.IsVisible)
                BikeResultsStack.IsVisible = true;
            else
                BikeResultsStack.IsVisible = true;
        }
        /// <summary>
        /// "&lt;Any&gt;" stands for no selected make and matches every make. The ad's vehicleType
        /// must parse and equal MoterCycle or MoterCycleScooter; any other type returns false even
        /// under "&lt;Any&gt;".
        /// </summary>
        private bool IsContainMake(VehicleAdId item)
        {
            var sMake = MakePicker.SelectedItem is VehicleMake ? ((VehicleMake)MakePicker.SelectedItem).Value : "<Any>";
            var iVehicleTypeId = Int32.Parse(item.vehicleType);
            bool bReval = (iVehicleTypeId == VehicleType.MoterCycle && (sMake == item.vehicleMake || sMake == "<Any>")) ||
                            (iVehicleTypeId == VehicleType.MoterCycleScooter && (sMake == item.vehicleMake || sMake == "<Any>"));

            return bReval;
        }
        /// <summary>
        /// With a type chosen, its Value must equal the string form of the constant that matches
        /// the ad's numeric vehicleType. Otherwise, or under "&lt;Any&gt;" with a non-matching
        /// type, only "&lt;Any&gt;" passes.
        /// </summary>
        private bool IsContainType(VehicleAdId item)
        {
            var sType = TypePicker.SelectedItem is VehicleType ? ((VehicleType)TypePicker.SelectedItem).Value : "<Any>";
            var iVehicleTypeId = Int32.Parse(item.vehicleType);
            bool bReval = (sType == "<Any>") ||
                            (iVehicleTypeId == VehicleType.MoterCycle && (sType == VehicleType.MoterCycle.ToString())) ||
                            (iVehicleTypeId == VehicleType.MoterCycleScooter && (sType == VehicleType.MoterCycleScooter.ToString()));

            return bReval;
        }
        /// <summary>
        /// Same rule as IsContainType, but reads the body picker's Value and compares it with the
        /// vehicle type constants.
        /// </summary>
        private bool IsContainBoddyat(VehicleAdId item)
        {
            var sBodyType = BodyPicker.SelectedItem is VehicleBodyType ? ((VehicleBodyType)BodyPicker.SelectedItem).Value : "<Any>";
            var iVehicleTypeId = Int32.Parse(item.vehicleType);
            bool bReval = (sBodyType == "<Any>") ||
                            (iVehicleTypeId == VehicleType.MoterCycle && (sBodyType == VehicleType.MoterCycle.ToString())) ||
                            (iVehicleTypeId == VehicleType.MoterCycleScooter && (sBodyType == VehicleType.MoterCycleScooter.ToString()));

            return bReval;
        }
        /// <summary>
        /// Compares against body-type details already loaded into BikeBodyTypeDetails. An ad
        /// without a loaded entry fails whenever a body is chosen.
        /// </summary>
        private bool IsContainBodyType(VehicleAdId item)
        {
            var sBodyType = BodyPicker.SelectedItem is VehicleBodyType ? ((VehicleBodyType)BodyPicker.SelectedItem).Value : "<Any>";
            var bodyTypeDetail = viewModel.BikeBodyTypeDetails.Where(a => a.VehicleId == Int32.Parse(item.vehicleId)).FirstOrDefault();
            return sBodyType == "<Any>" || (bodyTypeDetail != null && bodyTypeDetail.BodyType == sBodyType);
        }
        /// <summary>
        /// Matches the chosen location Value against the ad's state. As in IsContainMake, only
        /// motorcycle and scooter ads can pass.
        /// </summary>
        private bool IsContainLocation(VehicleAdId item)
        {
            var sLocation = LocationPicker.SelectedItem is VehicleLocation ? ((VehicleLocation)LocationPicker.SelectedItem).Value : "<Any>";
            var iVehicleTypeId = Int32.Parse(item.vehicleType);
            bool bReval = (iVehicleTypeId == VehicleType.MoterCycle && (sLocation == item.state || sLocation == "<Any>")) ||
                            (iVehicleTypeId == VehicleType.MoterCycleScooter && (sLocation == item.state || sLocation == "<Any>"));

            return bReval;
        }
        /// <summary>
        /// "&lt;Any&gt;" means no model is selected; otherwise the Value must equal vehicleModel
        /// exactly.
        /// </summary>
        private bool IsContainModel(VehicleAdId item)
        {
            var sModel = ModelPicker.SelectedItem is VehicleModel ? ((VehicleModel)ModelPicker.SelectedItem).Value : "<Any>";
            bool bReval = (sModel == item.vehicleModel || sModel == "<Any>");
            return bReval;
        }
        private bool IsContainTrans(VehicleAdId item)
        {
            var sTrans = TransPicker.SelectedItem is VehicleTransmission ? ((VehicleTransmission)TransPicker.SelectedItem).Value : "<Any>";
            bool bReval = (sTrans == item.vehicleTransmission || sTrans == "<Any>");
            return bReval;
        }
        /// <summary>
        /// Index 0 counts as "all" as well as -1, so the first model in the list can never be used
        /// as a filter.
        /// </summary>
        private bool IsAllModels()
        {
            return ModelPicker.SelectedIndex <= 0;
        }
        /// <summary>
        /// Same rule as IsAllModels: index 0 or -1 means every transmission passes.
        /// </summary>
        private bool IsAllTrans()
        {
            return TransPicker.SelectedIndex <= 0;
        }
        /// <summary>
        /// Copies SortType into the field, then reassigns the caller's list through ref.
        /// </summary>
        private void SortCars(ref List<VehicleAdId> reval)
        {
            selectedSortType = viewModel.SortType;
            switch (selectedSortType)
            {
                case PopAd.eSortType.Yearasc:
                    // Year sorts compare the raw strings, which for equal-length years like "2012"
                    // and "2019" gives numeric order.
                    reval = reval.OrderBy(a => a.vehicleYear).ToList();
                    break;
                case PopAd.eSortType.YearDesc:
                    reval = reval.OrderByDescending(a => a.vehicleYear).ToList();
                    break;
                case PopAd.eSortType.KmAsc:
                    // Mileage and price are parsed so that, for example, 9000 sorts before 10000.
                    // A value that does not parse throws.
                    reval = reval.OrderBy(a => Int32.Parse(a.vehicleMileage)).ToList();
                    break;
                case PopAd.eSortType.KmDesc:
                    reval = reval.OrderByDescending(a => Int32.Parse(a.vehicleMileage)).ToList();
                    break;
                case PopAd.eSortType.PriceAsc:
                    reval = reval.OrderBy(a => Decimal.Parse(a.vehiclePrice)).ToList();
                    break;
                case PopAd.eSortType.PriceDesc:
                    reval = reval.OrderByDescending(a => Decimal.Parse(a.vehiclePrice)).ToList();
                    break;
                case PopAd.eSortType.BodyTypeAsc:
                    // Every listed ad needs an entry in BikeBodyTypeDetails here, because
                    // FirstOrDefault returns null when none exists.
                    reval = reval.OrderBy(a => viewModel.BikeBodyTypeDetails.Where(q => q.VehicleId == Int32.Parse(a.vehicleId)).FirstOrDefault().BodyType).ToList();
                    break;
                // An unknown sort type leaves the caller's list and its order unchanged.
                default:
                    break;
            }
        }
        #endregion

        #region - Layout -
        /// <summary>
        /// Resources must be added before the styles that read them through ThemedColor, and before
        /// CreateFilterPicker and CreateToLabel index into "PickerStyle" and "LabelStyle".
        /// ThemedColor resolves a colour once at build time, whereas SetAppThemeColor on
        /// BikeResultsStack follows later theme changes.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.LightCyan;
            Title = "Bikes Search";

            SortToolItem = new ToolbarItem { IconImageSource = "menu_sort.png", Order = ToolbarItemOrder.Primary };
            SortToolItem.Clicked += SortToolItem_Clicked;
            ToolbarItems.Add(SortToolItem);
            FilterToolItem = new ToolbarItem { IconImageSource = "menu_list.png", Text = "" };
            FilterToolItem.Clicked += FilterToolItem_Clicked;
            ToolbarItems.Add(FilterToolItem);

            Resources.Add("LightPrimaryColor", Color.LightCyan);
            Resources.Add("LightSecondaryColor", Color.Black);
            Resources.Add("LightThirdColor", Color.Black);
            Resources.Add("DarkPrimaryColor", Color.Black);
            Resources.Add("DarkSecondaryColor", Color.Teal);
            Resources.Add("DarkThirdColor", Color.Red);

            Resources.Add("ButtonStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemedColor("LightPrimaryColor", "DarkPrimaryColor") },
                    new Setter { Property = Button.TextColorProperty, Value = ThemedColor("LightSecondaryColor", "DarkSecondaryColor") }
                }
            });
            Resources.Add("PickerStyle", new Style(typeof(Picker))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemedColor("LightPrimaryColor", "DarkPrimaryColor") },
                    new Setter { Property = Picker.TextColorProperty, Value = ThemedColor("LightSecondaryColor", "DarkSecondaryColor") }
                }
            });
            Resources.Add("EntryStyle", new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemedColor("LightPrimaryColor", "DarkPrimaryColor") },
                    new Setter { Property = Entry.TextColorProperty, Value = ThemedColor("LightSecondaryColor", "DarkSecondaryColor") },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = ThemedColor("LightSecondaryColor", "DarkSecondaryColor") }
                }
            });
            Resources.Add("LabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = ThemedColor("LightSecondaryColor", "DarkSecondaryColor") }
                }
            });

            var content = new StackLayout();

            BikeResultsStack = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            BikeResultsStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)Resources["LightPrimaryColor"], (Color)Resources["DarkPrimaryColor"]);
            BikeBusyIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Blue
            };
            BikeResultsStack.Children.Add(BikeBusyIndicator);
            listView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 2,
                    VerticalItemSpacing = 0,
                    HorizontalItemSpacing = 5
                }
            };
            listView.SetBinding(ItemsView.ItemsSourceProperty, "cars");
            var resultsGrid = new Grid();
            resultsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultsGrid.Children.Add(listView);
            BikeResultsStack.Children.Add(resultsGrid);
            content.Children.Add(BikeResultsStack);

            MakePicker = CreateFilterPicker(MakePicker_SelectedIndexChanged);
            ModelPicker = CreateFilterPicker(ModelPicker_SelectedIndexChanged);
            ModelPicker.IsEnabled = false;
            content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { MakePicker, ModelPicker } });

            TransPicker = CreateFilterPicker(TransPicker_SelectedIndexChanged);
            content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { TransPicker } });

            LocationPicker = CreateFilterPicker(LocationPicker_SelectedIndexChanged);
            TypePicker = CreateFilterPicker(TypePicker_SelectedIndexChanged);
            content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { LocationPicker, TypePicker } });

            YearMinPicker = CreateFilterPicker(YearMinPicker_SelectedIndexChanged);
            YearMaxPicker = CreateFilterPicker(YearMaxPicker_SelectedIndexChanged);
            YearItem = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { YearMinPicker, CreateToLabel(), YearMaxPicker } };
            content.Children.Add(YearItem);

            PriceMinPicker = CreateFilterPicker(PriceMinPicker_SelectedIndexChanged);
            PriceToLabel = CreateToLabel();
            PriceMaxPicker = CreateFilterPicker(PriceMaxPicker_SelectedIndexChanged);
            PriceItem = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { PriceMinPicker, PriceToLabel, PriceMaxPicker } };
            content.Children.Add(PriceItem);

            KmMinPicker = CreateFilterPicker(KmMinPicker_SelectedIndexChanged);
            KmMaxPicker = CreateFilterPicker(KmMaxPicker_SelectedIndexChanged);
            KmItem = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { KmMinPicker, CreateToLabel(), KmMaxPicker } };
            content.Children.Add(KmItem);

            BodyPicker = CreateFilterPicker(BodyPicker_SelectedIndexChanged);
            SeatsPicker = CreateFilterPicker(SeatsPicker_SelectedIndexChanged);
            TypeItem = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { BodyPicker, SeatsPicker } };
            content.Children.Add(TypeItem);

            SearchButton = new Button
            {
                Text = "Search",
                Margin = new Thickness(5),
                BackgroundColor = Color.LightGreen,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SearchButton.Clicked += SearchButton_ClickedAsync;
            ClearButton = new Button
            {
                Text = "Clear",
                Margin = new Thickness(5),
                BackgroundColor = Color.White,
                TextColor = Color.Red,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ClearButton.Clicked += ClearButton_Clicked;
            content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { SearchButton, ClearButton } });

            BikeModelBadgeIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.White
            };
            content.Children.Add(BikeModelBadgeIndicator);

            Content = content;
        }
        /// <summary>
        /// A null Application.Current makes the comparison false, so the light key is used. For
        /// example the pair "LightPrimaryColor" and "DarkPrimaryColor" returns LightCyan unless the
        /// requested theme is Dark.
        /// </summary>
        private Color ThemedColor(string lightKey, string darkKey)
        {
            return (Color)Resources[Application.Current?.RequestedTheme == OSAppTheme.Dark ? darkKey : lightKey];
        }
        /// <summary>
        /// Every filter picker shares the size, margin and PickerStyle set here and gets its own
        /// change handler attached. It must run after "PickerStyle" is added to Resources.
        /// </summary>
        private Picker CreateFilterPicker(EventHandler selectedIndexChanged)
        {
            var picker = new Picker
            {
                Margin = new Thickness(2),
                WidthRequest = 100,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
                Style = (Style)Resources["PickerStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            picker.SelectedIndexChanged += selectedIndexChanged;
            return picker;
        }
        /// <summary>
        /// Builds the "to" label placed between each min and max picker. It also depends on
        /// "LabelStyle" already being in Resources.
        /// </summary>
        private Label CreateToLabel()
        {
            return new Label
            {
                Text = "to",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Resources["LabelStyle"],
                HorizontalOptions = LayoutOptions.Center
            };
        }
        #endregion

        #region - Members -
        BikeSearchViewModel viewModel;
        /// <summary>
        /// Recreated on every OnAppearing, and used by the search handler to register its per-ad
        /// checks.
        /// </summary>
        MintPlayer mintPlayer;
        /// <summary>
        /// Mirrors listView.SelectionMode for FilterToolItem_Clicked, starting at None even though
        /// the list is built with Single.
        /// </summary>
        SelectionMode selectionMode = SelectionMode.None;
        /// <summary>
        /// Overwritten from viewModel.SortType by both the sort popup handler and SortCars before
        /// it is read.
        /// </summary>
        PopAd.eSortType selectedSortType = PopAd.eSortType.Yearasc;// Default for start..

        ToolbarItem SortToolItem;
        ToolbarItem FilterToolItem;
        StackLayout BikeResultsStack;
        /// <summary>
        /// Toggled only through TaskBikeIsBusyIndicator, which keeps its IsRunning and IsVisible in
        /// step.
        /// </summary>
        ActivityIndicator BikeBusyIndicator;
        CollectionView listView;
        /// <summary>
        /// The make, model and transmission pickers form a chain: a change upstream clears the view
        /// model's values below it.
        /// </summary>
        Picker MakePicker;
        Picker ModelPicker;
        Picker TransPicker;
        Picker LocationPicker;
        Picker TypePicker;
        StackLayout YearItem;
        Picker YearMinPicker;
        Picker YearMaxPicker;
        StackLayout PriceItem;
        Picker PriceMinPicker;
        /// <summary>
        /// Held in a field, unlike the year and kilometre "to" labels, which are created inline.
        /// </summary>
        Label PriceToLabel;
        Picker PriceMaxPicker;
        StackLayout KmItem;
        Picker KmMinPicker;
        Picker KmMaxPicker;
        StackLayout TypeItem;
        Picker BodyPicker;
        Picker SeatsPicker;
        Button SearchButton;
        Button ClearButton;
        ActivityIndicator BikeModelBadgeIndicator;
        #endregion
    }
}
