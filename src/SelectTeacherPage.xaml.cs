/*
 * Acts as a modal picker. Show pushes the page on the given navigation and awaits a
 * TaskCompletionSource that Close completes after popping, so the caller gets the checked rows or
 * null. Each time the page appears it reloads rows through LoadAsync, which a subclass may
 * replace, and checks those whose User_ID is already in the given list.
 */
using Solmedex.Helpers;
using Solmedex.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Solmedex.Messaging
{
    /// <summary>
    /// Lists the teachers of the signed-in student's classes, the rows of the given list checked,
    /// and gives back the checked rows, or null when cancelled.
    /// </summary>
    public partial class SelectTeacherPage : ContentPage
    {
        private readonly List<Recipient> Recipients;
        private readonly INavigation ParentNavigation;
        /// <summary>
        /// Takes one result; a second Close would make SetResult throw.
        /// </summary>
        private readonly TaskCompletionSource<List<Recipient>> Result = new TaskCompletionSource<List<Recipient>>();

        public SelectTeacherPage(List<Recipient> recipients, INavigation navigation)
        {
            InitializeComponent();
            Recipients = recipients;
            ParentNavigation = navigation;
        }

        protected virtual Task<List<Recipient>> LoadAsync(ApiUsers apiUsers)
        {
            return apiUsers.GetStudentTeachersAsync(Settings.AccessToken);
        }

        public async Task<List<Recipient>> Show()
        {
            await ParentNavigation.PushModalAsync(this);
            return await Result.Task;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Every load gives new row objects, so checking and unchecking here leaves
                // Recipients unchanged until OK hands the rows back.
                var rows = await LoadAsync(new ApiUsers());
                foreach (var row in rows)
                {
                    row.Checked = Recipients.Any(x => x.User_ID == row.User_ID);
                }
                RecipientListView.ItemsSource = rows;
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("401"))
                {
                    DependencyService.Get<IMessage>().LongTime($"متاسفانه خطایی رخ داده است{ex.Message}");
                }
            }
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            // ItemsSource is still null when the load failed, so OK then gives null, as cancel
            // does.
            await Close((RecipientListView.ItemsSource as List<Recipient>)?.Where(x => x.Checked).ToList());
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Close(null);
        }

        private async Task Close(List<Recipient> result)
        {
            // Popping first means the awaiting caller resumes with this page already off the modal
            // stack.
            await ParentNavigation.PopModalAsync();
            Result.SetResult(result);
        }
    }
}
