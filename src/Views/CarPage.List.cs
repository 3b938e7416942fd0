/*
 * Reorders the loaded car listings in place by the chosen sort key and handles per-row actions on
 * the car list. Selecting a row stores the item's URL and its JSON in DataStore before pushing a
 * detail page, while tapping a row records it in history and opens its URL in the browser. The
 * favourite button reads which star image it shows to decide whether to add or remove the item,
 * and the share button builds a text message from the item's year, make, model and URL. One helper
 * shows or hides all search controls together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoDex.Services;
using EvvoDex.Models;
using Plugin.Settings.Abstractions;
using static EvvoDex.Services.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using Rg.Plugins.Popup.Services;

namespace EvvoDex.Views
{
	public partial class CarPage : ContentPage
    {
        /// <summary>
        /// Builds a sorted copy with LINQ, then clears the original collection and adds the copy
        /// back one by one, so the same items instance is refilled rather than replaced. isSorting
        /// is true while this runs and is reset on success or when one of the three caught
        /// exception types is thrown.
        /// </summary>
        void SortItems()
        {
            if (sort == SortBy.sortNone) { return; }
            try
            {
                if (items == null) { return; }
                isSorting = true;
                // Starts as a plain copy, so the current order is kept if no case below replaces
                // it.
                List<Item> sorted = items.ToList();
                switch (sort)
                {
                    case SortBy.sortPriceHighLow:
                        // For example, PriceInt values 5000, 12000, 8000 become 12000, 8000, 5000;
                        // LINQ ordering is stable, so equal keys keep their previous relative
                        // order.
                        sorted = (items.OrderByDescending(x => x.PriceInt)).ToList();
                        break;
                    case SortBy.sortPriceLowHigh:
                        sorted = (items.OrderBy(x => x.PriceInt)).ToList();
                        break;
                    case SortBy.sortKmHighLow:
                        sorted = (items.OrderByDescending(x => x.KmInt)).ToList();
                        break;
                    case SortBy.sortKmLowHigh:
                        sorted = (items.OrderBy(x => x.KmInt)).ToList();
                        break;
                    case SortBy.sortYearHighLow:
                        sorted = (items.OrderByDescending(x => x.YearInt)).ToList();
                        break;
                    case SortBy.sortYearLowHigh:
                        sorted = (items.OrderBy(x => x.YearInt)).ToList();
                        break;
                    case SortBy.sortNone:
                    default:
                        break;
                }
                // Clear
                lock (items)
                {
                    // Clearing and refilling happen under a lock on items, so the list is only
                    // rebuilt from the fully sorted copy.
                    if (sorted != null && items!=null)
                    {
                        items.Clear();
                        foreach (var c in sorted)
                        {
                            items.Add(c);
                        }
                    }
                    isSorting = false;
                }
            }
            catch (IndexOutOfRangeException) { isSorting = false; }
            catch (ArgumentOutOfRangeException) { isSorting = false; }
            catch (InvalidOperationException) { isSorting = false; }
        }
        

        private void CarsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Item item = e.SelectedItem as Item;
            // SelectedItem can be null, for example when the selection is cleared, so nothing is
            // stored or opened then.
            if (item == null) { return; }
            // DataStore gets the URL and serialized item before the detail page is pushed.
            DataStore.ItemUrl = item.Url;
            DataStore.ItemJson = Newtonsoft.Json.JsonConvert.SerializeObject(item);
            Navigation.PushAsync(new ItemDetailPage(new ViewModels.ItemDetailViewModel(item)));
        }

        private void CarsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Item selectedCar = e.Item as Item;
            // The tapped car is added to history before its listing opens in the browser.
            DataStore.AddHistory(selectedCar);
            Util.OpenUrlBrowser(selectedCar.Url);
        }

        void ShowHideGuiItems(bool show)
        {
            MakePicker.IsVisible = show;
            ModelPicker.IsVisible = show;
            BadgePicker.IsVisible = show;
            LocationPicker.IsVisible = show;
            YearItem.IsVisible = show;    
            KmItem.IsVisible = show;
            PriceItem.IsVisible = show;
            TypePicker.IsVisible = show;
            BodyPicker.IsVisible = show;
            SeatsPicker.IsVisible = show;
            TransPicker.IsVisible = show;
            SearchButton.IsVisible = show;
            ClearButton.IsVisible = show;
        }

        private void FavouriteBtn_Clicked(object sender, EventArgs e)
        {
            // Both casts require the sender to be an ImageButton whose BindingContext is an Item.
            ImageButton imgBtn = (ImageButton)sender;
            Item carItem = (Item)imgBtn.BindingContext;
            // Favourite state is taken from the current image source; if it matches neither star,
            // the click does nothing.
            if (imgBtn.Source.ToString().Contains(Common.starOn))
            {
                imgBtn.Source = Common.starOff;
                DataStore.RemoveFavorite(carItem);
            }
            else if (imgBtn.Source.ToString().Contains(Common.starOff))
            {
                imgBtn.Source = Common.starOn;
                DataStore.AddFavorite(carItem);
            }
        }

        private void ShareBtn_Clicked(object sender, EventArgs e)
        {
            Item sender_item = (Item)((ImageButton)sender).BindingContext;

            var message = new Plugin.Share.Abstractions.ShareMessage();
            string year = "";
            // A YearInt of -1 leaves the year out; 2015 gives the prefix "2015 " before the make
            // and model.
            if (sender_item.YearInt!=-1)
                year = sender_item.YearInt +" ";
            message.Text = "Hi,\nI have found this "+ year+ sender_item.Make + " " + sender_item.Model +" on the Gallatec App." +
                "\n"+ "Get the best deals by downloading the App at \nhttps://gallatec.example/download \ncar link:"+ sender_item.Url;
            message.Title = "Tordatro";
            Plugin.Share.CrossShare.Current.Share(message);
        }

        private void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {

        }
    }
}
