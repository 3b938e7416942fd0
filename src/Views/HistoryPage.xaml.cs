/*
 * Shows the browsing history as a list, keeps it in step with the data store by polling every two
 * seconds, and lets the user reopen, share or star an entry. The list lives in a static
 * collection, so it outlives any one page instance. When UpdateList finds that the stored history
 * differs from what is shown, it clears the collection and adds display copies one at a time
 * through AddItems. AddItems passes each copy through the static tempItem to AddItemCommand. A run
 * counter stops older refresh timers at their next tick.
 */
using EvvoDex.Models;
using EvvoDex.Services;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
        /// <summary>
        /// Static, so the ListView's source and its entries persist across page instances and can
        /// be reached from the static command.
        /// </summary>
        static ObservableCollection<Item> items = new ObservableCollection<Item>();
        /// <summary>
        /// Hand-off slot: AddItems writes it and AddItemCommand reads it right after, so the two
        /// must run in that order.
        /// </summary>
        public static Item tempItem = null;
        public static int favCount = 0;
        int timerRun = 0; // the refresh timer that may run; disappearing stops it, appearing starts a new one


        public HistoryPage()
        {
            InitializeComponent();
            HistoryListView.ItemsSource = items;

            UpdateList();

            StartUpdateTimer();

        }

        void StartUpdateTimer()
        {
            // Each timer keeps its own number, and a later start or OnDisappearing bumps timerRun,
            // so older timers return false at their next tick. Example: the constructor starts run
            // 1, OnAppearing starts run 2, and run 1 stops two seconds later.
            int run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                if (run != timerRun)
                {
                    return false;
                }
                UpdateList();

                // Return true to continue the timer or false to stop the timer
                return true;

            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StartUpdateTimer();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Bumping the counter stops the running timer at its next tick, so a hidden page is
            // not refreshed.
            timerRun++;
        }

        void UpdateList()
        {
            var tempList = new List<Item>();
            tempList = DataStore.GetHistoryList();

            // rebuilt when an entry, its place, view time or star differs from the list shown, not only the count
            bool changed = tempList != null && tempList.Count != items.Count;
            // The loop runs only when the counts match. It compares entries position by position,
            // adds the display prefix to the stored view time, and reads the star state back from
            // the image file name.
            for (int i = 0; tempList != null && !changed && i < tempList.Count; i++)
            {
                changed = tempList[i].Url != items[i].Url || "Viewed " + tempList[i].TimeViewed != items[i].TimeViewed
                    || DataStore.IsFavorite(tempList[i].Url) != (items[i].FavSource == "star_on.png");
            }

            // A null history leaves the shown list and its label untouched.
            if (changed)
            {
                items.Clear();

                foreach (var customItem in tempList)
                {
                    Item favItem = new Item();
                    favItem.Image = customItem.Image;
                    favItem.Source = customItem.Source;
                    // For example, YearInt 2015 gives "2015 Make Model Badge".
                    favItem.Description = customItem.YearInt.ToString() + " " + customItem.Make + " " + customItem.Model + " " + customItem.Badge;
                    favItem.Url = customItem.Url;
                    favItem.Year = customItem.YearInt.ToString();
                    favItem.YearInt = customItem.YearInt;
                    favItem.Make = customItem.Make;
                    favItem.Model = customItem.Model;
                    favItem.Badge = customItem.Badge;
                    favItem.Location = customItem.Location;
                    favItem.Catagory = customItem.Catagory;
                    favItem.Km = customItem.Km;
                    favItem.Price = customItem.Price;
                    favItem.TimeViewed = "Viewed " + customItem.TimeViewed;



                                // The star comes from the favourites store at rebuild time.
                                // FavButton_Clicked changes only the button image, so the next
                                // tick finds the mismatch and rebuilds.
                                favItem.FavSource = "star_off.png";
                                if (DataStore.IsFavorite(customItem.Url))
                                {
                                    favItem.FavSource = "star_on.png";
                                }

                                AddItems(favItem);

                }

                HistoryFoundLabel.Text = items.Count.ToString() + " items in History";
            }
            // This check runs on every call, so an empty list overrides the count text.
            if (items.Count == 0)
            {
                HistoryFoundLabel.Text = "History list is empty";
            }


        }

        public static void AddItems(Item favItem)
        {
            tempItem = favItem;

            try
            {
                // An ObjectDisposedException is written to the console and swallowed, so the
                // rebuild loop goes on with the next item.
                if (AddItemCommand.CanExecute(null))
                {
                    AddItemCommand.Execute(null);
                }
            }
            catch (ObjectDisposedException ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// The getter builds a new Command on each access. Its action appends whatever tempItem
        /// holds to items.
        /// </summary>
        public static ICommand AddItemCommand => new Command(async() =>
        {
                Item favItem = new Item();
                favItem = tempItem;

                if (items != null)
                {
                    items.Add(favItem);
                }

        });



        void FavListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        void FavListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Item favItem = e.Item as Item;

            // Records the tap in history before opening the entry's URL in the browser.
            DataStore.AddHistory(favItem);

                Plugin.Share.CrossShare.Current.OpenBrowser(favItem.Url);

        }

        void ShareButton_Clicked(object sender, EventArgs e)
        {

            Item newItem = ((EvvoDex.Models.Item)((Xamarin.Forms.ImageButton)sender).BindingContext);

                var message = new Plugin.Share.Abstractions.ShareMessage();
                string year = "";




                // A YearInt of -1 leaves the year out of the message, with no stray space.
                if (newItem.YearInt != -1)
                {
                    year = newItem.Year.ToString() + " ";
                }

                

                message.Text = "Hi,\nI have found this "+year+ newItem.Make+" "+newItem.Model+" on the Jaldavik App.\nGet the best deals by downloading the App at \nhttps://app.example/download \ncar link:" +newItem.Url;
                message.Title = "Jaldavik";


                Plugin.Share.CrossShare.Current.Share(message);


        }

        void FavButton_Clicked(object sender, System.EventArgs e)
        {
            Item newItem = ((EvvoDex.Models.Item)((Xamarin.Forms.ImageButton)sender).BindingContext);
            ImageButton ib = (ImageButton)sender;

            // The current state is read from the button's image name. A source that names neither
            // star image changes neither the image nor the favourites.
            if (ib.Source.ToString().Contains("star_on.png"))
            {
                ib.Source = "star_off.png";
                DataStore.RemoveFavorite(newItem);
            }
            else if (ib.Source.ToString().Contains("star_off.png"))
            {
                ib.Source = "star_on.png";
                DataStore.AddFavorite(newItem);
            }


        }


        
    }

}
