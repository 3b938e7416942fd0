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
	public partial class CaravanPage : global::Xamarin.Forms.ContentPage {
		public CaravanPage(Data data)
		{
			InitializeComponent();
			foreach (Item item in data.Items)
			{
				item.FavSource = Common.starOff;
				if (DataStore.IsFavorite(item.Url))
				{
					item.FavSource = Common.starOn;
				}
			}
			CaravanListView.ItemsSource = data.Items;
			CaravanListView.ItemTemplate = new DataTemplate(new CaravanRowTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate);
		}

		void ShareBtn_Clicked(object sender, EventArgs e)
		{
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
			imgBtn.SetBinding(ImageButton.SourceProperty, "FavSource");
		}

		private sealed partial class CaravanRowTemplate
		{
			internal CaravanPage root;
			internal object[] parentValues;
		}

		private sealed partial class CaravanRowTemplate {
			internal object LoadDataTemplate() {
				var cell = new global::Xamarin.Forms.ViewCell ();

				var imageSource = new global::Xamarin.Forms.UriImageSource () {CacheValidity = new global::System.TimeSpan (14, 0, 0, 0, 0), CachingEnabled = false, };
				imageSource.SetBinding (global::Xamarin.Forms.UriImageSource.UriProperty, "Image");

				var priceLabel = new global::Xamarin.Forms.Label () {
					TextColor = global::Xamarin.Forms.Color.LightGreen,
					FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Large"),
					FontAttributes = global::Xamarin.Forms.FontAttributes.Bold,
					HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
					VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
					BackgroundColor = global::Xamarin.Forms.Color.Transparent, };
				priceLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Price");

				var sourceImage = new global::Xamarin.Forms.Image () {
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
					HeightRequest = 25, };
				sourceImage.SetBinding (global::Xamarin.Forms.Image.SourceProperty, "Source");

				var shareButton = new global::Xamarin.Forms.ImageButton () {
					Margin = new global::Xamarin.Forms.Thickness (10, 10, 10, 10),
					Padding = new global::Xamarin.Forms.Thickness (5, 5, 5, 5),
					Source = (global::Xamarin.Forms.ImageSource)new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("share.png"),
					BackgroundColor = global::Xamarin.Forms.Color.Transparent,
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
					HeightRequest = 40,
					WidthRequest = 40, };
				shareButton.Clicked += root.ShareBtn_Clicked;

				var favouriteButton = new global::Xamarin.Forms.ImageButton () {
					Margin = new global::Xamarin.Forms.Thickness (10, 10, 10, 10),
					Padding = new global::Xamarin.Forms.Thickness (5, 5, 5, 5),
					BackgroundColor = global::Xamarin.Forms.Color.Transparent,
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand,
					HeightRequest = 40,
					WidthRequest = 40, };
				favouriteButton.SetBinding (global::Xamarin.Forms.ImageButton.SourceProperty, "FavSource");
				favouriteButton.Clicked += root.FavouriteBtn_Clicked;

				var descriptionLabel = new global::Xamarin.Forms.Label () {
					Style = FindStyle ("LabelStyle"),
					LineBreakMode = global::Xamarin.Forms.LineBreakMode.NoWrap,
					FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Large"), };
				descriptionLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Description");

				var kmLabel = new global::Xamarin.Forms.Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					LineBreakMode = global::Xamarin.Forms.LineBreakMode.NoWrap,
					FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Small"), };
				kmLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Km");

				var locationLabel = new global::Xamarin.Forms.Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
					LineBreakMode = global::Xamarin.Forms.LineBreakMode.NoWrap,
					FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Small"), };
				locationLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Location");

				var categoryLabel = new global::Xamarin.Forms.Label () {
					Style = FindStyle ("LabelStyle"),
					WidthRequest = 100,
					LineBreakMode = global::Xamarin.Forms.LineBreakMode.NoWrap,
					FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Small"), };
				categoryLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Catagory");

				var separator = new global::Xamarin.Forms.BoxView () {
					HeightRequest = 1,
					BackgroundColor = global::Xamarin.Forms.Color.LightGray, };
				global::Xamarin.Forms.Grid.SetRow (separator, 1);

				cell.View = new global::Xamarin.Forms.StackLayout () {Children = {new global::Xamarin.Forms.Grid () {
						Children = {new global::Xamarin.Forms.Image () {
								HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
								Aspect = global::Xamarin.Forms.Aspect.AspectFit,
								HeightRequest = 180,
								BackgroundColor = global::Xamarin.Forms.Color.Black,
								Source = imageSource, }, new global::Xamarin.Forms.StackLayout () {
								Padding = new global::Xamarin.Forms.Thickness (1, 1, 1, 1),
								Children = {priceLabel}, BackgroundColor = global::Xamarin.Forms.Color.Black, HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand, VerticalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand, Opacity = 0.5, }, new global::Xamarin.Forms.StackLayout () {
								Padding = new global::Xamarin.Forms.Thickness (0, 0, 0, 0),
								HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End,
								VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
								Children = {sourceImage, shareButton, favouriteButton, }, }, }, }, descriptionLabel, new global::Xamarin.Forms.StackLayout () {
						Orientation = global::Xamarin.Forms.StackOrientation.Horizontal,
						Children = {kmLabel, locationLabel, categoryLabel, }, }, separator, }, Margin = new global::Xamarin.Forms.Thickness (1d), Padding = new global::Xamarin.Forms.Thickness (0d), };
				return cell;
			}

			global::Xamarin.Forms.Style FindStyle (string key) {
				object value;
				foreach (var parent in parentValues) {
					var element = parent as global::Xamarin.Forms.VisualElement;
					if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out value))
						return value as global::Xamarin.Forms.Style;
				}
				if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue (key, out value))
					return value as global::Xamarin.Forms.Style;
				return null;
			}
		}
	}
}
