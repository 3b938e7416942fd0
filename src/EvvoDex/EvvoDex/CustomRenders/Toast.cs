using System;
using EvvoDex.Helper;

namespace EvvoDex.CustomRenders
{
    // the phone's toast: here the message is printed
    public class Toast : IToast
    {
        public void Show(string message)
        {
            Console.WriteLine("[toast] " + message);
        }
    }
}
