using Xamarin.Forms;

namespace EvvoDex.Views
{
    public class AdControlView : View
    {
        public AdControlView()
        {

        }
    }
}
