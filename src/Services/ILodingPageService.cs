using Xamarin.Forms;

namespace Solmedex.Services
{
    /// <summary>
    /// The busy overlay; the platform gives the implementation.
    /// </summary>
    public interface ILodingPageService
    {
        void InitLoadingPage(ContentPage loadingIndicatorPage);
        void ShowLoadingPage();
        void HideLoadingPage();
    }
}
