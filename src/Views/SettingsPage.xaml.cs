/*
 * Fills the settings screen with a fixed list of car listing sites, each with a logo image, a
 * display name and an enabled flag, and binds that list to the page's list view. Tapping a row
 * shows an alert, and the row is deselected once the alert is dismissed.
 */
using EvvoDex.Models;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// The list view is bound to this exact instance in the constructor, so assigning a new
        /// collection later will not update the view; add or remove items in place instead.
        /// </summary>
        public ObservableCollection<Item> Items { get; set; }

        public SettingsPage()
        {
            // This must run first because it creates the XAML elements, including MyListView,
            // which is null before this call.
            InitializeComponent();

            // The order here is the display order, and all 21 sites start enabled.
            Items = new ObservableCollection<Item>
            {
                new Item { Image="_alliance.png", Site="Alliance", Enabled=true },
                new Item { Image="_autotrader.png", Site="Autotrader", Enabled=true },
                new Item { Image="_carcity.png", Site="Carcity", Enabled=true },
                new Item { Image="_carnet.png", Site="Carnet", Enabled=true },
                new Item { Image="_cars24.png", Site="Cars24", Enabled=true },
                new Item { Image="_carsales.png", Site="Carsales", Enabled=true },
                new Item { Image="_carsguide.png", Site="Carsguide", Enabled=true },
                new Item { Image="_countrycars.png", Site="CountryCars", Enabled=true },
                new Item { Image="_drive.png", Site="Drive", Enabled=true },
                new Item { Image="_ebay.png", Site="Ebay", Enabled=true },
                new Item { Image="_f3.png", Site="F3", Enabled=true },
                new Item { Image="_facebook.png", Site="Facebook Market", Enabled=true },
                new Item { Image="_graysonline.png", Site="GraysOnline", Enabled=true },
                new Item { Image="_gumtree.png", Site="Gumtree", Enabled=true },
                new Item { Image="_merc.png", Site="Mercedes-Benz", Enabled=true },
                new Item { Image="_motorfind.png", Site="MotorFind", Enabled=true },
                new Item { Image="_shopforcars.png", Site="Shopforcars", Enabled=true },
                new Item { Image="_suttons.png", Site="Suttons", Enabled=true },
                new Item { Image="_toyota.png", Site="Toyota", Enabled=true },
                new Item { Image="_tradingpost.png", Site="Tradingpost", Enabled=true },
                new Item { Image="_vw.png", Site="VW", Enabled=true },
            };

            MyListView.ItemsSource = Items;
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The handler returns without an alert when the tap carries no item.
            if (e.Item == null)
                return;
            // Selection is cleared only after the user dismisses the alert, so the tapped row
            // stays highlighted while the alert is shown; the cast assumes the event came from a
            // ListView.
            await DisplayAlert("Item Tapped", "An item was tapped.", "OK");
            ((ListView)sender).SelectedItem = null;
        }

        private void Switch_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {

        }
    }
}
