using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace EvvoDex.Controls
{
    // a shopping result's detail: its name and description over the list
    public class PopupCategoryPage : PopupPage
    {
        /// <summary>
        /// The name is shown bold above the description, both in one padded white stack.
        /// </summary>
        public PopupCategoryPage(string name, string description)
        {
            var layout = new StackLayout { Padding = new Thickness(20), BackgroundColor = Color.White };
            layout.Children.Add(new Label { Text = name, FontAttributes = FontAttributes.Bold });
            layout.Children.Add(new Label { Text = description });
            Content = layout;
        }
    }
}
