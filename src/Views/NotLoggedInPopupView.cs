using Rg.Plugins.Popup.Pages;

namespace EvvoDex.Views
{
    // Stand-in: sign-in is not rebuilt; the popup that asks the user to log in shows nothing.
    public class NotLoggedInPopupView : PopupPage
    {
    }
}
