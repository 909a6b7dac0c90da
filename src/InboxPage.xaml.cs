using Solmedex.Helpers;
using Solmedex.Services;
using System;
using Xamarin.Forms;

namespace Solmedex.Messaging
{
    /// <summary>
    /// The signed-in user's received messages, read anew each time the page appears.
    /// </summary>
    public partial class InboxPage : ContentPage
    {
        public InboxPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                InboxListView.ItemsSource = await new ApiUsers().GetInboxAsync(Settings.AccessToken);
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("401"))
                {
                    DependencyService.Get<IMessage>().LongTime($"متاسفانه خطایی رخ داده است{ex.Message}");
                }
            }
        }

        private async void BtnNew_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewMessagePage());
        }

        /// <summary>
        /// The tapped row becomes the BindingContext of the reply.
        /// </summary>
        private async void InboxListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await Navigation.PushModalAsync(new ReplyPage { BindingContext = e.Item });
        }
    }
}
