/*
 * Shows the stored favourites in a list and keeps it in step with DataStore by polling every two
 * seconds. UpdateList rebuilds the shared static collection only when the stored list's length or
 * URL order differs from what is shown. Each copied entry is added through the static
 * AddItemCommand, with tempItem passing the item to it. Each timer started gets a generation
 * number, so older timers stop themselves. Tapping a row records history and opens its URL, and
 * the row buttons share or remove a favourite.
 */
using EvvoDex.Models;
using EvvoDex.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace EvvoDex.Views
{
    public partial class FavPage : ContentPage
    {
        /// <summary>
        /// Static, so every FavPage instance shares one list; the ListView is bound to it, so Clear
        /// and Add update the display directly.
        /// </summary>
        static ObservableCollection<Item> items = new ObservableCollection<Item>();
        /// <summary>
        /// Set by AddItems just before the command runs, and read by that command.
        /// </summary>
        public static Item tempItem= null;
        public static int favCount = 0;
        int timerRun = 0; // the refresh timer that may run; disappearing stops it, appearing starts a new one

        public FavPage()
        {
            InitializeComponent();
            FavListView.ItemsSource = items;
            // Fills the list at once instead of waiting for the first two-second tick.
            UpdateList();

            StartUpdateTimer();
        }

        void StartUpdateTimer()
        {
            // Each start takes a new generation. The constructor starts run 1; the first
            // OnAppearing starts run 2, so timer 1 finds 1 != 2 on its next tick and stops.
            int run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                if (run != timerRun)
                {
                    // Returning false ends the Device.StartTimer repetition.
                    return false;
                }
                UpdateList();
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
            // Invalidates the running timer's generation; it stops on its next tick, up to two
            // seconds later.
            timerRun++;
        }
        void UpdateList()
        {
            List<Item> tempList = new List<Item>();
            tempList = DataStore.GetFavsList();
            // rebuilt when an entry or its place differs from the list shown, not only the count
            bool changed = tempList != null && tempList.Count != items.Count;
            // Runs only when the counts match, so items[i] is in range. With three items shown and
            // a different second URL, it sets changed at i = 1.
            for (int i = 0; tempList != null && !changed && i < tempList.Count; i++)
            {
                changed = tempList[i].Url != items[i].Url;
            }
            if (changed)
            {
                items.Clear();
                foreach (Item o in tempList)
                {

                    Item item = new Item();
                    item.Image = o.Image;
                    item.Source = o.Source;
                    item.Description = o.YearInt + " " + o.Make + " " + o.Model + " " + o.Badge;
                    item.Url = o.Url;
                    item.Year = o.YearInt.ToString();
                    item.YearInt = o.YearInt;
                    item.Make = o.Make;
                    item.Model = o.Model;
                    item.Badge = o.Badge;
                    item.Location = o.Location;
                    item.Catagory = o.Catagory;
                    item.Km = o.Km;
                    item.Price = o.Price;
                    item.TimeFav = "Added " + o.TimeFav;
                    AddItems(item);
                   

                }

                FavFoundLabel.Text = items.Count.ToString() + " items in Favorites";
            }
            // Checked even when nothing changed, so an empty list always shows this text instead
            // of a count.
            if (items.Count == 0)
            {
                FavFoundLabel.Text = "Favorites list is empty";
            }

        }

        public static void AddItems(Item favItem)
        {
            tempItem = favItem;
            try
            {
                // Each read of AddItemCommand builds a new Command; its Execute adds tempItem to
                // the collection.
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

        public static ICommand AddItemCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Item newItem = new Item();
                    newItem = tempItem;
                    if (items != null)
                    {
                        items.Add(newItem);
                    }
                });
            }
        }

        void FavListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) { }

        void FavListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            Item listItem = e.Item as Item;
            // The tapped row is written to history before the browser opens.
            DataStore.AddHistory(listItem);
            Util.OpenUrlBrowser(listItem.Url);
        }

        private void ShareButton_Clicked(object sender, EventArgs e)
        {
            // Each row button's BindingContext is that row's Item.
            var item = (Item)((ImageButton)sender).BindingContext;
            Plugin.Share.Abstractions.ShareMessage message = new Plugin.Share.Abstractions.ShareMessage();
            string sYear = "";

            // A YearInt of -1 leaves the year out of the message.
            if (item.YearInt != -1) { sYear = item.Year + " "; }
            message.Text = "Hi,\nI have found this " + sYear + item.Make + " " + item.Model + " on the Jaldavik App.\nGet the best deals by downloading the App at \nhttps://jaldavik.example/download \ncar link:" + item.Url;
            message.Title = "Jaldavik";

            Plugin.Share.CrossShare.Current.Share(message);
        }

        private async void FavButton_ClickedAsync(object sender, EventArgs e)
        {
            Item listItem = (Item)((ImageButton)sender).BindingContext;
            if (await DisplayAlert("Info", "Remove from your favourites", "Yes", "No"))
            {
                // Only the store is changed; the row disappears when the next UpdateList tick sees
                // the shorter list.
                DataStore.RemoveFavorite(listItem);
            }
        }
    }
}
