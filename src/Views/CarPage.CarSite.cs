/*
 * Adds to the partial CarPage a private nested enum listing site identifiers, each with a
 * consecutive integer value starting from zero.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarPage : ContentPage
    {
        enum CarSite
        {
            /// <summary>
            /// Zero is also the default value of an unassigned CarSite field.
            /// </summary>
            NoneSite = 0,
            Drive,
            eBay,
            GumTree,
            Graysonline,
            CarCity,
            Toyota,
            MotorFind,
            Cars24,
            Suttons,
            BMW,
            JohnhughesVolkswagen,
            Audi,
            Alliance,
            ShopForCars,
            F3,
            CarNet,
            Merc,
            CarsGuide,
            AutoTrader,
            Pickles,
            Manheim,
            TradingPost,
            Facebook,
            CountryCars,
            CarSales,
            Test,
            /// <summary>
            /// Takes value 27, one more than Test.
            /// </summary>
            LastSite
        }
    }
}
