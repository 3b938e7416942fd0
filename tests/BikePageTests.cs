/*
 * Drives the bike search page against a local HTTP listener serving the sample pages under
 * Pages/Bike on port 8202, with EVVODEX_SITES pointed at it. Each test builds a fresh App, finds
 * BikePage through AppTests.MenuPages, reaches private controls by reflection and fires their
 * events. Because the page's handlers are async, each step then polls with WaitFor until the view
 * model settles. SortType is cleared before and after each test. The guide prompt time setting
 * decides whether a guide modal comes before the pickers load.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.ViewModels;
using EvvoDex.Views;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace EvvoDex.Tests
{
    // the bike page against the sample pages of tests/Pages (bike sites and the stock server)
    public class BikePageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test starts and stops its own listener.
        /// </summary>
        HttpListener sites;
        /// <summary>
        /// Holds the earlier EVVODEX_SITES value for Dispose to put back; a null value removes the
        /// variable again.
        /// </summary>
        string oldSites;

        public BikePageTests()
        {
            // the page's async handlers go on the thread pool while a test waits
            SynchronizationContext.SetSynchronizationContext(null);
            // The port is fixed, so two tests could not both listen at once; the assembly-wide
            // parallelization switch in AppTests.cs keeps them in sequence.
            sites = Sites.Program.Start(Path.Combine(AppContext.BaseDirectory, "Pages", "Bike"), 8202);
            oldSites = Environment.GetEnvironmentVariable("EVVODEX_SITES");
            Environment.SetEnvironmentVariable("EVVODEX_SITES", "http://127.0.0.1:8202");
            // Clearing SortType makes each test start from the default sort order.
            CrossSettings.Current.Remove("SortType");
        }

        public void Dispose()
        {
            // Stopping and closing releases port 8202 so the next test's constructor can bind it.
            sites.Stop();
            sites.Close();
            Environment.SetEnvironmentVariable("EVVODEX_SITES", oldSites);
            CrossSettings.Current.Remove("SortType");
        }

        static T Field<T>(BikePage page, string name)
        {
            // GetField returns null for a name the page does not declare, so a wrong name throws a
            // NullReferenceException here.
            return (T)typeof(BikePage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        static void WaitFor(Func<bool> done)
        {
            // Gives up after 200 tries of 50 ms, about ten seconds, without throwing; a timeout
            // shows only as the assertions that follow failing.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(50);
            }
        }

        static List<string> Titles(BikeSearchViewModel vm)
        {
            List<string> titles = new List<string>();
            // The cars collection holds Bike items.
            foreach (Bike bike in vm.cars)
            {
                titles.Add(bike.Title);
            }
            return titles;
        }

        // the page as the app holds it, shown with its pickers filled (guide already seen)
        static BikePage OpenPage()
        {
            // A current round-trip timestamp stands for a recent prompt. SendAppearing then loads
            // the pickers at once instead of stopping at the guide, which the first test shows
            // happens when the setting is missing.
            CrossSettings.Current.AddOrUpdateValue("GuidePageLastPromptTime", DateTime.Now.ToString("o"));
            BikePage page = (BikePage)AppTests.MenuPages(new App()).Find(p => p is BikePage);
            page.SendAppearing();
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            // Kilometers is the list the tests take as the sign that loading has finished.
            WaitFor(() => vm.Kilometers.Count > 0);
            return page;
        }

        // the phone's main thread: what is posted to it runs there, in turn
        class MainThread : SynchronizationContext
        {
            /// <summary>
            /// GetConsumingEnumerable blocks while the queue is empty, so the thread waits for work
            /// for as long as the process runs. Being a background thread, it does not keep the
            /// process alive.
            /// </summary>
            BlockingCollection<Action> posted = new BlockingCollection<Action>();
            public Thread Thread;
            /// <summary>
            /// Keeps only the latest exception; the loop goes on after a failure, so later posts
            /// still run.
            /// </summary>
            public Exception Failure;

            public MainThread()
            {
                Thread = new Thread(() =>
                {
                    // Installing itself on its own thread makes awaits begun there resume through
                    // Post, back on this same thread.
                    SetSynchronizationContext(this);
                    foreach (Action action in posted.GetConsumingEnumerable())
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            Failure = ex;
                        }
                    }
                });
                Thread.IsBackground = true;
                Thread.Start();
            }

            /// <summary>
            /// Posts are queued, not run inline, so callbacks run one at a time in the order they
            /// arrive.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Add(() => d(state));
            }

            /// <summary>
            /// Blocks the caller until the action has run. The event is set in finally, so a
            /// throwing action does not hang the caller. Calling Run from this thread itself would
            /// wait forever, because the queued action sits behind the waiting one.
            /// </summary>
            public void Run(Action action)
            {
                ManualResetEventSlim done = new ManualResetEventSlim();
                posted.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>
        /// The index counts into the make picker's items: 0 is Ducati and 1 is KTM in the sample
        /// pages.
        /// </summary>
        static void PickMake(BikePage page, int index)
        {
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            Field<Picker>(page, "MakePicker").SelectedIndex = index;
            WaitFor(() => vm.SelectedMake != null);
        }

        [Fact]
        public void GuideThenMakeSearchSortStarShareClear()
        {
            // With no prompt time stored, appearing shows the guide first.
            CrossSettings.Current.Remove("GuidePageLastPromptTime");
            BikePage page = (BikePage)AppTests.MenuPages(new App()).Find(p => p is BikePage);
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            Picker makes = Field<Picker>(page, "MakePicker");

            page.SendAppearing();
            GuidePage guide = (GuidePage)page.Navigation.ModalStack[0];
            // The pickers stay unfilled while the guide is open.
            Assert.Null(makes.ItemsSource);
            ((Button)((StackLayout)guide.Content).Children[1]).SendClicked();
            // Clicking the guide's second child closes it and stores a prompt time; only after
            // that do the pickers fill.
            Assert.Empty(page.Navigation.ModalStack);
            Assert.NotEqual("", CrossSettings.Current.GetValueOrDefault("GuidePageLastPromptTime", ""));
            WaitFor(() => vm.Kilometers.Count > 0);
            Assert.Equal(new[] { "Ducati", "KTM" }, new[] { makes.ItemsSource[0].ToString(), makes.ItemsSource[1].ToString() });

            PickMake(page, 0);
            Button search = Field<Button>(page, "SearchButton");
            ActivityIndicator busy = Field<ActivityIndicator>(page, "BikeBusyIndicator");
            search.SendClicked();
            // Waits for both the six results and the busy indicator to hide, so the results stack
            // is checked after loading ends.
            WaitFor(() => vm.cars.Count == 6 && !busy.IsVisible);
            Assert.True(Field<StackLayout>(page, "BikeResultsStack").IsVisible);
            List<string> found = Titles(vm);
            Assert.Equal(6, found.Count);
            // With Ducati picked, the KTM bike is left out.
            Assert.DoesNotContain("2020 KTM Duke", found);
            Assert.Contains("2015 Ducati Multistrada 1200", found);
            Assert.Contains("2021 Ducati Panigale", found);
            // eBay gives neither km nor, here, a price
            Bike scrambler = vm.cars.First(b => b.Title == "2014 Ducati Scrambler Icon");
            Assert.Equal(new[] { "  -", "" }, new[] { scrambler.Km, scrambler.Price });

            Field<ToolbarItem>(page, "SortToolItem").SendClicked();
            // The sort toolbar item opens a PopAd whose layout holds only buttons, one per sort
            // name; clicking PriceDesc also closes it.
            PopAd popup = (PopAd)PopupNavigation.PopupStack[0];
            foreach (View view in ((StackLayout)popup.Content).Children)
            {
                if (((Button)view).Text == "PriceDesc")
                {
                    ((Button)view).SendClicked();
                }
            }
            Assert.Empty(PopupNavigation.PopupStack);
            search.SendClicked();
            // The new sort applies only after another search, so the test waits for the dearest
            // bike to come first.
            WaitFor(() => vm.cars[0].PriceInt == 19990);
            List<int> prices = new List<int>();
            foreach (Bike bike in vm.cars)
            {
                prices.Add(bike.PriceInt);
            }
            // The bike without a price has PriceInt -1, so it ends up last in descending order.
            Assert.Equal(new List<int> { 19990, 12500, 11000, 9990, 8500, -1 }, prices);
            // the make's bikes loaded afresh, searched with the same sort
            Field<Picker>(page, "MakePicker").SelectedIndex = 1;
            WaitFor(() => vm.SelectedMake == "KTM");
            Field<Picker>(page, "MakePicker").SelectedIndex = 0;
            // The busy check waits out the reload that switching back to Ducati starts.
            WaitFor(() => vm.SelectedMake == "Ducati" && !busy.IsVisible);
            search.SendClicked();
            WaitFor(() => vm.cars.Count == 6 && !busy.IsVisible);
            // The sort chosen earlier still holds after the make's bikes reload.
            Assert.Equal(19990, vm.cars[0].PriceInt);
            Assert.Equal(-1, vm.cars[5].PriceInt);

            // Builds the first result's row. Its second child holds the action buttons: index 1
            // shares and index 2 toggles the favorite.
            Grid row = (Grid)Field<CollectionView>(page, "listView").CreateRow(0);
            StackLayout actions = (StackLayout)row.Children[1];
            Bike first = vm.cars[0];
            ((ImageButton)actions.Children[2]).SendClicked();
            // Favorites are looked up by the bike's Url.
            Assert.True(DataStore.IsFavorite(first.Url));
            Assert.Equal("favorite.png", first.FavSource);
            ((ImageButton)actions.Children[2]).SendClicked();
            // The second click removes the favorite again, so the test leaves none behind.
            Assert.False(DataStore.IsFavorite(first.Url));

            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                ((ImageButton)actions.Children[1]).SendClicked();
            }
            finally
            {
                Console.SetOut(console);
            }
            // After the descending sort, the first row is the Panigale at 19990.
            Assert.Contains("[share] title: 2021 Ducati Panigale", output.ToString());
            Assert.Contains("url: https://www.bikebiz.com.au/used-bikes/ducati-panigale-v2-501", output.ToString());

            Field<Button>(page, "ClearButton").SendClicked();
            // Clear resets the make picker to no selection and the view model's make to null.
            Assert.Equal(-1, makes.SelectedIndex);
            Assert.Null(vm.SelectedMake);
        }

        [Fact]
        public void LoadersChangeThePageOnTheMainThreadFillEachListOnceAndOpenTheModels()
        {
            // A fresh prompt time skips the guide.
            CrossSettings.Current.AddOrUpdateValue("GuidePageLastPromptTime", DateTime.Now.ToString("o"));
            MainThread main = new MainThread();
            BikePage page = null;
            // The page is built on the main thread, so its handlers start there.
            main.Run(() => page = (BikePage)AppTests.MenuPages(new App()).Find(p => p is BikePage));
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            ActivityIndicator busy = Field<ActivityIndicator>(page, "BikeBusyIndicator");
            Picker models = Field<Picker>(page, "ModelPicker");
            bool offMain = false;
            // The flag is set by any change event raised on another thread; |= keeps it true once
            // it is set.
            busy.PropertyChanged += (s, e) => offMain |= Thread.CurrentThread != main.Thread;
            vm.Kilometers.CollectionChanged += (s, e) => offMain |= Thread.CurrentThread != main.Thread;
            vm.cars.CollectionChanged += (s, e) => offMain |= Thread.CurrentThread != main.Thread;

            // Continuations of the async load come back through Post, so they run on the main
            // thread.
            main.Run(page.SendAppearing);
            WaitFor(() => vm.Kilometers.Count > 0 && !busy.IsVisible);
            // Takes the list sizes after the first load.
            int[] counts = { vm.Models.Count, vm.Years.Count, vm.Pricies.Count, vm.Kilometers.Count };
            // back from another page: the lists are filled afresh
            main.Run(page.SendAppearing);
            WaitFor(() => !busy.IsVisible);
            // Equal sizes show the second appearing refilled the lists rather than appending to
            // them.
            Assert.Equal(counts, new[] { vm.Models.Count, vm.Years.Count, vm.Pricies.Count, vm.Kilometers.Count });

            // The model picker stays disabled until a make is chosen.
            Assert.False(models.IsEnabled);
            main.Run(() => Field<Picker>(page, "MakePicker").SelectedIndex = 0);
            WaitFor(() => vm.SelectedMake != null && !busy.IsVisible);
            Assert.NotEmpty(vm.cars);
            Assert.True(models.IsEnabled);
            // For Ducati, the second model entry is Monster.
            Assert.Equal("Monster", models.ItemsSource[1].ToString());
            Assert.False(offMain);
            // A null Failure means no posted callback threw.
            Assert.Null(main.Failure);
        }

        [Fact]
        public void SearchKeepsOnlyBikesOfThePickedYearKmPriceAndLocation()
        {
            BikePage page = OpenPage();
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            PickMake(page, 0);
            // Location index 0 is NSW in the sample data.
            Field<Picker>(page, "LocationPicker").SelectedIndex = 0;
            WaitFor(() => vm.SelectedLocation == "NSW");
            // The year items are strings, so the selection is made with "2016", which the view
            // model reads as 2016.
            Field<Picker>(page, "YearMinPicker").SelectedItem = "2016";
            // Index 2 of the kilometre list maps to a maximum of 20000.
            Field<Picker>(page, "KmMaxPicker").SelectedIndex = 2;
            Assert.Equal(2016, vm.YearMin);
            Assert.Equal(20000, vm.KilometerMax);

            Field<Button>(page, "SearchButton").SendClicked();
            WaitFor(() => vm.cars.Count == 2);
            // Only two Ducati bikes in NSW are from 2016 on with at most 20000 km.
            Assert.Equal(new List<string> { "2018 Ducati Monster", "2021 Ducati Panigale" }, Titles(vm));

            // The literal is a decimal to match the price items; a boxed int would not equal a
            // boxed decimal.
            Field<Picker>(page, "PriceMaxPicker").SelectedItem = 15000m;
            Field<Button>(page, "SearchButton").SendClicked();
            WaitFor(() => vm.cars.Count == 1);
            // The 19990 Panigale is over the 15000 limit.
            Assert.Equal(new List<string> { "2018 Ducati Monster" }, Titles(vm));
        }

        [Fact]
        public void SearchKeepsOnlyThePickedModel()
        {
            BikePage page = OpenPage();
            BikeSearchViewModel vm = (BikeSearchViewModel)page.BindingContext;
            Field<Picker>(page, "ModelPicker").SelectedIndex = 1;
            WaitFor(() => vm.SelectedModel == "Monster");
            // Choosing the model fills six results before any search; the search then narrows them
            // to the one Monster.
            Assert.Equal(6, vm.cars.Count);

            Field<Button>(page, "SearchButton").SendClicked();
            WaitFor(() => vm.cars.Count == 1);
            Assert.Equal(new List<string> { "2018 Ducati Monster" }, Titles(vm));
        }
    }
}
