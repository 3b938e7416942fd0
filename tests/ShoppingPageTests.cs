/*
 * Tests the shopping page's keyword search against a local HTTP server that serves files from the
 * Pages/Shopping folder, plus a result row's star and share buttons. StartSites points the app at
 * that server through EVVODEX_SITES and starts it on a fixed port; each search test stops it and
 * clears the variable in finally. Search fills in the keyword, clicks Search and polls the found
 * label. Run captures the console, where the app reports fetches, popups, toasts and shares.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;
using EvvoDex.Controls;
using EvvoDex.Models;
using EvvoDex.Services.Session_Related_Services;
using EvvoDex.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace EvvoDex.Tests
{
    public class ShoppingPageTests
    {
        /// <summary>
        /// Used both in EVVODEX_SITES and for the listener, so both always agree.
        /// </summary>
        const int port = 8203;

        static HttpListener StartSites()
        {
            // Set before the server starts and before any search, so the page's requests go to the
            // local server.
            Environment.SetEnvironmentVariable("EVVODEX_SITES", "http://127.0.0.1:" + port);
            return Sites.Program.Start(Path.Combine(AppContext.BaseDirectory, "Pages", "Shopping"), port);
        }

        static void Search(ShoppingPage page, string keyword)
        {
            Label found = page.FindByName<Label>("foundLabel");
            page.FindByName<Entry>("KeywordEntry").Text = keyword;
            page.FindByName<Button>("SearchButton").SendClicked();
            // Gives up after 100 polls of 100 ms, about 10 s; the caller's assertions then report
            // whatever the label holds.
            for (int i = 0; i < 100 && !found.Text.EndsWith("items found"); i++)
            {
                Thread.Sleep(100);
            }
        }

        static string Run(Action action)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // Input is reset to empty so a prompt inside the action cannot read an answer left by
            // an earlier test.
            Console.SetIn(new StringReader(""));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void KeywordSearchListsGumtreeAndEbayItemsThenClears()
        {
            HttpListener sites = StartSites();
            try
            {
                ShoppingPage page = (ShoppingPage)AppTests.MenuPages(new App()).Find(p => p is ShoppingPage);
                ListView list = page.FindByName<ListView>("listView");
                // The same collection the search fills, so items shows the results directly.
                ObservableCollection<Item> items = (ObservableCollection<Item>)list.ItemsSource;

                Search(page, "bike helmet");

                // Results keep the order they were parsed in; the first comes from a listing URL
                // on the first site.
                Assert.Equal("4 items found", page.FindByName<Label>("foundLabel").Text);
                Assert.Equal("Giro Register MIPS", items[0].Description);
                Assert.Equal("$45", items[0].Price);
                Assert.Equal("https://www.gumtree.com.au/s-ad/sydney/cycling/giro-register-mips-helmet/1301", items[0].Url);
                Assert.Equal("Kids bike helmet", items[1].Description);
                Assert.Equal("Bell Qualifier bike", items[2].Description);
                Assert.Equal("$120", items[3].Price);

                // Tapping a row pushes a popup whose first label is the item's description; it is
                // popped so it does not stay on the stack for other tests.
                Run(() => list.NotifyRowTapped(2));
                PopupCategoryPage popup = (PopupCategoryPage)PopupNavigation.PopupStack[PopupNavigation.PopupStack.Count - 1];
                Assert.Equal("Bell Qualifier bike", ((Label)((StackLayout)popup.Content).Children[0]).Text);
                PopupNavigation.PopAsync();

                // Clear empties both the keyword and the bound results collection.
                page.FindByName<Button>("ClearKeywordButton").SendClicked();
                Assert.Equal("", page.FindByName<Entry>("KeywordEntry").Text);
                Assert.Empty(items);
            }
            finally
            {
                sites.Stop();
                Environment.SetEnvironmentVariable("EVVODEX_SITES", null);
            }
        }

        [Fact]
        public void EmptyKeywordSearchesTheSitesWithoutOne()
        {
            HttpListener sites = StartSites();
            try
            {
                ShoppingPage page = new ShoppingPage();
                string output = Run(() => Search(page, ""));

                // Gumtree's all-listings page is not served here; eBay's search page answers whatever the query
                Assert.Contains("fetch https://www.gumtree.com.au/s-/k0: 404", output);
                // With the first site answering 404, the two results come only from the second.
                Assert.Equal("2 items found", page.FindByName<Label>("foundLabel").Text);
            }
            finally
            {
                sites.Stop();
                Environment.SetEnvironmentVariable("EVVODEX_SITES", null);
            }
        }

        [Fact]
        public void StarTurnsOnThenOffAndShareSendsTheItem()
        {
            ShoppingPage page = new ShoppingPage();
            ListView list = page.FindByName<ListView>("listView");
            ObservableCollection<Item> items = (ObservableCollection<Item>)list.ItemsSource;
            // Seeded by hand so this test needs no server.
            items.Clear();
            items.Add(new Item { Description = "Bell Qualifier bike", Price = "$89", Site = "ebay", Url = "https://www.ebay.com.au/itm/1", FavSource = "favorite24.png" });

            ViewCell cell = (ViewCell)list.CreateRow(0);
            // The row template places a Grid first in the cell's StackLayout; its third child
            // holds the action buttons, share second and star third.
            StackLayout actions = (StackLayout)((Grid)((StackLayout)cell.View).Children[0]).Children[2];
            ImageButton share = (ImageButton)actions.Children[1];
            ImageButton star = (ImageButton)actions.Children[2];

            // a guest gets the sign-in popup and no favourite; a signed-in user stars and unstars
            string output = Run(() => star.SendClicked());
            Assert.Equal("favorite24.png", items[0].FavSource);
            Assert.Contains("[popup] push NotLoggedInPopupView", output);
            PopupNavigation.PopAsync();

            // A non-zero user id counts as signed in; it is reset to 0 in finally so other tests
            // run as a guest.
            Global.loggedInUserID = 7;
            try
            {
                output = Run(() => star.SendClicked());
                // Starring switches the item's FavSource image name and shows a toast, and a
                // second press switches it back with another toast.
                Assert.Equal("favorite24png.png", items[0].FavSource);
                Assert.Contains("Toast: Tillagd i favoriter", output);

                output = Run(() => star.SendClicked());
                Assert.Equal("favorite24.png", items[0].FavSource);
                Assert.Contains("Toast: Borttagen från favoriter", output);
            }
            finally
            {
                Global.loggedInUserID = 0;
            }

            output = Run(() => share.SendClicked());
            // The share title is the description followed by the price.
            Assert.Contains("[share] title: Bell Qualifier bike $89", output);
            Assert.Contains("https://www.ebay.com.au/itm/1", output);
            items.Clear();
        }
    }
}
