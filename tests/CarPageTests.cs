/*
 * Drives the car search page end to end against a local stub web server. Each UI test starts the
 * server, takes the car page from a fresh App's menu, sets pickers by their visible text, presses
 * buttons through SendClicked, and then polls the view until the search indicator hides or a
 * picker becomes enabled. The server is stopped in finally, so the next test can listen on port
 * 8201 again. Tests that swap Console output or input put the original back in the same finally
 * block. The last two tests call Item.Check and the decoders directly and need no server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.Views;
using Xamarin.Forms;
using Xunit;

namespace EvvoDex.Tests
{
    // The car page against pages served by stubs/Sites on port 8201 (tests/Pages):
    // Gumtree, Suttons and Mercedes-Benz listings and the stock server's model and badge lists;
    // the Facebook feed answers a maintenance page, not JSON, and the search goes on past it.
    public class CarPageTests
    {
        /// <summary>
        /// Listing URL of the 2016 Corolla that the first search lists first; the favourite and
        /// history checks below are keyed on it.
        /// </summary>
        const string corollaUrl = "https://www.gumtree.com.au/s-ad/parramatta/cars-vans-utes/2016-toyota-corolla/1001";

        static HttpListener StartSites()
        {
            // Set before any page is built, so the app's site requests go to the stub server on
            // the same port the listener opens.
            Environment.SetEnvironmentVariable("EVVODEX_SITES", "http://127.0.0.1:8201");
            // Serves the saved pages under Pages/Car on port 8201; the returned listener is what
            // each test stops in finally.
            return Sites.Program.Start(Path.Combine(AppContext.BaseDirectory, "Pages", "Car"), 8201);
        }

        // the car page as the app's menu holds it
        static CarPage NewPage()
        {
            // A new App each time, so pickers and results start from their defaults and not from
            // what an earlier test chose.
            return (CarPage)AppTests.MenuPages(new App()).Find(p => p is CarPage);
        }

        static void Choose(CarPage page, string pickerName, string choice)
        {
            Picker picker = page.FindByName<Picker>(pickerName);
            // Items.IndexOf gives -1 when the text is not in the picker, which leaves nothing
            // chosen, so a misspelt choice shows up as a failed assertion further on rather than
            // here.
            picker.SelectedIndex = picker.Items.IndexOf(choice);
        }

        static async Task WaitFor(Func<bool> done)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds in all, and stops as soon as the
            // condition holds.
            for (int i = 0; i < 200 && !done(); i++)
            {
                await Task.Delay(50);
            }
            // Checks once more after the loop, so a timeout fails the test instead of returning
            // quietly.
            Assert.True(done());
        }

        // presses Search and waits until every site has been scanned
        static async Task<List<Item>> Search(CarPage page)
        {
            // The indicator is shown while the sites are scanned, so its hiding marks the end of
            // the search.
            StackLayout indicator = page.FindByName<StackLayout>("SearchIndicator");
            page.FindByName<Button>("SearchButton").SendClicked();
            await WaitFor(() => !indicator.IsVisible);
            // Copies ItemsSource into a list, so rows can be indexed even if the page later
            // replaces the source.
            return new List<Item>((IEnumerable<Item>)page.FindByName<ListView>("CarsListView").ItemsSource);
        }

        [Fact]
        public async Task SearchListsTheCarsOfEverySiteThatPassTheCheck()
        {
            // en-AU gives the comma-grouped "$14,990" and "85,000km" checked below.
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
            // Clears any favourite left by an earlier run, so the first row's star starts off
            // (star_off.png).
            DataStore.RemoveFavorite(new Item { Url = corollaUrl });
            HttpListener sites = StartSites();
            try
            {
                CarPage page = NewPage();
                Choose(page, "MakePicker", "Toyota");
                Choose(page, "YearMinPicker", "2015");
                Choose(page, "YearMaxPicker", "2019");
                Choose(page, "PriceMinPicker", "$10.000");
                Choose(page, "PriceMaxPicker", "$30.000");

                List<Item> listed = await Search(page);

                // Camry (2012), HiLux ($45,000), CX-5, Commodore and the C-Class fail Item.Check
                Assert.Equal(3, listed.Count);
                Assert.Equal("2016 Toyota Corolla Ascent", listed[0].Description);
                Assert.Equal("$14,990", listed[0].Price);
                Assert.Equal("85,000km", listed[0].Km);
                Assert.Equal("star_off.png", listed[0].FavSource);
                Assert.Equal("2018 Toyota RAV4 GX", listed[1].Description);
                Assert.Equal("2017 Toyota Corolla Ascent", listed[2].Description);

                // the row's star adds the favourite, a tap adds the history
                ListView list = page.FindByName<ListView>("CarsListView");
                // CreateRow builds the cell for row 0 from the template, so the star pressed here
                // is bound to the 2016 Corolla.
                Grid row = (Grid)((ViewCell)list.CreateRow(0)).View;
                // The star is the second child of the stack that closes the row's grid.
                ImageButton star = (ImageButton)((StackLayout)row.Children[row.Children.Count - 1]).Children[1];
                // The first press turns the star on; the second press further down turns it off,
                // so the test leaves no favourite behind.
                star.SendClicked();
                Assert.True(DataStore.IsFavorite(corollaUrl));
                // A tap puts the car at the head of the history list and pushes a detail page for
                // the same URL.
                list.NotifyRowTapped(0);
                Assert.Equal(corollaUrl, DataStore.GetHistoryList()[0].Url);
                // The last page on the navigation stack is the detail page just pushed.
                ItemDetailPage detail = (ItemDetailPage)page.Navigation.NavigationStack[page.Navigation.NavigationStack.Count - 1];
                Assert.Equal(corollaUrl, ((ViewModels.ItemDetailViewModel)detail.BindingContext).Item.Url);
                list.SelectedItem = null; // the selection cleared: nothing to open
                star.SendClicked();
                Assert.False(DataStore.IsFavorite(corollaUrl));
            }
            finally
            {
                sites.Stop();
            }
        }

        [Fact]
        public async Task MakeLoadsModelsModelLoadsBadgesAndTheyNarrowTheSearch()
        {
            HttpListener sites = StartSites();
            // Standard output is saved so finally can restore it after the no-results message has
            // been captured.
            TextWriter stdout = Console.Out;
            try
            {
                CarPage page = NewPage();
                Picker models = page.FindByName<Picker>("ModelPicker");
                Picker badges = page.FindByName<Picker>("BadgePicker");

                // With no make chosen, no model list is asked for, so the model picker stays
                // empty.
                Choose(page, "MakePicker", "Any Make");
                Assert.Empty(models.Items);

                Choose(page, "MakePicker", "Toyota");
                // The model picker is enabled only once the server's model list has arrived.
                await WaitFor(() => models.IsEnabled);
                Assert.Equal(new[] { "Any Model", "Camry", "Corolla", "HiLux", "RAV4" }, models.Items);

                Choose(page, "ModelPicker", "Corolla");
                await WaitFor(() => badges.IsEnabled);
                Assert.Equal(new[] { "Any Badge", "Ascent", "Ascent Sport", "SX", "ZR" }, badges.Items);

                Choose(page, "BadgePicker", "Ascent");
                // With make, model and badge all set, one car is left.
                List<Item> listed = await Search(page);
                Assert.Single(listed);
                Assert.Equal("2017 Toyota Corolla Ascent", listed[0].Description);

                // the server has no Volvo list; no site lists a Volvo
                Choose(page, "MakePicker", "Volvo");
                await WaitFor(() => models.IsEnabled);
                // A make with no list on the server still gets the "Any Model" entry.
                Assert.Equal(new[] { "Any Model" }, models.Items);

                StringWriter output = new StringWriter();
                // Console output is captured because the no-results notice is written there during
                // tests.
                Console.SetOut(output);
                listed = await Search(page);
                Assert.Empty(listed);
                // The notice can come after the indicator hides, so it is polled for rather than
                // checked once.
                await WaitFor(() => output.ToString().Contains("Your search returned no results"));
            }
            finally
            {
                Console.SetOut(stdout);
                sites.Stop();
            }
        }

        [Fact]
        public async Task SortOrdersTheResultsAndFilterSwitchesToTheForm()
        {
            HttpListener sites = StartSites();
            // Standard input is saved because the sort choice is fed through it below.
            TextReader stdin = Console.In;
            try
            {
                CarPage page = NewPage();
                Choose(page, "MakePicker", "Toyota");
                Choose(page, "YearMinPicker", "2015");
                Choose(page, "YearMaxPicker", "2019");
                Choose(page, "PriceMaxPicker", "$30.000");
                List<Item> listed = await Search(page);
                Assert.Equal(3, listed.Count);

                // The sort prompt's answer is read from standard input; the newline ends that
                // line.
                Console.SetIn(new StringReader("Price (High to Low)\n"));
                // The first toolbar item sorts, and the list is then read straight from
                // ItemsSource.
                page.ToolbarItems[0].SendClicked();
                List<int> prices = new List<int>();
                foreach (Item item in page.FindByName<ListView>("CarsListView").ItemsSource)
                {
                    prices.Add(item.PriceInt);
                }
                Assert.Equal(new[] { 28500, 16990, 14990 }, prices);

                // After a search the form is hidden; the second toolbar item shows it again.
                Assert.False(page.FindByName<Picker>("MakePicker").IsVisible);
                page.ToolbarItems[1].SendClicked();
                Assert.True(page.FindByName<Picker>("MakePicker").IsVisible);
                // Clear puts the pickers back to their first entry; the make picker is checked as
                // a sample.
                page.FindByName<Button>("ClearButton").SendClicked();
                Assert.Equal(0, page.FindByName<Picker>("MakePicker").SelectedIndex);
            }
            finally
            {
                Console.SetIn(stdin);
                sites.Stop();
            }
        }

        [Fact]
        public void CheckKeepsTheCarsThatHoldEveryKeyword()
        {
            Item car = new Item { YearInt = 2016, Make = "Toyota", Model = "Corolla", Description = "2016 Toyota Corolla Ascent", Url = corollaUrl, Image = "https://img.example/1001.jpg" };
            // Fourteen empty filters and the keyword "corolla+Ascent": each word must be found in
            // the car, and the lower-case "corolla" still matches Corolla.
            Assert.True(Item.Check(car, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "corolla+Ascent"));
            // One missing word, camry, is enough to reject the car.
            Assert.False(Item.Check(car, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "corolla+camry"));
        }

        [Fact]
        public void DecodersSetGumtreeTransmissionAndForgetTheLastSearch()
        {
            // Reads the stub's Gumtree results page for a Toyota search over 2015–2019 straight
            // from disk.
            string gumtree = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Pages", "Car", "www.gumtree.com.au", "s-cars-vans-utes",
                "carmake-Toyota", "carmileageinkms-0__500000", "caryear-2015__2019", "c18320"));
            // The first two cars on that page must read as automatic and manual.
            List<Item> cars = new GumtreeDecoder().ExtractCarsAsync(gumtree, "", "", "");
            Assert.Equal("Automatic", cars[0].Transmission);
            Assert.Equal("Manual", cars[1].Transmission);

            // Three row sections, the last one empty; only the two with content count as cars.
            string autotrader = "<div><section class=\"row\">a</section><section class=\"row\">b</section><section class=\"row\"></section></div>";
            new AutotraderDecoder().ExtractCarsAsync(autotrader, "", "", "");
            // A second extraction of the same page on a new decoder still gives two, so the call
            // above adds nothing to it.
            Assert.Equal(2, new AutotraderDecoder().ExtractCarsAsync(autotrader, "", "", "").Count);
        }
    }
}
