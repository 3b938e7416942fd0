// The shortest host: it does the phone's part only. It inits Forms, creates the App, starts it
// and prints the title of each page reached from the main page.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // the phone's locale: prices show as $12,345
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-AU");
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            Forms.Init();
            EvvoDex.App app = new EvvoDex.App();
            app.SendStart();

            Shell shell = (Shell)app.MainPage;
            Console.WriteLine("Main page: " + shell.GetType().Name);
            foreach (ShellItem item in shell.Items)
            {
                foreach (ShellSection section in item.Items)
                {
                    foreach (ShellContent content in section.Items)
                    {
                        Page page = (Page)content.Content;
                        Console.WriteLine("  " + content.Title + ": " + page.GetType().Name + " \"" + page.Title + "\"");
                    }
                }
            }
        }
    }
}
