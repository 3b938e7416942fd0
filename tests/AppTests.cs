/*
 * Builds the app, walks its Shell to collect the menu pages in order, then checks the page types
 * and the settings list's contents and tap handling. MenuPages is also how the bike page tests
 * reach their page. The assembly attribute below keeps every test in sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvvoDex.Views;
using Xamarin.Forms;
using Xunit;

// pages print dialogs and read their answers on the console, which is one for the whole process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvvoDex.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Casts MainPage to Shell, so an app whose main page is not a Shell fails here. Items,
        /// sections and contents are flattened in their order, so index 0 is the first content of
        /// the first section of the first item.
        /// </summary>
        public static List<Page> MenuPages(App app)
        {
            List<Page> pages = new List<Page>();
            foreach (ShellItem item in ((Shell)app.MainPage).Items)
            {
                foreach (ShellSection section in item.Items)
                {
                    foreach (ShellContent content in section.Items)
                    {
                        pages.Add((Page)content.Content);
                    }
                }
            }
            return pages;
        }

        [Fact]
        public void AppStartsWithTheMenuPages()
        {
            App app = new App();
            // SendStart runs the app's start handling before the pages are read.
            app.SendStart();

            List<Page> pages = MenuPages(app);
            Assert.Equal(8, pages.Count);
            Assert.IsType<CarPage>(pages[0]);
            Assert.IsType<BikePage>(pages[1]);
            Assert.IsType<BoatPage>(pages[2]);
            Assert.IsType<CaravanPage>(pages[3]);
            Assert.IsType<ShoppingPage>(pages[4]);
            Assert.IsType<FavPage>(pages[5]);
            Assert.IsType<HistoryPage>(pages[6]);
            Assert.IsType<SettingsPage>(pages[7]);
        }

        [Fact]
        public void SettingsListsTheSitesAndAnswersATap()
        {
            // If no SettingsPage were found, Find would return null and FindByName would throw.
            SettingsPage page = (SettingsPage)MenuPages(new App()).Find(p => p is SettingsPage);
            ListView list = page.FindByName<ListView>("MyListView");
            Assert.Equal(21, page.Items.Count);
            Assert.Equal("Alliance", page.Items[0].Site);
            Assert.Equal("_alliance.png", page.Items[0].Image);

            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // An empty reader makes a dialog that reads its answer on the console see end of input
            // instead of blocking.
            Console.SetIn(new StringReader(""));
            try
            {
                list.NotifyRowTapped(3);
            }
            finally
            {
                // Only Out is restored; In stays the empty reader for later tests.
                Console.SetOut(console);
            }

            Assert.Contains("Item Tapped", output.ToString());
            // The tap must also leave no row selected.
            Assert.Null(list.SelectedItem);
        }
    }
}
