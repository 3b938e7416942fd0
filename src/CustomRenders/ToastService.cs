using EvvoDex.Helper;
using EvvoDex.Views;

namespace EvvoDex.CustomRenders
{
    // the phone's IToast for DependencyService, shown through the Toast stand-in
    public class ToastService : IToast
    {
        /// <summary>
        /// Always uses the short duration, so callers cannot choose a longer one.
        /// </summary>
        public void Show(string message)
        {
            Toast.MakeText(message, ToastDuration.Short).Show();
        }
    }
}
