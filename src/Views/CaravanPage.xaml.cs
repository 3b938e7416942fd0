/*
 * Shows a scrolling list of caravan items, each row with a photo, a price overlay, share and
 * favourite buttons, and detail labels. The constructor sets each item's star icon from the
 * favourites stored in DataStore, then attaches the items and a row template built in code by the
 * nested CaravanRowTemplate. The template wires each row's buttons back to this page's click
 * handlers, which read the row's Item from the button's BindingContext. Styles for the labels come
 * from FindStyle, which searches the page's resources first and the application's resources
 * second.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvvoDex.Helper;
using EvvoDex.Models;
using EvvoDex.Views;
using Plugin.Share;
using EvvoDex.Services;
using EvvoDex.ViewModels;

namespace EvvoDex.Views {
	public partial class CaravanPage : ContentPage {
		public CaravanPage(Data data)
		{
			InitializeComponent();
			// Each item is reset to starOff before the check, so its star reflects only
			// DataStore's current state, looked up by the item's Url.
			foreach (Item item in data.Items)
			{
				item.FavSource = Common.starOff;
				if (DataStore.IsFavorite(item.Url))
				{
					item.FavSource = Common.starOn;
				}
			}
			CaravanListView.ItemsSource = data.Items;
			// root lets the template attach this page's handlers to every row, and parentValues
			// gives FindStyle the page as the first place to search for styles.
			CaravanListView.ItemTemplate = new DataTemplate(new CaravanRowTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate);
		}

		void ShareBtn_Clicked(object sender, EventArgs e)
		{
			// The row cell's binding context is its Item, and the button inherits it, so the cast
			// yields the Item for the tapped row.
			Item item = (Item)((ImageButton)sender).BindingContext;
			var message = new Plugin.Share.Abstractions.ShareMessage();
			message.Text = "Hi,\nI have found this " + item.Description + " on the EvvoDex App.\ncaravan link:" + item.Url;
			message.Title = "EvvoDex";
			CrossShare.Current.Share(message);
		}

		void FavouriteBtn_Clicked(object sender, EventArgs e)
		{
			ImageButton imgBtn = (ImageButton)sender;
			Item item = (Item)imgBtn.BindingContext;
			// The toggle is chosen from the button's current image: starOn is checked first, then
			// starOff. If the source's text contains neither, the item and DataStore are left
			// unchanged.
			if (imgBtn.Source.ToString().Contains(Common.starOn))
			{
				item.FavSource = Common.starOff;
				DataStore.RemoveFavorite(item);
			}
			else if (imgBtn.Source.ToString().Contains(Common.starOff))
			{
				item.FavSource = Common.starOn;
				DataStore.AddFavorite(item);
			}
			// Setting the binding again makes the button re-read FavSource after the change above.
			imgBtn.SetBinding(ImageButton.SourceProperty, "FavSource");
		}

		private sealed partial class CaravanRowTemplate
		{
			internal CaravanPage root;
			internal object[] parentValues;
		}

		private sealed partial class CaravanRowTemplate {
			/// <summary>
			/// Runs once for each cell the list creates, so every style lookup and converter call
			/// below repeats per row.
			/// </summary>
			internal object LoadDataTemplate() {
				var cell = new ViewCell ();

				// With CachingEnabled false, each row's image is requested from its Uri rather
				// than taken from the image cache.
				var imageSource = new UriImageSource () {CacheValidity = new TimeSpan (14, 0, 0, 0, 0), CachingEnabled = false, };
				imageSource.SetBinding (UriImageSource.UriProperty, "Image");

				var priceLabel = new Label () {
					TextColor = Color.LightGreen,
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					BackgroundColor = Color.Transparent, };
				priceLabel.SetBinding (Label.TextProperty, "Price");

				var sourceImage = new Image () {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 25, };
				sourceImage.SetBinding (Image.SourceProperty, "Source");

				var shareButton = new ImageButton () {
					Margin = new Thickness (10, 10, 10, 10),
					Padding = new Thickness (5, 5, 5, 5),
					Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("share.png"),
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = 40,
					WidthRequest = 40, };
				shareButton.Clicked += root.ShareBtn_Clicked;

				var favouriteButton = new ImageButton () {
					Margin = new Thickness (10, 10, 10, 10),
					Padding = new Thickness (5, 5, 5, 5),
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					HeightRequest = 40,
					WidthRequest = 40, };
				favouriteButton.SetBinding (ImageButton.SourceProperty, "FavSource");
				favouriteButton.Clicked += root.FavouriteBtn_Clicked;

				var descriptionLabel = new Label () {
					Style = FindStyle ("LabelStyle"),
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"), };
				descriptionLabel.SetBinding (Label.TextProperty, "Description");

				var kmLabel = new Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"), };
				kmLabel.SetBinding (Label.TextProperty, "Km");

				var locationLabel = new Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"), };
				locationLabel.SetBinding (Label.TextProperty, "Location");

				var categoryLabel = new Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"), };
				categoryLabel.SetBinding (Label.TextProperty, "Catagory");

				var separator = new BoxView () {
					HeightRequest = 1,
					BackgroundColor = Color.LightGray, };
				Grid.SetRow (separator, 1);

				// The Grid's three children get no row or column, so all share the first cell and
				// overlap: the price box sits at the top left over the image, and the buttons sit
				// in a column at the right. Below the grid come the description, a horizontal
				// strip of km, location and category, and the separator.
				cell.View = new StackLayout () {Children = {new Grid () {
						Children = {new Image () {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Aspect = Aspect.AspectFit,
								HeightRequest = 180,
								BackgroundColor = Color.Black,
								Source = imageSource, }, new StackLayout () {
								Padding = new Thickness (1, 1, 1, 1),
								Children = {priceLabel}, BackgroundColor = Color.Black, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Opacity = 0.5, }, new StackLayout () {
								Padding = new Thickness (0, 0, 0, 0),
								HorizontalOptions = LayoutOptions.End,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = {sourceImage, shareButton, favouriteButton, }, }, }, }, descriptionLabel, new StackLayout () {
						Orientation = StackOrientation.Horizontal,
						Children = {kmLabel, locationLabel, categoryLabel, }, }, separator, }, Margin = new Thickness (1d), Padding = new Thickness (0d), };
				return cell;
			}

			/// <summary>
			/// Returns the first match from parentValues in order, then falls back to
			/// Application.Current. It returns null when the key is found nowhere or when the
			/// stored value is not a Style, leaving the label's default style.
			/// </summary>
			Style FindStyle (string key) {
				object value;
				foreach (var parent in parentValues) {
					var element = parent as VisualElement;
					if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out value))
						return value as Style;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
					return value as Style;
				return null;
			}
		}
	}
}
