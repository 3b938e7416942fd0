using System;
using PanCardView.EventArgs;
using EvvoDex.Models;
using EvvoDex.ViewModels;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingPage : ContentPage
    {
        private double _previousCardMovement;

        public ShoppingPage()
        {
            InitializeComponent();
        }

        private void ShowRecordDetails(ItemTappedEventArgs e)
        {
            ShoppingViewModel viewModel = e.Item as ShoppingViewModel;
            NextPage(viewModel);
        }

        private async void NextPage(ShoppingViewModel viewModel)
        {
            await PopupNavigation.PushAsync(new PopupCategoryPage(viewModel.ProductName, viewModel.Description));
        }

        private void CardView_Swiped(object sender, CardSwipedEventArgs e)
        {
        }

        private void CardView_MovementCommand(object sender, MovementEventArgs e)
        {
            _previousCardMovement = e.Movement;
        }

        private void CardView_SelectCommand(ItemTappedEventArgs e)
        {
        }

        private void listView_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void KeywordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;


        }
    }
}
