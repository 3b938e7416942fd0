/*
 * Runs a used-car search across many listing sites from one form page and shows the combined
 * results in a list. The search button copies every picker's choice into string fields through
 * UpdateGuiItems, clears the shared items collection and awaits GetCarsAsync. GetCarsAsync visits
 * each CarSite in turn, builds that site's search URL, then downloads and decodes its listings. It
 * formats each car's display text and adds the cars that pass Item.Check to items, which the list
 * view is bound to. Choosing a make or model fetches the next picker's entries online,
 * Filter_Clicked switches between the form and the results, and the sort action sheet picks the
 * order SortItems applies, while a search counter kept in DataStore decides when a rating prompt
 * appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using EvvoDex.Services;
using EvvoDex.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Forms;
using System.IO.Compression;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace EvvoDex.Views
{
    public partial class CarPage : ContentPage
    {
        /// <summary>
        /// Shared result list. The constructor makes it the list view's ItemsSource, so each car
        /// added during a search appears as a row at once. SearchButton_Clicked clears it before
        /// every search, and GetCarsAsync and SortItems work on it.
        /// </summary>
        ObservableCollection<Item> items = new ObservableCollection<Item>();
        /// <summary>
        /// Set to each car as GetCarsAsync reaches its filter check, so after a search it holds the
        /// last car that got that far.
        /// </summary>
        Item tempItem = null;

        /// <summary>
        /// Search filters copied from the pickers by UpdateGuiItems and passed to every site's URL
        /// builder and to Item.Check. An empty string means the picker is on its first entry, so
        /// that filter is not applied.
        /// </summary>
        string minYear = "", maxYear = "", make = "", model = "", badge = "", minKm = "", maxKm = "", location = "";
        string type = "", body = "", minPrice = "", maxPrice = "", trans = "", seats = "";

        /// <summary>
        /// Order chosen in SortToolItem_ClickedAsync; it stays sortNone until the user picks
        /// another.
        /// </summary>
        Services.Common.SortBy sort = Services.Common.SortBy.sortNone;
        /// <summary>
        /// True when the next Filter_Clicked call is to show the results. Filter_Clicked flips it
        /// after each call, so the toolbar button alternates between the two views.
        /// </summary>
        bool isSearchView = false;
        /// <summary>
        /// Set to false while a search runs and back to true once GetCarsAsync has finished its
        /// site loop.
        /// </summary>
        bool isSearchFinished = true;
        bool isSorting = false;
        bool isSortNeeded = false;
        string result_label = "";

        /// <summary>
        /// Browser identification sent with every page request made through
        /// Connection.GetHtmlStringAsync in GetCarsAsync.
        /// </summary>
        const string mobile_user_agent = "Mozilla/5.0 (Linux; Android 10; Mobile) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/83.0.4103.106 Mobile Safari/537.36";
        /// <summary>
        /// Image name put in place of a listing image that is empty, longer than 300 characters or
        /// contains an angle bracket.
        /// </summary>
        const string imageNotAvailable = "image_error.png";

        public CarPage()
        {
            InitializeComponent();
            // Binding the observable collection once here means later Add and Clear calls update
            // the list without ItemsSource being set again.
            CarsListView.ItemsSource = items;
            // Each row's view is built by CarRowTemplate, which receives this page.
            CarsListView.ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)new CarRowTemplate(this).LoadDataTemplate() });
        }

        void AddItems(Item carItem)
        {
            // Goes through the same ObservableCollection the list view shows, so the row appears
            // as soon as the car is added, before the remaining sites are searched.
            items.Add(carItem);
        }

        // the picker's choice; the first ("Any ...") means no filter
        static string PickerValue(Picker picker)
        {
            // SelectedIndex is -1 when nothing is chosen and 0 for the first entry, and both yield
            // an empty string. For example, index 3 returns the fourth item's text.
            if (picker.SelectedIndex <= 0)
            {
                return "";
            }
            return picker.Items[picker.SelectedIndex];
        }

        /// <summary>
        /// Must run before GetCarsAsync. The search reads only these fields and never the pickers,
        /// so a picker change after the search starts has no effect on it.
        /// </summary>
        void UpdateGuiItems()
        {
            make = PickerValue(MakePicker);
            model = PickerValue(ModelPicker);
            badge = PickerValue(BadgePicker);
            trans = PickerValue(TransPicker);
            location = PickerValue(LocationPicker);
            minYear = PickerValue(YearMinPicker);
            maxYear = PickerValue(YearMaxPicker);
            // Strips currency and separator characters so only digits remain; for example, an
            // entry written as "$10.000+" becomes "10000". An unset picker stays empty.
            minPrice = PickerValue(PriceMinPicker).Replace("$", "").Replace(".", "").Replace("+", "");
            maxPrice = PickerValue(PriceMaxPicker).Replace("$", "").Replace(".", "").Replace("+", "");
            // Same idea for distances: an entry such as "100.000km" becomes "100000".
            minKm = PickerValue(KmMinPicker).Replace(".", "").Replace("km", "");
            maxKm = PickerValue(KmMaxPicker).Replace(".", "").Replace("km", "");
            type = PickerValue(TypePicker);
            body = PickerValue(BodyPicker);
            seats = PickerValue(SeatsPicker);
        }

        /// <summary>
        /// Shown when the device reports no internet access, before any site is contacted.
        /// </summary>
        async Task ShowNoConnectionErrorMessage()
        {
            await DisplayAlert("No connection", "Please check your internet connection and try again.", "OK");
        }

        /// <summary>
        /// Visits each CarSite value in turn, fetches and decodes its listings, prepares each car's
        /// display fields and adds the cars that pass the filters to items, so the results grow
        /// site by site. A site whose fetch or decoding throws is skipped. Once all sites are done,
        /// the list is sorted and the busy indicator is hidden, and an empty list brings up a
        /// no-results alert. It relies on UpdateGuiItems having filled the filter fields and on the
        /// caller having cleared items.
        /// </summary>
        async Task GetCarsAsync()
        {
            string contents = String.Empty;
            string url = String.Empty;
            string keyword = String.Empty;
            // Counts the cars added to items during this search.
            int placeAdCouner = 0;

            isSearchFinished = false;

            //check for internet
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //no internet
                result_label = "No internet connection..";
                await ShowNoConnectionErrorMessage();
                // Returns before any site is searched, so items stays as the caller left it (empty
                // after SearchButton_Clicked). The busy indicator is not shown and SortItems is
                // not called.
                return;
            }


            // Walks the enum from Drive up to, but not including, LastSite, so sites are searched
            // in the enum's numeric order starting at Drive. Any value in that range without a
            // case below reaches default and is skipped.
            for (CarSite site = CarSite.Drive; site < CarSite.LastSite; site++)
            {
                // A fresh list for each site, so a site that yields nothing adds nothing and
                // earlier sites' cars are not added twice.
                List<Item> carsList = new List<Item>();
                url = String.Empty;
                contents = String.Empty;
                // Progress text naming the current site; it is replaced by a done message once the
                // site has been fetched and decoded without throwing.
                result_label = "Scanning " + site.ToString() + " ";
                // Made visible at the start of every site and hidden only after the whole loop.
                SearchIndicator.IsVisible = true;
                // Lower-cased before the URLs are built; repeating this on each pass leaves the
                // value unchanged.
                trans = trans.ToLower();


                // Everything that can fail for one site sits in this try, so an exception moves
                // straight on to the next site without touching items.
                try
                {
                    switch (site)
                    {
                        case CarSite.CountryCars:                      
                            {
                                // Switches the page's site logo to show which site is being
                                // scanned.
                                SiteImage.Source = "_countrycars.png";
                                // Most sites follow the same three steps. The decoder's static
                                // method turns the filters into a search URL, the page is
                                // downloaded with the mobile browser identification, and a new
                                // decoder instance turns the downloaded text into a list of Item
                                // objects.
                                url = CountryCarsDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                // Awaited before the next step, so the sites are fetched one after
                                // another, never in parallel.
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                CountryCarsDecoder decoderCountryCars = new CountryCarsDecoder();
                                // CountryCars and Drive receive the chosen location as the third
                                // argument, while the other decoders get an empty string there.
                                carsList = decoderCountryCars.ExtractCarsAsync(contents, String.Empty, location, url);
                            }

                            break;

                        case CarSite.Cars24:
                            {
                                SiteImage.Source = "_cars24.png";
                                url = Cars24Decoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                Cars24Decoder decoderCars24 = new Cars24Decoder();
                                carsList = decoderCars24.ExtractCarsAsync(contents, "", "", url);
                            }

                            break;
                        case CarSite.Suttons:
                            {
                                SiteImage.Source = "_suttons.png";
                                url = SuttonsDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                SuttonsDecoder decoderSuttons = new SuttonsDecoder();
                                carsList = decoderSuttons.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.Facebook:
                            {
                                SiteImage.Source = "_facebook.png";
                                url = FacebookDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                // Facebook results come through a different call,
                                // Connection.GetHtmlGzip, and are read as JSON instead of going
                                // through a decoder class.
                                contents = await Connection.GetHtmlGzip(url);

                                // An empty response leaves carsList as the empty list created
                                // above, so this site adds nothing.
                                if (contents != "")
                                {
                                    // The JSON is deserialized straight into Item objects.
                                    carsList = JsonConvert.DeserializeObject<List<Item>>(contents);


                                    // Each Facebook car gets the Facebook logo as its source, and
                                    // its main image is copied into its Images list as an
                                    // ImageItem.
                                    foreach (Item x in carsList)
                                    {
                                        x.Source = "_facebook.png";
                                        ImageItem y = new ImageItem();
                                        y.Source = x.Image;
                                        x.Images.Add(y);
                                    }
                                }
                            }
                            break;


                        case CarSite.TradingPost:
                            {
                                SiteImage.Source = "_tradingpost.png";
                                url = TradingPostDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                TradingPostDecoder decoderTradingPost = new TradingPostDecoder();
                                carsList = decoderTradingPost.ExtractCarsAsync(contents, String.Empty, String.Empty, url);
                            }

                            break;

                        case CarSite.eBay:
                            {
                                SiteImage.Source = "_ebay.png";
                                url = EbayDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                EbayDecoder decoderEbay = new EbayDecoder();
                                carsList = decoderEbay.ExtractCarsAsync(contents, String.Empty, String.Empty, url);
                            }

                            break;
                        case CarSite.CarSales:
                            {
                                SiteImage.Source = "_carsales.png";
                                url = CarSalesDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                CarSalesDecoder decoderCarSales = new CarSalesDecoder();
                                carsList = decoderCarSales.ExtractCarsAsync(contents, String.Empty, String.Empty, url);
                            }

                            break;


                        case CarSite.Drive:
                            {
                                SiteImage.Source = "_drive.png";
                                url = DriveDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                DriveDecoder decoderDrive = new DriveDecoder();
                                carsList = decoderDrive.ExtractCarsAsync(contents, String.Empty, location, url);
                            }

                            break;

                        case CarSite.Graysonline:
                            {
                                SiteImage.Source = "_graysonline.png";
                                url = GraysDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                GraysDecoder decoderGrays = new GraysDecoder();
                                carsList = decoderGrays.ExtractCarsAsync(contents, String.Empty, String.Empty, url);
                            }

                            break;

                        case CarSite.CarCity:
                            {
                                SiteImage.Source = "_carcity.png";
                                url = CarCityDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                CarCityDecoder decoderCarCity = new CarCityDecoder();
                                carsList = decoderCarCity.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;


                        case CarSite.Toyota:
                            {
                                SiteImage.Source = "_toyota.png";
                                url = ToyotaDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                ToyotaDecoder decoderToyota = new ToyotaDecoder();
                                carsList = decoderToyota.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.MotorFind:
                            {
                                SiteImage.Source = "_motorfind.png";
                                url = MotorFindDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                MotorFindDecoder decoderMotorFind = new MotorFindDecoder();
                                carsList = decoderMotorFind.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.BMW:
                            {
                                SiteImage.Source = "_bmw.png";
                                url = BmwDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                BmwDecoder decoderBmw = new BmwDecoder();
                                carsList = decoderBmw.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.JohnhughesVolkswagen:
                            {
                                SiteImage.Source = "_vw.png";
                                url = JohnhughesVolkswagenDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                JohnhughesVolkswagenDecoder decoderVolkswage = new JohnhughesVolkswagenDecoder();
                                carsList = decoderVolkswage.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.Audi:
                            {
                                SiteImage.Source = "_audi.png";
                                url = AudiSearchDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                AudiSearchDecoder decoderAudi = new AudiSearchDecoder();
                                carsList = decoderAudi.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.Alliance:
                            {
                                SiteImage.Source = "_alliance.png";
                                url = AllianceDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                AllianceDecoder decoderAlliance = new AllianceDecoder();
                                carsList = decoderAlliance.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.ShopForCars:
                            {
                                SiteImage.Source = "_shopforcars.png";
                                url = ShopforcarsDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                ShopforcarsDecoder decoderShopforcars = new ShopforcarsDecoder();
                                carsList = decoderShopforcars.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.F3:
                            {
                                SiteImage.Source = "_f3.png";
                                url = F3Decoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                F3Decoder decoderF3 = new F3Decoder();
                                carsList = decoderF3.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.CarNet:
                            {
                                SiteImage.Source = "_carnet.png";
                                url = CarnetDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                CarnetDecoder decoderCarnet = new CarnetDecoder();
                                carsList = decoderCarnet.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.Merc:
                            {
                                SiteImage.Source = "_merc.png";
                                url = MercDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                MercDecoder decoderMerc = new MercDecoder();
                                carsList = decoderMerc.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.GumTree:
                            {
                                SiteImage.Source = "_gumtree.png";
                                url = GumtreeDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                GumtreeDecoder decoderGumtree = new GumtreeDecoder();
                                carsList = decoderGumtree.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.CarsGuide:
                            {
                                SiteImage.Source = "_carsguide.png";
                                url = CarsGuideDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                CarsGuideDecoder decoderCarsguide = new CarsGuideDecoder();
                                carsList = decoderCarsguide.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.AutoTrader:
                            {
                                SiteImage.Source = "_autotrader.png";
                                url = AutotraderDecoder.GetCarUrlFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword);
                                contents = await Connection.GetHtmlStringAsync(url, HttpMethod.Get, true, mobile_user_agent);
                                AutotraderDecoder decoderSAutotrader = new AutotraderDecoder();
                                carsList = decoderSAutotrader.ExtractCarsAsync(contents, String.Empty, String.Empty, url);

                            }

                            break;
                        case CarSite.Pickles:
                            {
                                SiteImage.Source = "_pickles.png";
                                // Pickles and Manheim build the search, fetch it and decode it in
                                // one call that returns the cars directly; the last argument is 0
                                // for both.
                                carsList = PickelsDecoder.GetCarsFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword, 0);
                            }

                            break;
                        case CarSite.Manheim:
                            {
                                SiteImage.Source = "_manheim.png";
                                carsList = ManheimDecoder.GetCarsFromSearch(minYear, maxYear, make, model, badge, minKm, maxKm, location, type, body, minPrice, maxPrice, trans, seats, keyword, 0);
                            }

                            break;

                        default:
                            // Inside a switch that sits in a for loop, continue moves to the next
                            // site, skipping the done label and the car processing.
                            continue;

                    }
                }
                catch (Exception ex)
                {
                    //a site whose request or page fails is skipped; the other sites are still searched
                    Console.WriteLine(ex.Message);
                    continue;
                }




                // Reached only when this site's fetch and decoding completed without throwing.
                result_label = "Scanning " + site.ToString() + " done..";
               //we show final result after decoding each cat
                if (carsList!=null && carsList.Count >0)
                {

                    foreach (Item x in carsList)
                    {

                        // Null entries in a site's list are passed over.
                        if (x != null)
                        {
                            //prepare what to show for each car
                            if (x.YearInt == -1)
                            {
                                // A YearInt of -1 marks an unknown year, so the description leaves
                                // it out. For example, YearInt 2015 with make M, model X and badge
                                // B gives "2015 M X B", while -1 gives "M X B".
                                x.Description = x.Make + " " + x.Model + " " + x.Badge;
                            }
                            else
                            {
                                x.Description = x.YearInt + " " + x.Make + " " + x.Model + " " + x.Badge;
                            }

                            // A PriceInt of -1 marks an unknown price, which is shown as blank.
                            if (x.PriceInt == -1)
                            {
                                x.Price = "";
                            }
                            else
                            {
                                // C0 formats the value as currency with no decimals in the current
                                // culture; for example, 15990 becomes "$15,990" under en-US.
                                x.Price = String.Format("{0:C0}", x.PriceInt);
                            }

                            // Zero or negative distances are treated as unknown and shown as a
                            // dash.
                            if (x.KmInt > 0)
                            {
                                // N0 adds group separators with no decimals; for example, 123456
                                // gives "123,456km" in an English culture.
                                x.Km = String.Format("{0:N0}km", x.KmInt);
                            }
                            else
                            {
                                x.Km = "  -";
                            }

                            // Only InvalidOperationException is caught here, and it skips the rest
                            // of this car but not the other cars.
                            try
                            {
                                // An image value is replaced when it is an empty string, longer
                                // than 300 characters, or contains < or >.
                                if (x.Image == String.Empty || x.Image.Length>300 || x.Image.Contains("<") || x.Image.Contains(">"))
                                {
                                    x.Image = imageNotAvailable;
                                }

                                Console.WriteLine("img:" + x.Image + " source:" + x.Site);
                                tempItem = x;


                                // Each car is checked against the same filter fields used to build
                                // the URL. Only cars for which Item.Check returns true are marked
                                // and added, and the rest are skipped.
                                if (Item.Check(x, minYear, maxYear, make, model, badge, minKm, maxKm, location, type, seats, body, minPrice, maxPrice, trans, keyword))
                                {
                                    // The star icon shows whether the listing URL is among the
                                    // favorites kept in DataStore.
                                    if (DataStore.IsFavorite(x.Url))
                                    {
                                        x.FavSource = "star_on.png";
                                    }
                                    else
                                    {
                                        x.FavSource = "star_off.png";
                                    }

                                    x.Type = ItemType.CarsType;
                                    placeAdCouner += 1;

                                    // Adding here, inside the site loop, shows each site's matches
                                    // before the later sites are fetched.
                                    AddItems(x);
                                }
                                else
                                {
                                    continue;
                                }


                            }
                            catch (InvalidOperationException e)
                            {
                                Console.WriteLine(e.Message);
                            }

                        }

                    } //end of item loop
                }

            } //end of tread for loop

            // Applies the order chosen in the sort action sheet to all collected cars, once every
            // site has been processed.
            SortItems();
            isSearchFinished = true;
            SearchIndicator.IsVisible = false;

            // Counted after all sites, so the alert appears once per search, not once for each
            // empty site.
            if(items.Count==0)
            {
                await DisplayAlert("Info", "Your search returned no results. Please adjust your search.", "Thanks");
            }
        }

        /// <summary>
        /// Runs a full search from the form. It reads the pickers, switches to the results view,
        /// clears the old results and runs GetCarsAsync. It then updates the search counter that
        /// drives the rating prompt. Exceptions escaping GetCarsAsync are caught and written to the
        /// console.
        /// </summary>
        async void SearchButton_Clicked(object sender, EventArgs e)
        {

            // Copies the picker choices first, since GetCarsAsync reads only the fields.
            UpdateGuiItems();
            CarResultsStack.IsVisible = true;
            isSearchView = true;
            // Setting the flag first forces Filter_Clicked into its results branch. Filter_Clicked
            // then flips the flag to false, so the next toolbar tap returns to the form.
            Filter_Clicked(this, null); //show results view

            isSearchFinished = false;

            // Hides the search form controls while the results are shown.
            ShowHideGuiItems(false);

            // Removes the old results so this search's cars are not mixed with the previous
            // search's cars.
            lock (items)
            {
                items.Clear();
            }

            try
            {
                await GetCarsAsync();
            }
            catch(NullReferenceException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            //alert user to rate us - every 5 search
            if (DataStore.WelcomeMessage == "4")
            {

                // DataStore.WelcomeMessage holds the search count as text. Starting from an empty
                // or unparsable value, the else branch stores "1", then "2", "3" and "4", and the
                // next search sees "4" and shows this prompt instead of counting. DisplayAlert
                // returns true for "Needs work" and false for "Love it!".
                bool result = await DisplayAlert("How are we doing?", "Whether you love us or feel we could be doing better, we want to know!", "Needs work", "Love it!");

               

                string url = "";

                // Choosing "Love it!" opens the store page for the current platform and sets the
                // count to 5, which later searches keep raising past 4.
                if (result == false)
                {

                    if (Device.OS == TargetPlatform.Android)
                    {
                        url = "market://details?id=YOUR_ANDROID_APP_ID";
                    }
                    else if (Device.OS == TargetPlatform.iOS)
                    {
                        url = "https://apps.apple.com/tt/app/idYOUR_IOS_APP_ID"; 
                    }


                    DataStore.WelcomeMessage = "5"; // never show again

                    await Xamarin.Essentials.Browser.OpenAsync(url);
                }
                else
                {
                    // Choosing "Needs work" resets the count to 0. Four more counted searches then
                    // bring it back to "4", and the fifth search shows the prompt again.
                    DataStore.WelcomeMessage = "0";
                }

               


            }
            else //count search
            {
                // TryParse leaves count at 0 when the stored text is not a number, so counting
                // starts over at 1.
                int count = 0;
                int.TryParse(DataStore.WelcomeMessage, out count);
                count++;
                DataStore.WelcomeMessage = count.ToString();
            }


         




        }

        /// <summary>
        /// Gzip-compresses the UTF-8 bytes of text and returns them as Base64, with the
        /// uncompressed byte length stored in the first four bytes ahead of the gzip data. For
        /// example, "abc" is 3 bytes, so the first four bytes hold the integer 3 in BitConverter's
        /// machine byte order, followed by the gzip stream.
        /// </summary>
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen is true so the memory stream stays usable after the gzip stream is
            // disposed. Disposal writes the last compressed bytes, so the data is read only after
            // this block.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            // Rewinds the stream so the Read below starts at the first compressed byte.
            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            // Four extra bytes at the front make room for the length prefix.
            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            // Writes the original byte count, not the compressed one, into those first four bytes.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        void fabBtn_Clicked(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Downloads url with a new HttpClient and returns the response body as text, whatever the
        /// HTTP status code. An empty url, or any exception during the request or the read, gives
        /// an empty string, so a failure and an empty page look the same to the caller.
        /// </summary>
        async Task<string> LoadUrlAsync(string url)
        {
            if (url == "")
            {
                return "";
            }

            try
            {
                // The client, response and content are disposed once the body has been read or an
                // exception leaves the block.
                using (var client = new HttpClient())
                {
                    using (var response = await client.GetAsync(url))
                    {
                        using (var content = response.Content)
                        {
                            return await content.ReadAsStringAsync();
                        }
                    }
                }

            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Fills ModelPicker with the models of make, fetched through OnlineItemDatabase.
        /// MakePicker_SelectedIndexChanged starts it without awaiting, so several loads can run at
        /// once. The check after the download stops an older load from overwriting the picker once
        /// a different make has been chosen.
        /// </summary>
        private async void LoadCarModels(string make)
        {
            if (make == string.Empty)
            {
                //user selected any make
                return;
            }

            //update ui - while loading models
            CarModelBadgeIndicator.IsVisible = true;
            // While the request is under way, the picker is disabled and shows a single
            // placeholder entry.
            ModelPicker.IsEnabled = false;
            ModelPicker.Items.Clear();
            ModelPicker.Items.Add("Loading models..");
            ModelPicker.SelectedIndex = 0;
            string url = String.Empty;



            //make url based on make
            url = OnlineItemDatabase.GetUrlFromCarMake(make);

           
            //convert site url into html
            string html = "";

            // Downloads through GetHtmlGzip, using the URL from GetUrlFromCarMake above.
            html = await Connection.GetHtmlGzip(url);

            //another make was picked meanwhile: its own models fill the picker
            if (MakePicker.SelectedIndex > 0 && MakePicker.Items[MakePicker.SelectedIndex] != make)
            {
                // When the make picker has been moved back to its first entry in the meantime, the
                // condition above is false and this load still fills the picker.
                return;
            }

            //parse html and get all cat from *carModels list
            List<string> models = new List<string>();
            //extract models from json
            models = OnlineItemDatabase.GetCarModelsFromHtml(html, make);


            // Entry 0 is "Any Model", which PickerValue turns into no filter. Selecting it can
            // fire ModelPicker_SelectedIndexChanged, which loads nothing for index 0.
            ModelPicker.Items.Clear();
            ModelPicker.Items.Add("Any Model");
            ModelPicker.SelectedIndex = 0;

            foreach (string cat in models)
            {
                ModelPicker.Items.Add(cat);
            }

            // Enabled again only after the real list is filled, so no choice can be made from the
            // placeholder list.
            ModelPicker.IsEnabled = true;
            CarModelBadgeIndicator.IsVisible = false;

        }

        /// <summary>
        /// Fills BadgePicker with the badges for make and model. It shows a placeholder entry and
        /// downloads through GetHtmlGzip, then lists "Any Badge" followed by the parsed badges.
        /// </summary>
        private async void LoadCarBadges(string make, string model)
        {
            CarModelBadgeIndicator.IsVisible = true;
            BadgePicker.IsEnabled = false;
            BadgePicker.Items.Clear();
            BadgePicker.Items.Add("Loading badges..");
            BadgePicker.SelectedIndex = 0;
            BadgePicker.IsEnabled = false;

            string url = string.Empty;



            //make url based on make and model
            url = OnlineItemDatabase.GetUrlFromCarMakeModel(make, model);


            //convert site url into html
            string html = "";

            // Same download path as the model list, with a URL built from both make and model.
            html = await Connection.GetHtmlGzip(url);


            //parse html and get all cat from *carmodels list
            List<string> badges = new List<string>();
           
            badges = OnlineItemDatabase.GetCarBadgesFromHtml(html,make,model);


            // Entry 0 is "Any Badge", which PickerValue reads as no badge filter.
            BadgePicker.Items.Clear();
            BadgePicker.Items.Add("Any Badge");
            BadgePicker.SelectedIndex = 0;

            foreach (string cat in badges)
            {
                BadgePicker.Items.Add(cat);
            }

            BadgePicker.IsEnabled = true;
            CarModelBadgeIndicator.IsVisible = false;

        }



        /// <summary>
        /// Whenever the make changes, the model and badge pickers are reset to their first entry
        /// and disabled. Models are loaded only for a real make, not for the first entry, and
        /// LoadCarModels enables ModelPicker again when it finishes.
        /// </summary>
        void MakePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (MakePicker == null) return;

            ModelPicker.IsEnabled = false;
            BadgePicker.IsEnabled = false;

            // Resetting the model index can fire ModelPicker_SelectedIndexChanged, which loads
            // nothing for index 0.
            ModelPicker.SelectedIndex = 0;
            BadgePicker.SelectedIndex = 0;

            if (MakePicker.SelectedIndex > 0)
            {

                LoadCarModels(MakePicker.Items[MakePicker.SelectedIndex]);


            }
        }

        void ModelPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (ModelPicker == null)
                return;

            // Badges are loaded only when both a specific model and a specific make are chosen.
            if (ModelPicker.SelectedIndex > 0)
            {

                if (MakePicker.SelectedIndex > 0)
                {

                    LoadCarBadges(MakePicker.Items[MakePicker.SelectedIndex], ModelPicker.Items[ModelPicker.SelectedIndex]);

                }
            }

        }

        void BadgePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void TransPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void LocationPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void YearMinPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void YearMaxPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void PriceMinPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void TypePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void PriceMaxPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void KmMinPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void KmMaxPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void BodyPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        void SeatsPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Puts every filter picker back on its first entry, which UpdateGuiItems reads as no
        /// filter. If a make was set, resetting it runs MakePicker_SelectedIndexChanged, which
        /// disables the model and badge pickers without loading anything.
        /// </summary>
        void ClearButton_Clicked(System.Object sender, System.EventArgs e)
        {
            MakePicker.SelectedIndex = 0;
            ModelPicker.SelectedIndex = 0;
            BadgePicker.SelectedIndex = 0;
            LocationPicker.SelectedIndex = 0;
            YearMinPicker.SelectedIndex = 0;
            YearMaxPicker.SelectedIndex = 0;
            PriceMinPicker.SelectedIndex = 0;
            PriceMaxPicker.SelectedIndex = 0;
            KmMinPicker.SelectedIndex = 0;
            KmMaxPicker.SelectedIndex = 0;
            BodyPicker.SelectedIndex = 0;
            TransPicker.SelectedIndex = 0;
            SeatsPicker.SelectedIndex = 0;
            TypePicker.SelectedIndex = 0;

        }

        //price min changed event
        void PriceMinPicker_SelectedIndexChanged_1(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Toggles between the results list and the search form. The results branch shows the
        /// filter icon and an enabled sort button and hides the form controls. The other branch
        /// shows the list icon, hides the results, disables sorting and shows the form.
        /// </summary>
        void Filter_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isSearchView == true)
            {
                FilterToolItem.IconImageSource = Services.Common.filterImageSource;
                CarResultsStack.IsVisible = true;
                FilterToolItem.IsEnabled = true;
                SortToolItem.IsEnabled = true;
                SortToolItem.IconImageSource = Services.Common.sortImageSource;

                ShowHideGuiItems(false);
                
            }
            else
            {
                FilterToolItem.IconImageSource = Services.Common.listImageSource;
                CarResultsStack.IsVisible = false;
                FilterToolItem.IsEnabled = true;
                SortToolItem.IsEnabled = false;
                SortToolItem.IconImageSource = "";
                ShowHideGuiItems(true);
                
            }


            // Flipped last, so the flag always names the view the next call will show.
            isSearchView = !isSearchView;
        }

        /// <summary>
        /// Lets the user pick a sort order from an action sheet and applies it right away through
        /// SortItems.
        /// </summary>
        async void SortToolItem_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            // The cancel text is "None" and there is no destructive button. The returned string is
            // the text of the tapped button, which is matched against the labels below.
            string choice = await DisplayActionSheet("Sort By", "None",null,"Price (Low to High)","Price (High to Low)","Kms (Low to High)","Kms (High to Low)","Year (Low to High)","Year (High to Low)");
                
            // Set to true unless "None" is picked. A returned value that matches no case leaves
            // sort unchanged while this flag stays true.
            isSortNeeded = true;

            switch (choice)
            {
                case "None":
                    sort = Services.Common.SortBy.sortNone;
                    isSortNeeded = false;
                    break;
                case "Price (Low to High)":
                    sort = Services.Common.SortBy.sortPriceLowHigh;
                    break;
                case "Price (High to Low)":
                    sort = Services.Common.SortBy.sortPriceHighLow;
                    break;

                case "Kms (Low to High)":
                    sort = Services.Common.SortBy.sortKmLowHigh;
                    break;
                case "Kms (High to Low)":
                    sort = Services.Common.SortBy.sortKmHighLow;
                    break;

                case "Year (Low to High)":
                    sort = Services.Common.SortBy.sortYearLowHigh;
                    break;
                case "Year (High to Low)":
                    sort = Services.Common.SortBy.sortYearHighLow;
                    break;
            }

            // Also runs for "None", with sort then set to sortNone.
            SortItems();
        }
    }
}
