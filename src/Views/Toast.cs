using System;
using System.Threading.Tasks;

namespace EvvoDex.Views
{
    // stand-in for the phone's toast: prints its text
    public enum ToastDuration
    {
        Short
    }

    public class Toast
    {
        string text;

        /// <summary>
        /// The duration argument is ignored.
        /// </summary>
        public static Toast MakeText(string text, ToastDuration duration)
        {
            Toast toast = new Toast();
            toast.text = text;
            return toast;
        }

        /// <summary>
        /// Completes at once, so an awaiting caller never waits.
        /// </summary>
        public Task Show()
        {
            Console.WriteLine("Toast: " + text);
            return Task.CompletedTask;
        }
    }
}
