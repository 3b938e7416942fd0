using Xamarin.Forms;

namespace EvvoDex.Views
{
    # region "- BikePage -"

    public partial class BikePage : ContentPage
    {
        #region "- BikePage Enum -"
        enum BikeSite
        {
            NoneSite,
            BikeSales,
            BikeBiz,
            GumTree,
            eBay,
            Graysonline,
            Facebook,
            Pickles,
            Manheim,
            TradingPost,
            Test,
            LastSite
        }
        #endregion \ BikePage Enum \
    }

    # endregion \ BikePage \
}
