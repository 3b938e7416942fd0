/*
 * Builds a sample car listing, opens the detail page the way the car results do, and walks the
 * page's view tree to check its labels, image carousel and buttons. Open seeds DataStore with the
 * listing before the page is built. Views flattens the tree into a list. Press clicks a button
 * found by StyleId and returns what the app wrote to the console, which is where these tests read
 * the browser, save and share actions. The favourite set by Save is kept in DataStore, so later
 * checks go through DataStore.IsFavorite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvvoDex.Models;
using EvvoDex.Services;
using EvvoDex.ViewModels;
using EvvoDex.Views;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using PanCardView;
using Xamarin.Forms;
using Xunit;

namespace EvvoDex.Tests
{
    public class ItemDetailPageTests
    {
        /// <summary>
        /// Fills every field the page shows; the year is a parameter so a test can pass -1 for an
        /// unknown year, and it also ends the URL, so Car(2015) and Car(-1) get different URLs.
        /// </summary>
        static Item Car(int year)
        {
            Item item = new Item();
            item.Url = "https://www.carsales.com.au/cars/details/test-detail-" + year;
            item.Site = "Carsales";
            item.YearInt = year;
            item.Make = "Toyota";
            item.Model = "Corolla";
            item.Description = year + " Toyota Corolla Ascent";
            item.Price = "$12,990";
            item.Km = "85,000 km";
            item.FuelType = "Petrol";
            item.Transmission = "Automatic";
            item.Comments = "One owner, full service history.";
            item.Images.Add(new ImageItem { Source = "https://img.example/1.jpg" });
            item.Images.Add(new ImageItem { Source = "https://img.example/2.jpg" });
            return item;
        }

        // opens the page as the car results' selection does
        static ItemDetailPage Open(Item item)
        {
            // The store is seeded before the constructor runs, so anything the page reads from it
            // while building sees this listing rather than one left by an earlier test.
            DataStore.ItemUrl = item.Url;
            DataStore.ItemJson = JsonConvert.SerializeObject(item);
            return new ItemDetailPage(new ItemDetailViewModel(item));
        }

        /// <summary>
        /// Depth first, parent before children, so list order follows layout order; only
        /// ScrollView, ContentView and its subclasses, and Layout&lt;View&gt; are entered, and any
        /// other element is added as a leaf.
        /// </summary>
        static void Views(Element e, List<Element> found)
        {
            found.Add(e);
            if (e is ScrollView)
            {
                Views(((ScrollView)e).Content, found);
            }
            else if (e is ContentView)
            {
                Views(((ContentView)e).Content, found);
            }
            else if (e is Layout<View>)
            {
                foreach (View child in ((Layout<View>)e).Children)
                {
                    Views(child, found);
                }
            }
        }

        /// <summary>
        /// Output is captured only for this click, and the real writer is restored in finally even
        /// if the handler throws; an unknown StyleId gives null from Find, so the click then fails
        /// with a NullReferenceException rather than an assertion.
        /// </summary>
        static string Press(List<Element> views, string styleId)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                ((Button)views.Find(v => v.StyleId == styleId)).SendClicked();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ShowsTheItemAndGoSaveShareWork()
        {
            Item car = Car(2015);
            ItemDetailPage page = Open(car);
            List<Element> views = new List<Element>();
            Views(((ContentPage)page).Content, views);

            List<string> texts = new List<string>();
            foreach (Element v in views)
            {
                if (v is Label)
                {
                    texts.Add(((Label)v).Text);
                }
            }
            // Only Label elements are kept, in tree order, so this also checks that the seller's
            // comments heading sits between the transmission and the comments text.
            Assert.Equal(new List<string> { "2015 Toyota Corolla Ascent", "$12,990", "85,000 km", "Petrol", "Automatic",
                "Seller's comments", "One owner, full service history." }, texts);

            // One carousel entry per image; the template is instantiated by hand and bound to the
            // second entry to check that a card shows its own image source.
            CardsView cards = (CardsView)views.Find(v => v is CardsView);
            Assert.Equal(2, cards.ItemsSource.Count);
            ContentView card = (ContentView)cards.ItemTemplate.CreateContent();
            card.BindingContext = cards.ItemsSource[1];
            Assert.Equal("Uri: https://img.example/2.jpg", ((CachedImage)((Frame)card.Content).Content).Source.ToString());

            // Held once so the same button's text can be checked after each press.
            Button save = (Button)views.Find(v => v.StyleId == "SaveButton");
            Assert.Equal("Go Carsales", ((Button)views.Find(v => v.StyleId == "UrlButton")).Text);
            Assert.Contains("[browser] open " + car.Url, Press(views, "UrlButton"));

            // Save toggles: the first press stores the favourite and relabels the button Saved,
            // and the second removes it and relabels it Save.
            Assert.Contains("Saved successfully.", Press(views, "SaveButton"));
            Assert.Equal("Saved", save.Text);
            Assert.True(DataStore.IsFavorite(car.Url));
            Press(views, "SaveButton");
            Assert.Equal("Save", save.Text);
            Assert.False(DataStore.IsFavorite(car.Url));

            // The share text names year, make and model, then the listing URL.
            string shared = Press(views, "ShareButton");
            Assert.Contains("I have found this 2015 Toyota Corolla on the Gallatec App.", shared);
            Assert.Contains("car link: " + car.Url, shared);
        }

        [Fact]
        public void ShareLeavesOutAnUnknownYear()
        {
            List<Element> views = new List<Element>();
            // With YearInt -1 the share text must drop the year instead of printing -1.
            Views(((ContentPage)Open(Car(-1))).Content, views);

            Assert.Contains("I have found this Toyota Corolla on", Press(views, "ShareButton"));
        }
    }
}
