/*
 * Sets up the app's shared resources and its main page. The constructor fills a fresh resource
 * dictionary with colours and a black-text label style. It then builds a Shell with one content
 * entry for each MenuItemType value that PageFor returns a page for, and makes that Shell the main
 * page.
 */
using System;
using EvvoDex.Models;
using EvvoDex.ViewModels;
using EvvoDex.Views;
using Xamarin.Forms;

namespace EvvoDex
{
    public class App : Application
    {
        public App()
        {
            Resources = new ResourceDictionary();
            Resources.Add("LightPrimaryColor", Color.WhiteSmoke);
            Resources.Add("DarkPrimaryColor", Color.Black);
            Resources.Add("InputDividerColorFocused", Color.FromHex("#3949AB"));
            Resources.Add("InputDividerColorDark", Color.FromHex("#212121"));
            Resources.Add("DarkHeaderColor", Color.FromHex("#1E1E1E"));
            Style labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            Resources.Add("LabelStyle", labelStyle);

            Shell shell = new Shell();
            // Enum.GetValues yields the values in declaration order, so the tabs follow the enum,
            // and each enum value's name becomes its tab title.
            foreach (MenuItemType type in Enum.GetValues(typeof(MenuItemType)))
            {
                Page page = PageFor(type);
                // A value that PageFor has no case for gets null and no tab.
                if (page != null)
                {
                    shell.Items.Add(new ShellContent { Title = type.ToString(), Content = page });
                }
            }
            MainPage = shell;
        }

        static Page PageFor(MenuItemType type)
        {
            switch (type)
            {
                case MenuItemType.Cars:
                    return new CarPage();
                case MenuItemType.Bikes:
                    return new BikePage();
                case MenuItemType.Boats:
                    // Boats and caravans each get their own new, empty Data.
                    return new BoatPage(new Data());
                case MenuItemType.Caravans:
                    return new CaravanPage(new Data());
                case MenuItemType.Shopping:
                    return new ShoppingPage();
                case MenuItemType.Favorites:
                    return new FavPage();
                case MenuItemType.History:
                    return new HistoryPage();
                case MenuItemType.Settings:
                    return new SettingsPage();
                default:
                    return null;
            }
        }
    }
}
