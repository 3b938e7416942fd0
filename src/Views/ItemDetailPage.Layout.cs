/*
 * Builds the item detail page in code: it registers light and dark colors and themed styles as
 * resources, then stacks an ad, an image carousel, description, price, spec icons, three action
 * buttons and seller comments inside a scroll view. Theme colors come from ThemeBinding, which
 * runs AppThemeBindingExtension by hand through ValueTargetProvider.
 */
using PanCardView.Controls;
using PanCardView.Processors;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : ContentPage
    {
        /// <summary>
        /// Kept as fields so other members of the partial class can reach the action buttons after
        /// InitializeComponent creates them.
        /// </summary>
        private Button UrlButton;
        private Button SaveButton;
        private Button ShareButton;

        /// <summary>
        /// Resources.Add throws on an existing key, so this should run once per page instance.
        /// </summary>
        private void InitializeComponent()
        {
            var lightPrimaryColor = Color.White;
            var lightSecondaryColor = Color.Black;
            var lightThirdColor = Color.Black;
            var darkPrimaryColor = Color.Black;
            var darkSecondaryColor = Color.Teal;
            var darkThirdColor = Color.Red;

            SetBinding(TitleProperty, new Binding("Title"));

            Resources.Add("LightPrimaryColor", lightPrimaryColor);
            Resources.Add("LightSecondaryColor", lightSecondaryColor);
            Resources.Add("LightThirdColor", lightThirdColor);
            Resources.Add("DarkPrimaryColor", darkPrimaryColor);
            Resources.Add("DarkSecondaryColor", darkSecondaryColor);
            Resources.Add("DarkThirdColor", darkThirdColor);

            var buttonStyle = new Style(typeof(Button));
            buttonStyle.Setters.Add(ThemeSetter(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor));
            buttonStyle.Setters.Add(ThemeSetter(Button.TextColorProperty, lightSecondaryColor, darkSecondaryColor));
            Resources.Add("ButtonStyle", buttonStyle);

            var pickerStyle = new Style(typeof(Picker));
            pickerStyle.Setters.Add(ThemeSetter(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor));
            pickerStyle.Setters.Add(ThemeSetter(Picker.TextColorProperty, lightSecondaryColor, darkSecondaryColor));
            Resources.Add("PickerStyle", pickerStyle);

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(ThemeSetter(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor));
            entryStyle.Setters.Add(ThemeSetter(Entry.TextColorProperty, lightSecondaryColor, darkSecondaryColor));
            entryStyle.Setters.Add(ThemeSetter(Entry.PlaceholderColorProperty, lightSecondaryColor, darkSecondaryColor));
            Resources.Add("EntryStyle", entryStyle);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(ThemeSetter(Label.TextColorProperty, lightSecondaryColor, darkSecondaryColor));
            Resources.Add("LabelStyle", labelStyle);

            var mainLayout = new StackLayout
            {
                Spacing = 5,
                Padding = new Thickness(0)
            };

            // Advertisement
            var adLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            var adView = new AdControlView
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            adView.SetBinding(VisualElement.BackgroundColorProperty, ThemeBinding(adView, VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor));
            adLayout.Children.Add(adView);
            mainLayout.Children.Add(adLayout);

            // Pictures
            var carouselView = new PanCardView.CarouselView(new CarouselProcessor
            {
                ScaleFactor = 0.5,
                OpacityFactor = 0,
                RotationFactor = 0.1
            });
            carouselView.SetBinding(PanCardView.CardsView.ItemsSourceProperty, new Binding("Item.Images"));
            carouselView.SetBinding(PanCardView.CardsView.SelectedIndexProperty, new Binding("CurrentIndex"));
            carouselView.BackgroundColor = Color.Black;
            carouselView.SetValue(PanCardView.CardsView.ItemTemplateProperty, CreateImageCardTemplate());
            var indicators = new IndicatorsControl();
            indicators.SetValue(IndicatorsControl.ToFadeDurationProperty, 1500);
            carouselView.Children.Add(indicators);
            var leftArrow = new LeftArrowControl();
            leftArrow.SetValue(ArrowControl.ToFadeDurationProperty, 2500);
            carouselView.Children.Add(leftArrow);
            var rightArrow = new RightArrowControl();
            rightArrow.SetValue(ArrowControl.ToFadeDurationProperty, 2500);
            carouselView.Children.Add(rightArrow);
            mainLayout.Children.Add(carouselView);

            var descriptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Item.Description"));
            SetThemeTextColor(descriptionLabel, darkPrimaryColor, lightPrimaryColor);
            mainLayout.Children.Add(descriptionLabel);

            var priceLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding("Item.Price"));
            SetThemeTextColor(priceLabel, darkPrimaryColor, lightPrimaryColor);
            mainLayout.Children.Add(priceLabel);

            // Specifications
            var specsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center
            };

            var kmLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5)
            };
            kmLayout.Children.Add(CreateIcon("odometer_icon.png"));
            var kmLabel = CreateSpecLabel("Item.Km");
            SetThemeTextColor(kmLabel, darkPrimaryColor, lightPrimaryColor);
            kmLayout.Children.Add(kmLabel);
            specsLayout.Children.Add(kmLayout);

            var fuelLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5)
            };
            fuelLayout.Children.Add(CreateIcon("engine_icon.png"));
            var fuelLabel = CreateSpecLabel("Item.FuelType");
            SetThemeTextColor(fuelLabel, darkPrimaryColor, lightPrimaryColor);
            fuelLayout.Children.Add(fuelLabel);
            specsLayout.Children.Add(fuelLayout);

            var transmissionLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5)
            };
            transmissionLayout.Children.Add(CreateIcon("trans_icon.png"));
            var transmissionLabel = CreateSpecLabel("Item.Transmission");
            SetThemeTextColor(transmissionLabel, darkPrimaryColor, lightPrimaryColor);
            transmissionLayout.Children.Add(transmissionLabel);
            specsLayout.Children.Add(transmissionLayout);

            mainLayout.Children.Add(specsLayout);

            // Actions
            var buttonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            UrlButton = CreateActionButton();
            UrlButton.StyleId = "UrlButton";
            UrlButton.SetBinding(Button.TextProperty, new Binding("Item.Site", stringFormat: "Go {0:N}"));
            UrlButton.Clicked += UrlButton_Clicked;
            buttonsLayout.Children.Add(UrlButton);

            SaveButton = CreateActionButton();
            SaveButton.StyleId = "SaveButton";
            SaveButton.Text = "Save";
            SaveButton.Clicked += SaveButton_Clicked;
            buttonsLayout.Children.Add(SaveButton);

            ShareButton = CreateActionButton();
            ShareButton.StyleId = "ShareButton";
            ShareButton.Text = "Share";
            ShareButton.Clicked += ShareButton_Clicked;
            buttonsLayout.Children.Add(ShareButton);

            mainLayout.Children.Add(buttonsLayout);

            // Seller's comments
            var commentsLayout = new StackLayout();
            var commentsTitleLabel = new Label
            {
                Text = "Seller's comments",
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            SetThemeTextColor(commentsTitleLabel, darkPrimaryColor, lightPrimaryColor);
            commentsLayout.Children.Add(commentsTitleLabel);

            var commentsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            commentsLabel.SetBinding(Label.TextProperty, new Binding("Item.Comments"));
            SetThemeTextColor(commentsLabel, darkPrimaryColor, lightPrimaryColor);
            commentsLayout.Children.Add(commentsLabel);

            mainLayout.Children.Add(commentsLayout);

            Content = new ScrollView
            {
                Content = mainLayout
            };
        }

        private static Image CreateIcon(string source)
        {
            return new Image
            {
                Source = ImageSource.FromFile(source),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                HeightRequest = 50
            };
        }

        private static Label CreateSpecLabel(string path)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // The path resolves against the inherited BindingContext, so "Item.Km" reads Km from
            // the context's Item.
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        private static Button CreateActionButton()
        {
            return new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Button)),
                TextColor = Color.White,
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        private static void SetThemeTextColor(Label label, Color light, Color dark)
        {
            label.SetBinding(Label.TextColorProperty, ThemeBinding(label, Label.TextColorProperty, light, dark));
        }

        private static Setter ThemeSetter(BindableProperty property, Color light, Color dark)
        {
            var setter = new Setter { Property = property };
            // Setter.Value is a plain CLR property, so its PropertyInfo is passed as the target
            // property instead of a BindableProperty.
            setter.Value = ThemeBinding(setter, typeof(Setter).GetRuntimeProperty(nameof(Setter.Value)), light, dark);
            return setter;
        }

        private static BindingBase ThemeBinding(object target, object targetProperty, object light, object dark)
        {
            var extension = new AppThemeBindingExtension
            {
                Light = light,
                Dark = dark
            };
            // ProvideValue asks the provider for IProvideValueTarget and receives the target
            // object and property given here.
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, targetProperty));
        }

        private class ValueTargetProvider : IServiceProvider, IProvideValueTarget
        {
            public ValueTargetProvider(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                // Only IProvideValueTarget is served; any other service request returns null.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
