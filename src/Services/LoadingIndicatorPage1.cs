/*
 * A page whose only content is a running activity indicator.
 */
using Xamarin.Forms;

namespace Solmedex.Services
{
    public class LoadingIndicatorPage1 : ContentPage
    {
        public LoadingIndicatorPage1()
        {
            Content = new ActivityIndicator { IsRunning = true };
        }
    }
}
