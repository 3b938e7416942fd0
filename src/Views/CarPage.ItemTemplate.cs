using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    public partial class CarPage : ContentPage
    {
        private sealed partial class CarRowTemplate
        {
            readonly CarPage root;

            internal CarRowTemplate(CarPage root)
            {
                this.root = root;
            }

            internal object LoadDataTemplate()
            {
                var template_root = new Grid();
                template_root.RowDefinitions.Add(new RowDefinition
                {
                    Height = new OnIdiom<GridLength> { Tablet = 250d, Phone = 150d }
                });
                template_root.RowDefinitions.Add(new RowDefinition
                {
                    Height = new OnIdiom<GridLength> { Tablet = 50d, Phone = 20d }
                });

                var cachedImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    CacheType = CacheType.Memory,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("autoscanner.gif"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CacheDuration = TimeSpan.FromDays(2),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("image_error.png"),
                    BackgroundColor = Color.Black,
                    WidthRequest = 90d
                };
                cachedImage.SetBinding(CachedImage.SourceProperty, "Image");
                cachedImage.Error += root.CachedImage_Error;
                Grid.SetRow(cachedImage, 0);
                cachedImage.HeightRequest = new OnIdiom<double> { Tablet = 450d, Phone = 250d };
                template_root.Children.Add(cachedImage);

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                Grid.SetRow(stackLayout, 0);
                Grid.SetColumn(stackLayout, 0);
                var label = new Label
                {
                    TextColor = Color.LightBlue,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                label.SetBinding(Label.TextProperty, "Km");
                label.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                stackLayout.Children.Add(label);
                template_root.Children.Add(stackLayout);

                var stackLayout1 = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5
                };
                Grid.SetRow(stackLayout1, 0);
                Grid.SetColumn(stackLayout1, 0);
                var label1 = new Label
                {
                    TextColor = Color.LightBlue,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                label1.SetBinding(Label.TextProperty, "Location");
                label1.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                stackLayout1.Children.Add(label1);
                template_root.Children.Add(stackLayout1);

                var stackLayout2 = new StackLayout
                {
                    Padding = new Thickness(1d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(stackLayout2, 0);
                Grid.SetColumn(stackLayout2, 0);
                var label2 = new Label
                {
                    TextColor = Color.Yellow,
                    BackgroundColor = Color.Black,
                    Opacity = 0.5,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label2.SetBinding(Label.TextProperty, "Price");
                label2.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                stackLayout2.Children.Add(label2);
                template_root.Children.Add(stackLayout2);

                var stackLayout3 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Black
                };
                Grid.SetRow(stackLayout3, 1);
                var label3 = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Black,
                    TextColor = Color.White
                };
                label3.SetBinding(Label.TextProperty, "Description");
                label3.FontSize = new OnIdiom<double>
                {
                    Tablet = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Phone = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                stackLayout3.Children.Add(label3);
                template_root.Children.Add(stackLayout3);

                var buttonStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(buttonStack, 0);
                var shareButton = new ImageButton
                {
                    Source = "share.png",
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                shareButton.Clicked += root.ShareBtn_Clicked;
                buttonStack.Children.Add(shareButton);
                var favouriteButton = new ImageButton
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                favouriteButton.SetBinding(ImageButton.SourceProperty, "FavSource");
                favouriteButton.Clicked += root.FavouriteBtn_Clicked;
                buttonStack.Children.Add(favouriteButton);
                template_root.Children.Add(buttonStack);
                return template_root;
            }
        }
    }
}
