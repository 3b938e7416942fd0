/*
 * Shows an item's details through an ItemDetailViewModel bound as the page's BindingContext, and
 * handles three buttons: opening the item URL in a browser, toggling the item as a favorite, and
 * sharing a text message about it. The save and share handlers rebuild the item by deserializing
 * DataStore.ItemJson rather than reading the view model. The isSaved flag is page state shared
 * across save taps.
 */
using EvvoDex.Models;
using System;
using System.CodeDom.Compiler;
using EvvoDex.ViewModels;
using EvvoDex.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using PanCardView;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace EvvoDex.Views
{
	public partial class ItemDetailPage : ContentPage
	{
		ItemDetailViewModel viewModel;

        /// <summary>
        /// When true, the next Save tap adds a favorite; when false, it removes it.
        /// </summary>
        bool isSaved = true;
		public ItemDetailPage()
        {
            InitializeComponent();
            // A fixed sample item gives the parameterless constructor a view model to bind.
            var item = new Item
            {
                Image = "loading.gif",
                Text = "Item 1",
                Description = "This is an item description."
            };

            var cardsView = new CardsView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    return new ContentView();
                })
            };
            cardsView.SetBinding(CardsView.ItemsSourceProperty, "Images");
            cardsView.SetBinding(CardsView.SelectedIndexProperty, "CurrentIndex");

            viewModel = new ItemDetailViewModel(item);
            BindingContext = viewModel;
        }

        public ItemDetailPage(ItemDetailViewModel viewModel)
        {
            isSaved = true;
            InitializeComponent();
            // The field and BindingContext refer to the same view model instance.
            this.BindingContext = this.viewModel = viewModel;
        }

        private void UrlButton_Clicked(object sender, EventArgs e)
        {
            Util.OpenUrlBrowser(DataStore.ItemUrl);
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            Item item = new Item();
            item = JsonConvert.DeserializeObject<Item>(DataStore.ItemJson);
            // Taps alternate: the first adds the item and shows "Saved", and the flag flips to
            // false so the second removes it and shows "Save".
            if (isSaved){
                DataStore.AddFavorite(item);
                SaveButton.Text = "Saved";
                await Toast.MakeText("Saved successfully.", ToastDuration.Short).Show();
            } else {
                DataStore.RemoveFavorite(item);
                SaveButton.Text = "Save";
            }
            isSaved = !isSaved;
        }

        private void ShareButton_Clicked(object sender, EventArgs e)
        {
            Item item = new Item();
            item = JsonConvert.DeserializeObject<Item>(DataStore.ItemJson);
            var message = new ShareMessage();
            var yearText = "";
            // A YearInt of -1 leaves yearText empty, so the text reads "this Make Model"; 2015
            // gives "this 2015 Make Model".
            if(item.YearInt != -1) {
                yearText = item.YearInt.ToString() + " ";
            }
            message.Text = "Hi,\nI have found this " + yearText +  item.Make + " " + item.Model + " on the Gallatec App.\n" +
                        "Get the best deals in Australia downloading the App at \n" +
                        "https://gallatec.example/download \n" +
                        "car link: " + item.Url;
            message.Title = "Gallatec";
            message.Url = item.Url;
            CrossShare.Current.Share(message, null);
        }
    }
}
