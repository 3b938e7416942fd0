/*
 * A guide page with one instruction and an OK button that stores the time it was dismissed and
 * then closes the page.
 */
using System;
using Plugin.Settings;
using Xamarin.Forms;

namespace EvvoDex.Views
{
    // first-run guide of the bike search; OK records when it was shown
    public class GuidePage : ContentPage
    {
        public GuidePage()
        {
            Title = "Guide";
            var okButton = new Button { Text = "OK" };
            okButton.Clicked += OkButton_Clicked;
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Pick a make and press Search. Sort orders the next results; Clear resets the pickers." },
                    okButton
                }
            };
        }

        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            // The "o" format is a round-trip timestamp, so the stored text parses back to the same
            // time.
            CrossSettings.Current.AddOrUpdateValue("GuidePageLastPromptTime", DateTime.Now.ToString("o"));
            // PopModalAsync assumes the page was pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
