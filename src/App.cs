/*
 * Starts with the inbox as the root of a NavigationPage, which the console host casts to.
 */
using Solmedex.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Solmedex
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new InboxPage());
        }
    }
}
