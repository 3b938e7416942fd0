/*
 * Drives the favourites, history, boat and caravan list pages through their real views, with
 * settings written to a fresh temporary config directory per test and app output read from the
 * console. Rows are built through the list view and searched with Collect, so buttons are reached
 * by position: in these tests the first ImageButton in a row is share and the second is the star
 * or remove button. The favourites and history pages keep static item lists that a 2 s timer
 * refills from DataStore, so checks on them poll with WaitFor. Restart swaps in empty static lists
 * under the settings lock to mimic a new process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.ViewModels;
using EvvoDex.Views;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;

namespace EvvoDex.Tests
{
    // Favourites, History, Boats and Caravans pages, as the app's menu holds them
    public class ListPagesTests
    {
        // a restart is a new process: the pages' static lists start empty, the settings file stays.
        // Pages of earlier tests still tick here; holding the settings lock keeps them from filling
        // the new lists before the new pages do
        static List<Page> Restart()
        {
            // GetValue(null) reads a static field; it must be the very object the settings code
            // locks, so that older pages' timers block while the lists are replaced and the new
            // pages are built.
            object gate = typeof(CrossSettings).Assembly.GetType("Plugin.Settings.JsonFileSettings").GetField("gate", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (gate)
            {
                // New empty collections stand in for a fresh process's static state; the pages
                // built next still load what the settings file holds, as the counts checked after
                // each Restart show.
                typeof(FavPage).GetField("items", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ObservableCollection<Item>());
                typeof(HistoryPage).GetField("items", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ObservableCollection<Item>());
                return new List<Page> { new FavPage(), new HistoryPage() };
            }
        }

        /// <summary>
        /// Returns null when no page of that type is present, which the NotNull checks in the boat
        /// test depend on.
        /// </summary>
        static T Page<T>(List<Page> pages) where T : Page
        {
            return (T)pages.Find(p => p is T);
        }

        /// <summary>
        /// The ViewCell and Layout checks are separate ifs, so a matching element is also searched
        /// inside; results come out in the order the row template declares its views.
        /// </summary>
        static void Collect<T>(object view, List<T> found)
        {
            if (view is T)
            {
                found.Add((T)view);
            }
            if (view is ViewCell)
            {
                Collect(((ViewCell)view).View, found);
            }
            if (view is Layout<View>)
            {
                foreach (View child in ((Layout<View>)view).Children)
                {
                    Collect(child, found);
                }
            }
        }

        /// <summary>
        /// Each call builds the row again, so a later call reflects state changed since, as the
        /// boat star check on a rebuilt row relies on.
        /// </summary>
        static List<T> InRow<T>(ListView list, int index)
        {
            List<T> found = new List<T>();
            Collect(list.CreateRow(index), found);
            return found;
        }

        static int Count(ListView list)
        {
            // Read as a non-generic ICollection so the count works for whatever typed collection
            // the page binds.
            return ((ICollection)list.ItemsSource).Count;
        }

        /// <summary>
        /// Zero-based position of the first item with that URL, or -1 when absent; tests look rows
        /// up by URL because refills reorder them, for example history puts the latest view first.
        /// </summary>
        static int RowOf(ListView list, string url)
        {
            int i = 0;
            foreach (Item item in list.ItemsSource)
            {
                if (item.Url == url)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        // the pages refresh on their 2 s timer
        static void WaitFor(Func<bool> done)
        {
            // At most 60 polls of 100 ms, about 6 s or three timer ticks; the final Assert runs
            // the check once more without catching, so a timeout surfaces the real exception or
            // false.
            for (int i = 0; i < 60 && !Now(done); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        // a timer may be refilling the list right now
        static bool Now(Func<bool> done)
        {
            try
            {
                // Enumerating a collection the timer is changing throws InvalidOperationException,
                // which counts as not done yet so the next poll retries.
                return done();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        static Item Listing(string url, string model)
        {
            // Every listing shares year, price, km and location, so rows differ only by URL and
            // model, and the model also names the image file.
            return new Item { Url = url, YearInt = 2015, Make = "Toyota", Model = model, Price = "$15,990", Km = "80,000 km", Location = "VIC", Image = "https://img.example/" + model + ".jpg", Source = "_carsales.png" };
        }

        static void WithSettingsAndConsole(Action<StringWriter> job)
        {
            // Pointing XDG_CONFIG_HOME at a new unique directory makes the settings file start
            // absent, so no test sees another's favourites or history; if the variable was unset,
            // config is null and setting it back to null removes it again.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string dir = Path.Combine(Path.GetTempPath(), "evvodex-lists-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                job(output);
                // Inside try so it runs only after the job completed; the job must have caused the
                // settings file to be written under the EvvoDex folder.
                Assert.True(File.Exists(Path.Combine(dir, "EvvoDex", "settings.json")));
            }
            finally
            {
                // Console is restored first, input is reset to empty so a leftover Yes or No
                // cannot answer a later prompt, the directory is removed, and the captured output
                // is echoed to the real console for the test log.
                Console.SetOut(console);
                Console.SetIn(new StringReader(""));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(dir, true);
                Console.WriteLine(output.ToString());
            }
        }

        [Fact]
        public void FavouritesAndHistoryPagesListStarShareOpenAndSurviveARestart()
        {
            WithSettingsAndConsole(output =>
            {
                string corolla = "https://www.carsales.com.au/cars/details/corolla";
                string camry = "https://www.carsales.com.au/cars/details/camry";
                // Both lists start empty because the config directory is new.
                List<Page> pages = AppTests.MenuPages(new App());
                Assert.Equal("Favorites list is empty", Page<FavPage>(pages).FindByName<Label>("FavFoundLabel").Text);
                Assert.Equal("History list is empty", Page<HistoryPage>(pages).FindByName<Label>("HistoryFoundLabel").Text);

                // what the car page's star and tap store
                Item yearless = Listing(corolla, "Corolla");
                // YearInt -1 marks an unknown year, which the share text must leave out.
                yearless.YearInt = -1;
                DataStore.AddFavorite(yearless);
                DataStore.AddFavorite(Listing(camry, "Camry"));
                DataStore.AddHistory(Listing(corolla, "Corolla"));
                ListView favList = Page<FavPage>(pages).FindByName<ListView>("FavListView");
                // The favourites page only sees DataStore changes on its timer, hence the wait
                // before restarting.
                WaitFor(() => Count(favList) == 2);

                // After this point the lists hold only what the settings file kept.
                pages = Restart();
                FavPage fav = Page<FavPage>(pages);
                HistoryPage hist = Page<HistoryPage>(pages);
                favList = fav.FindByName<ListView>("FavListView");
                ListView histList = hist.FindByName<ListView>("HistoryListView");
                Assert.Equal("2 items in Favorites", fav.FindByName<Label>("FavFoundLabel").Text);
                Assert.Equal("1 items in History", hist.FindByName<Label>("HistoryFoundLabel").Text);
                // The row title is year, make and model followed by a trailing space.
                Assert.Contains(InRow<Label>(favList, RowOf(favList, camry)), l => l.Text == "2015 Toyota Camry ");

                // share: the year a decoder set (YearInt), an unknown one left out
                InRow<ImageButton>(favList, RowOf(favList, corolla))[0].SendClicked();
                Assert.Contains("I have found this Toyota Corolla on", output.ToString());
                // The history holds only the corolla here, so row 0 is it, and its YearInt of 2015
                // must show.
                InRow<ImageButton>(histList, 0)[0].SendClicked();
                Assert.Contains("I have found this 2015 Toyota Corolla on", output.ToString());

                // History: the star is on; off and on again changes the favourites
                ImageButton histStar = InRow<ImageButton>(histList, 0)[1];
                Assert.Equal("File: star_on.png", histStar.Source.ToString());
                histStar.SendClicked();
                Assert.False(DataStore.IsFavorite(corolla));
                histStar.SendClicked();
                Assert.True(DataStore.IsFavorite(corolla));
                Assert.Equal("File: star_on.png", histStar.Source.ToString());
                Assert.Equal("Corolla", DataStore.GetFavsList()[0].Model);

                // Favourites: remove asks; No keeps it, Yes drops it
                WaitFor(() => Count(favList) == 2 && RowOf(favList, corolla) >= 0);
                // The removal confirmation reads its answer from console input, so each click is
                // preceded by the answer it should get; the row is looked up again after each
                // change.
                Console.SetIn(new StringReader("No\n"));
                InRow<ImageButton>(favList, RowOf(favList, corolla))[1].SendClicked();
                Assert.True(DataStore.IsFavorite(corolla));
                Console.SetIn(new StringReader("Yes\n"));
                InRow<ImageButton>(favList, RowOf(favList, corolla))[1].SendClicked();
                Assert.False(DataStore.IsFavorite(corolla));
                Assert.Contains("[alert] Info: Remove from your favourites", output.ToString());
                // Only the camry remains, so it is row 0 below.
                WaitFor(() => Count(favList) == 1);

                // share prints; a tap opens the url and adds it to the history
                InRow<ImageButton>(favList, 0)[0].SendClicked();
                Assert.Contains("[share] text: Hi,\nI have found this 2015 Toyota Camry on the", output.ToString());
                // A tap opens the browser and records the view, making the camry row 0 of a
                // two-item history.
                favList.NotifyRowTapped(0);
                Assert.Contains("[browser] open " + camry, output.ToString());
                WaitFor(() => Count(histList) == 2);
                Assert.Equal(0, RowOf(histList, camry));
                // viewed again: first again, though the count stays
                DataStore.AddHistory(Listing(corolla, "Corolla"));
                WaitFor(() => RowOf(histList, corolla) == 0);

                pages = Restart();
                fav = Page<FavPage>(pages);
                Assert.Equal("1 items in Favorites", fav.FindByName<Label>("FavFoundLabel").Text);
                Assert.Equal("2 items in History", Page<HistoryPage>(pages).FindByName<Label>("HistoryFoundLabel").Text);

                // the last favourite removed: the empty text
                favList = fav.FindByName<ListView>("FavListView");
                // Removing the last favourite must switch the label back to the empty text rather
                // than 0 items.
                Console.SetIn(new StringReader("Yes\n"));
                InRow<ImageButton>(favList, 0)[1].SendClicked();
                WaitFor(() => fav.FindByName<Label>("FavFoundLabel").Text == "Favorites list is empty");
            });
        }

        [Fact]
        public void BoatAndCaravanRowsShareAndStar()
        {
            WithSettingsAndConsole(output =>
            {
                // Both pages are in the menu; the lists checked below come from pages built
                // directly from Data objects.
                List<Page> pages = AppTests.MenuPages(new App());
                Assert.NotNull(Page<BoatPage>(pages));
                Assert.NotNull(Page<CaravanPage>(pages));

                Data boats = new Data();
                boats.Share = "Boats found on EvvoDex";
                boats.Items.Add(new Item { Type = ItemType.BoatsType, Description = "Quintrex 420 Explorer", Price = "$12,500", Km = "120 hrs", Location = "QLD", Catagory = "Tinnie", Url = "https://www.boatsales.com.au/q420", Image = "https://img.example/q420.jpg", Source = "_boatsales.png", FavSource = "star.png" });
                ListView boatList = new BoatPage(boats).FindByName<ListView>("BoatListView");
                List<string> texts = new List<string>();
                // The boat row shows price, description, hours, location and category, in that
                // order.
                foreach (Label label in InRow<Label>(boatList, 0))
                {
                    texts.Add(label.Text);
                }
                Assert.Equal(new string[] { "$12,500", "Quintrex 420 Explorer", "120 hrs", "QLD", "Tinnie" }, texts.ToArray());
                List<ImageButton> boatButtons = InRow<ImageButton>(boatList, 0);
                // Share sends the Data's Share text.
                boatButtons[0].SendClicked();
                Assert.Contains("[share] text: Boats found on EvvoDex", output.ToString());
                // Boat stars toggle between star.png and filled_star.png and update DataStore; a
                // rebuilt row also shows the filled star.
                boatButtons[1].SendClicked();
                Assert.Equal("File: filled_star.png", boatButtons[1].Source.ToString());
                Assert.True(DataStore.IsFavorite("https://www.boatsales.com.au/q420"));
                Assert.Equal("File: filled_star.png", InRow<ImageButton>(boatList, 0)[1].Source.ToString());
                boatButtons[1].SendClicked();
                Assert.Equal("File: star.png", boatButtons[1].Source.ToString());
                Assert.False(DataStore.IsFavorite("https://www.boatsales.com.au/q420"));

                Data caravans = new Data();
                // No FavSource is set, so the star image is chosen by the page itself.
                caravans.Items.Add(new Item { Type = ItemType.CaravanTypes, Description = "2019 Jayco Journey", Price = "$59,000", Location = "NSW", Catagory = "Caravan", Url = "https://www.caravancampingsales.com.au/jayco", Image = "https://img.example/jayco.jpg" });
                ListView caravanList = new CaravanPage(caravans).FindByName<ListView>("CaravanListView");
                Assert.Contains(InRow<Label>(caravanList, 0), l => l.Text == "2019 Jayco Journey");
                List<ImageButton> caravanButtons = InRow<ImageButton>(caravanList, 0);
                // The caravan share text carries the listing URL after "caravan link:" with no
                // space.
                caravanButtons[0].SendClicked();
                Assert.Contains("caravan link:https://www.caravancampingsales.com.au/jayco", output.ToString());
                // Caravan rows use star_off and star_on rather than the boat images.
                Assert.Equal("File: star_off.png", caravanButtons[1].Source.ToString());
                caravanButtons[1].SendClicked();
                Assert.Equal("File: star_on.png", caravanButtons[1].Source.ToString());
                Assert.True(DataStore.IsFavorite("https://www.caravancampingsales.com.au/jayco"));
                // the row made again, and the star's row given another listing, show each its own star
                Assert.Equal("File: star_on.png", InRow<ImageButton>(caravanList, 0)[1].Source.ToString());
                caravanButtons[1].BindingContext = new Item { FavSource = "star_off.png" };
                Assert.Equal("File: star_off.png", caravanButtons[1].Source.ToString());

                // built again, the row shows the favourite it is
                caravanList = new CaravanPage(caravans).FindByName<ListView>("CaravanListView");
                caravanButtons = InRow<ImageButton>(caravanList, 0);
                Assert.Equal("File: star_on.png", caravanButtons[1].Source.ToString());
                // Unstarring leaves the caravan out of the favourites again, as it was before the
                // test.
                caravanButtons[1].SendClicked();
                Assert.False(DataStore.IsFavorite("https://www.caravancampingsales.com.au/jayco"));
            });
        }
    }
}
