/*
 * Shows a scrolling list of listings from a Data object, with each row built in code rather than
 * XAML. The constructor builds one DataTemplate and assigns it, along with _data.Items, to
 * BoatListView. Each row shows a photo with a translucent price overlay, a side column with a
 * source logo and share and favourite buttons, then a description, a line of km, location and
 * category labels, and a divider. The favourite handler toggles the row item's FavSource and adds
 * it to or removes it from DataStore.
 */
using EvvoDex.Interface;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.ViewModels;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoatPage : ContentPage
    {
        /// <summary>
        /// Holds the Data passed to the constructor; its Items fill the list, and its Share value
        /// is used by every row's share button.
        /// </summary>
        public Data _data;

        public BoatPage(Data data, AddToFixItem add = null)
        {
            InitializeComponent();
            _data = data;

            // The factory runs once for each cell, so every row gets its own controls; each string
            // binding resolves against that row's item, which is the cell's BindingContext.
            DataTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid();

                Image image = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 180,
                    BackgroundColor = Color.Black
                };
                // Caching is disabled, so the image is not kept in the local cache; the Uri is
                // bound from the item's Image property.
                UriImageSource imageSource = new UriImageSource { CacheValidity = TimeSpan.FromDays(14), CachingEnabled = false };
                imageSource.SetBinding(UriImageSource.UriProperty, "Image");
                image.Source = imageSource;
                grid.Children.Add(image);

                Label priceLabel = new Label
                {
                    TextColor = Color.LightGreen,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,

                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");

                StackLayout priceStack = new StackLayout
                {
                    Padding = 1,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                    Children =
                    {
                        priceLabel
                    }
                };
                // The price stack sits in the same grid cell as the photo; with StartAndExpand
                // alignment it overlays the photo's top-left corner.
                Grid.SetRow(priceStack, 0);
                Grid.SetColumn(priceStack, 0);
                grid.Children.Add(priceStack);

                Image sourceImage = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 25
                };
                sourceImage.SetBinding(Image.SourceProperty, "Source");

                StackLayout backGridStack = new StackLayout { Padding = 0, Children = 
                    { sourceImage }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand };
                // This column also shares row 0, column 0, and its End alignment places the logo
                // and buttons over the right side of the photo.
                Grid.SetRow(backGridStack, 0);
                Grid.SetColumn(backGridStack, 0);

                ImageButton shareButton = new ImageButton
                {
                    Margin = 10,
                    Padding = 5,
                    Source = "share.png",
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                // The handler does not read the row, so every row shares the same _data.Share
                // content.
                shareButton.Clicked += ShareBtn_Clicked;
                backGridStack.Children.Add(shareButton);

                ImageButton favouriteButton = new ImageButton
                {
                    Margin = 10,
                    Padding = 5,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 40,
                    WidthRequest = 40,
                };
                // The bound FavSource decides which star is shown, and FavouriteBtn_Clicked reads
                // that source to decide which way to toggle.
                favouriteButton.SetBinding(ImageButton.SourceProperty, "FavSource");
                favouriteButton.Clicked += FavouriteBtn_Clicked;
                backGridStack.Children.Add(favouriteButton);

                grid.Children.Add(backGridStack);

                Label descriptionLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelStyle"],
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");

                Label kmLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelStyle"],
                    WidthRequest = 100,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                kmLabel.SetBinding(Label.TextProperty, "Km");

                Label locationLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelStyle"],
                    WidthRequest = 100,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                locationLabel.SetBinding(Label.TextProperty, "Location");

                Label catagoryLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelStyle"],
                    WidthRequest = 100,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                catagoryLabel.SetBinding(Label.TextProperty, "Catagory");

                StackLayout span = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal, Children =
                    {
                        kmLabel,
                        locationLabel,
                        catagoryLabel
                    }
                };

                // The one-pixel divider is the last child of the row stack, so it separates this
                // row from the next.
                BoxView boxView = new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray };
                Grid.SetRow(boxView, 1);

                var stack = new StackLayout {
                    Margin = 1,
                    Padding = 0,
                    Children =
                    {
                        grid,
                        descriptionLabel,
                        span,
                        boxView
                    }
                };

                return new ViewCell { View = stack };
            });
            // Both the items and the template are set once, when the page is constructed.
            BoatListView.ItemsSource = _data.Items;
            BoatListView.ItemTemplate = DataTemplate;
        }

        public DataTemplate DataTemplate { get; private set; }

        private void ShareBtn_Clicked(object sender, EventArgs e)
        {
            // Passes _data.Share to the platform share sheet as text; the returned task is not
            // awaited.
            Xamarin.Essentials.Share.RequestAsync(_data.Share);
        }

        private void FavouriteBtn_Clicked(object sender, EventArgs e)
        {
            ImageButton image = sender as ImageButton;
            // The row's data object is recovered from the button's BindingContext, which the list
            // sets to that row's Item.
            Item item = (Item)image.BindingContext;
            // A FileImageSource's ToString gives "File: " followed by its file name, so this
            // matches only when the filled star is showing.
            if (string.Equals(image.Source.ToString(), "File: filled_star.png"))
            {
                // Filled star to empty star: the item becomes star.png, is removed from the
                // favourites store, and the button returns to width 40.
                item.FavSource = "star.png";
                DataStore.RemoveFavorite(item);
                image.WidthRequest = 40;
            }
            else
            {
                // Empty star to filled star: the item becomes filled_star.png, is stored as a
                // favourite, and the button widens to 45. A second tap then takes the branch above
                // and restores star.png and width 40.
                item.FavSource = "filled_star.png";
                DataStore.AddFavorite(item);
                image.WidthRequest = 45;
            }
            // Sets the source binding to FavSource again, so the button shows the icon just
            // written to the item.
            image.SetBinding(ImageButton.SourceProperty, "FavSource");
        }
    }
}
