using Xamarin.Forms;

namespace EvvoDex.Views
{
    /// <summary>
    /// a bare View with no content of its own; LoadAd does nothing
    /// </summary>
    public class AdControlView : View
    {
        public AdControlView()
        {

        }

        // ads are not rebuilt: the banner shows nothing
        public void LoadAd()
        {
        }
    }
}
