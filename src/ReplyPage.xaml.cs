/*
 * Replies to one received message, bound as a Pub_MessageUser, and sends the reply back to that
 * message's sender. On the first appearance it swaps the binding to a copy with a reply prefix on
 * the subject and sets FooterIsVisible from the original's file count. The attachment handlers
 * keep a name-keyed file list. The send handler inserts the reply, uploads and links each file,
 * and then writes a single inbox row for the original sender. It reads that sender from the
 * BindingContext that OnAppearing set up.
 */
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Solmedex.Helpers;
using Solmedex.Model.Tables;
using Solmedex.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solmedex.Messaging
{ 
    public partial class ReplyPage : ContentPage
    {
        
        /// <summary>
        /// Picked files keyed by FileName; duplicates by name are refused on add.
        /// </summary>
        private List<FileData> AttachList;
        /// <summary>
        /// The copy made on first appearance, which later becomes the page's BindingContext.
        /// </summary>
        private Pub_MessageUser pub_MessageUser;


        public bool FooterIsVisible { get; private set; }

        public Pub_Message Message { get; set; }


        /// <summary>
        /// Limits the setup in OnAppearing to one run, so later appearances do not prefix the
        /// subject again.
        /// </summary>
        private bool _firstAppearance = true;

        public ReplyPage()
        {
            InitializeComponent();
            AttachList = new List<FileData>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_firstAppearance)
            {
                // The flag is cleared before the network check, so when the first appearance is
                // offline the subject never gets the prefix and the setup is not retried.
                _firstAppearance = false;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage1());
                    try
                    {
                        ApiUsers apiUsers = new ApiUsers();
                        DependencyService.Get<ILodingPageService>().ShowLoadingPage();
                        // The BindingContext must already be a Pub_MessageUser. Otherwise this
                        // access throws, and the catch below shows the error toast.
                        if ((this.BindingContext as Pub_MessageUser).Message_FileCount > 0)
                        {
                            // FooterIsVisible is false when the original message carries files and
                            // true when it has none.
                            FooterIsVisible = false;
                        }
                        else
                        {

                            FooterIsVisible = true;
                        }
                        pub_MessageUser = (this.BindingContext as Pub_MessageUser).Copy();
                        // The prefix goes on a copy, so the inbox row keeps its own subject and a
                        // later reply to it gets the prefix once.
                        pub_MessageUser.Message_Subject = "پاسخ:" + pub_MessageUser.Message_Subject;
                        // The page is bound to the copy from here on.
                        BindingContext = pub_MessageUser;
                        // The loading page covers only the setup above; no server call is made
                        // here.
                        DependencyService.Get<ILodingPageService>().HideLoadingPage();
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<ILodingPageService>().HideLoadingPage();
                        // Exceptions whose message contains "401" end silently. Any other error
                        // shows a long toast with the exception message.
                        if (!ex.Message.Contains("401"))
                        {
                            DependencyService.Get<IMessage>().LongTime($"متاسفانه خطایی رخ داده است{ex.Message}");
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortTime("اینترنت شما قطع است");
                }
               
            }
        }


 
        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Closes the page as a modal.
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Unlike the new-message page, this handler never changes the list view's height.
        /// </summary>
        private async void BtnAddAttachment_Clicked(object sender, EventArgs e)
        {
            try
            {
                var file = await CrossFilePicker.Current.PickFile(GlobalFunctions.AllowedMessageFileExtension);
                if (file != null)
                {
                    // Duplicates are judged by file name alone, so a second file with an existing
                    // name is refused with a short toast.
                    if (AttachList.FirstOrDefault(x => x.FileName == file.FileName) == null)
                    {
                        AttachList.Add(file);
                        AttachListView.ItemsSource = null;
                        AttachListView.ItemsSource = AttachList;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortTime("فایل قبلا انتخاب شده است");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortTime("خطا در انتخاب فایل رخ داده است");
            }
        }
        private void BtnDelAttachment_Clicked(object sender, EventArgs e)
        {
            if (AttachList.Count > 0)
            {
                // The button's CommandParameter carries the file name of its row. The first entry
                // with that name is removed and the view is rebound through null to force a
                // refresh.
                string filename = ((sender as Button).CommandParameter).ToString();
                var CheckingItem = AttachList.FirstOrDefault(x => x.FileName == filename);

                if (CheckingItem != null)
                {
                    AttachList.Remove(CheckingItem);
                    AttachListView.ItemsSource = null;
                    AttachListView.ItemsSource = AttachList;
                }
            }
        }

        /// <summary>
        /// There is no recipient check, because the reply always goes to the Message_UserID in the
        /// bound context.
        /// </summary>
        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            // The subject is checked before the body. Whitespace-only text passes IsNullOrEmpty.
            if (string.IsNullOrEmpty(entSubject.Text))
            {
                await DisplayAlert("خطا", "موضوع پیام را وارد نمایید", "تایید");
                return;
            }
            if (string.IsNullOrEmpty(entBody.Text))
            {
                await DisplayAlert("خطا", "متن پیام را وارد نمایید", "تایید");
                return;
            }
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage1());
                try
                {
                    ApiUsers apiUsers = new ApiUsers();
                    ApiBase apiBase = new ApiBase();
                    DependencyService.Get<ILodingPageService>().ShowLoadingPage();
                    // Message_ID is 0 so the server assigns it. Sender and company come from
                    // Settings.
                    var message = new Pub_Message()
                    {
                        Message_ID = 0,
                        Message_Body = entBody.Text,
                        Message_Company_Ref = long.Parse(Settings.Company_ID),
                        Message_Date = DateTime.Now,
                        Message_Subject = entSubject.Text,
                        Message_UserID = Guid.Parse(Settings.User_ID),
                    };
                    var respons = await apiUsers.InsertMessageAsync(message, "0", Settings.AccessToken);
                    if (respons.IsSuccessStatusCode)
                    {
                        // Quoted JSON such as "\"57\"" has its backslashes removed and its quotes
                        // trimmed, giving 57 for the later long.Parse calls.
                        var msgID = respons.Content.ReadAsStringAsync().Result;
                        msgID = msgID.Replace(@"\", "").Trim(new char[] { '"' });
                        var fileCount = 0;
                        // fileCount counts the files uploaded and linked; a failed one stops the
                        // send below, before the original sender gets the reply.
                        foreach (var file in AttachList)
                        {
                            // An empty stored name skips the file, leaving fileCount below
                            // AttachList.Count.
                            var fileName = await apiBase.UploadFile(file, Settings.AccessToken);
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                var fileList = new Pub_MessageFile()
                                {
                                    MessageFile_Company_Ref = long.Parse(Settings.Company_ID),
                                    MessageFile_FileName = fileName,
                                    MessageFile_Size = file.DataArray.Length,
                                };
                                var result = await apiUsers.InsertMessageFileAsync(fileList, Settings.AccessToken);
                                if (result.IsSuccessStatusCode)
                                {
                                    // The file record ID is unwrapped like msgID and then linked
                                    // to the message in a third call.
                                    var listRecord = result.Content.ReadAsStringAsync().Result;
                                    listRecord = listRecord.Replace(@"\", "").Trim(new char[] { '"' });

                                    var messageAttachment = new Pub_MessageAttachment()
                                    {
                                        MessageAttachment_MessageFile_Ref = long.Parse(listRecord),
                                        MessageAttachment_Messgae_Ref = long.Parse(msgID)
                                    };

                                    if ((await apiUsers.InsertMessageAttachmentAsync(messageAttachment, Settings.AccessToken)).IsSuccessStatusCode)
                                    {
                                        fileCount++;
                                    }
                                }
                            }
                        }
                        // An empty AttachList gives 0 < 0, which is false, so a reply without
                        // files goes on.
                        if (fileCount < AttachList.Count)
                        {
                            DependencyService.Get<ILodingPageService>().HideLoadingPage();
                            await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                            return;
                        }

                        // The recipient is the Message_UserID of the current BindingContext. Since
                        // OnAppearing swapped in a copy, this is the original message's sender.
                        // The row is unread, in Inbox, with ReplyTo null.
                        var messageReceipts = new Pub_MessageUser()
                        {
                            MessageUser_Company_Ref = long.Parse(Settings.Company_ID),
                            MessageUser_Folder = (int)EnumMessageFolder.Inbox,
                            MessageUser_IsRead = false,
                            MessageUser_Message_Ref = long.Parse(msgID),
                            MessageUser_UserID = (this.BindingContext as Pub_MessageUser).Message_UserID,
                            MessageUser_ReplyTo = null
                        };
                        var respMsg = await apiUsers.InsertMessageUserAsync(messageReceipts, Settings.AccessToken);
                        DependencyService.Get<ILodingPageService>().HideLoadingPage();
                        // Success is judged by the recipient row; a file failure stopped the send
                        // above.
                        if (respMsg.IsSuccessStatusCode)
                        {
                            await DisplayAlert("پیام", "پیام شما ارسال شد", "تایید");
                            // On success the modal is closed.
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                        }
                    }
                    else
                    {
                        await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                    }
                    // Runs after both branches. In the failed-insert branch it is the only hide,
                    // so the loading page stays up while that alert is open.
                    DependencyService.Get<ILodingPageService>().HideLoadingPage();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILodingPageService>().HideLoadingPage();
                    if (!ex.Message.Contains("401"))
                    {
                        DependencyService.Get<IMessage>().LongTime($"متاسفانه خطایی رخ داده است{ex.Message}");
                    }
                }
            }

            else
            {
                // When offline, nothing is sent and the inputs stay as they are.
                DependencyService.Get<IMessage>().ShortTime("اینترنت شما قطع است");
            }
        }
    }
}
