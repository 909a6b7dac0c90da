/*
 * Composes and sends a new message from the signed-in user to recipients chosen on a selection
 * page. AttachList and Recipients are the page's working state: the button handlers add to and
 * remove from them and rebind the two list views after each change. The send handler then works in
 * a fixed order. It inserts the message, uploads and links each attachment, and creates one inbox
 * row per recipient. Every server call depends on the message ID returned by the first insert, and
 * a single failed attachment stops the send before any recipient rows are written.
 */
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Solmedex.Helpers;
using Solmedex.Model.Tables;
using Solmedex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solmedex.Messaging
{ 
    public partial class NewMessagePage : ContentPage
    {
        /// <summary>
        /// Picked files are keyed by FileName. Add refuses a second file with the same name, so a
        /// delete by name matches at most one entry.
        /// </summary>
        private List<FileData> AttachList;
        /// <summary>
        /// The selection pages receive this list and return a replacement for it. The delete button
        /// removes entries one at a time.
        /// </summary>
        private List<Recipient> Recipients;


        public bool FooterIsVisible { get; private set; }

        public Pub_Message Message { get; set; }




        public NewMessagePage()
        {
            InitializeComponent();
            AttachList = new List<FileData>();
            Recipients= new List<Recipient>();
        }

        /// <summary>
        /// The selection page depends on Settings.RoleKind: role "1" gets SelectTeacherPage and
        /// role "2" gets TeacherClassesPage, both seeded with the current Recipients. For any role
        /// other than "3" or "4", the method refreshes the recipient list view at the end.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            if (Settings.RoleKind =="1")
            {
                var page = new SelectTeacherPage(Recipients, Navigation);
                // A null result keeps the recipients chosen before, so closing the selection page
                // without a result loses nothing.
                var resault = await page.Show();
                if (resault!=null)
                {
                    Recipients = resault;
                }
            }
            if (Settings.RoleKind == "2")
            {
                var page = new TeacherClassesPage(Recipients, Navigation);
                var resault = await page.Show();
                if (resault != null)
                {
                    Recipients = resault;
                }
            }
            // Roles "3" and "4" return here, before the list view is refreshed, so for them the
            // button changes nothing on screen.
            if (Settings.RoleKind == "3")
            {
                return;
            }
            if (Settings.RoleKind == "4")
            {
                return;
            }
            // Recipients may be the same list instance as before. Assigning an equal value to a
            // bindable property raises no change, so clearing ItemsSource first forces the view to
            // rebind and show the current items.
            ReciptListView.ItemsSource = null;
            ReciptListView.ItemsSource = Recipients;
            // The list collapses to zero height when empty and is fixed at 80 otherwise.
            if (Recipients.Count > 0)
            {
                ReciptListView.HeightRequest = 80;
            }
            else
            {
                ReciptListView.HeightRequest = 0;
            }
        }
        /// <summary>
        /// Leaves the page by popping the navigation stack, unlike BtnClose_Clicked, which pops a
        /// modal.
        /// </summary>
        private async void Handle_Clicked_1(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
            
        }
        private async void BtnAddAttachment_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only extensions in GlobalFunctions.AllowedMessageFileExtension can be picked. A
                // null result means the picker was dismissed.
                var file = await CrossFilePicker.Current.PickFile(GlobalFunctions.AllowedMessageFileExtension);
              
                
                if (file != null)
                {
                    // Duplicates are judged by file name alone, so two different files with the
                    // same name cannot both be attached.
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
                // The height is recomputed even when the picker was cancelled, so the view keeps
                // 100 while any file is attached and 0 when there are none.
                if (AttachList.Count > 0)
                {
                    AttachListView.HeightRequest = 100;
                    
                }
                else
                {
                    AttachListView.HeightRequest = 0;
                }
            }
            catch (Exception)
            {
                // Any exception from the picker ends with a short toast, and the attachment list
                // stays as it was.
                DependencyService.Get<IMessage>().ShortTime("خطا در انتخاب فایل رخ داده است");
            }
        }
        private void BtnDelAttachment_Clicked(object sender, EventArgs e)
        {
            if (AttachList.Count > 0)
            {
                // The button's CommandParameter carries the file name of the row it sits in.
                string filename = ((sender as Button).CommandParameter).ToString();
                var CheckingItem = AttachList.FirstOrDefault(x => x.FileName == filename);

                if (CheckingItem != null)
                {
                    AttachList.Remove(CheckingItem);
                    AttachListView.ItemsSource = null;
                    AttachListView.ItemsSource = AttachList;
                }
                // Only an emptied list changes height; while files remain, the list keeps the
                // height set on add.
                if (AttachList.Count == 0)
                {
                    AttachListView.HeightRequest = 0;
                }
            }
        }

        private void BtnDelRecipt_Clicked(object sender, EventArgs e)
        {
            if (Recipients.Count > 0)
            {
                // The CommandParameter must parse as a Guid. It is compared with each recipient's
                // User_ID, and the first match is removed.
                Guid? user_id = Guid.Parse(((sender as Button).CommandParameter).ToString());
                var CheckingItem = Recipients.FirstOrDefault(x => x.User_ID == user_id);

                if (CheckingItem != null)
                {
                    Recipients.Remove(CheckingItem);
                    ReciptListView.ItemsSource = null;
                    ReciptListView.ItemsSource = Recipients;
                }
                if (Recipients.Count == 0)
                {
                    ReciptListView.HeightRequest = 0;
                }
            }
        }

        /// <summary>
        /// The send goes through validation, a network check, the message insert, the attachment
        /// uploads, and then one recipient row per person. The loading page stays up from the
        /// insert until a result is shown.
        /// </summary>
        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            // Recipients are checked first, then the subject, then the body. Only the first
            // failing check is reported. Whitespace-only text passes IsNullOrEmpty.
            if (Recipients.Count <=0)
            {
                await DisplayAlert("خطا", "دریافت کننده پیام تعیین نشده است", "تایید");
                return;
            }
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
                    // Message_ID is 0 because the server assigns the ID. The sender and the
                    // company come from Settings, parsed as a Guid and a long.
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
                        // The new ID arrives as a JSON string. For a body of "\"57\"", removing
                        // backslashes gives "57" with its quotes, and Trim strips them to 57.
                        // Later the ID is used through long.Parse.
                        var msgID = respons.Content.ReadAsStringAsync().Result;
                        msgID = msgID.Replace(@"\", "").Trim(new char[] { '"' });
                        var fileCount = 0;
                        if (AttachList.Count >0)
                        {
                            // A failed upload or link stops the send below, before any recipient
                            // gets the message.
                            foreach (var file in AttachList)
                            {
                                // UploadFile returns the stored file name. An empty result skips
                                // this file, leaving fileCount short, which fails the check below.
                                var fileName = await apiBase.UploadFile(file, Settings.AccessToken);
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    // MessageFile_Size is the picked file's byte length.
                                    var fileList = new Pub_MessageFile()
                                    {
                                        MessageFile_Company_Ref=long.Parse(Settings.Company_ID),
                                        MessageFile_FileName=fileName,
                                        MessageFile_Size=file.DataArray.Length,
                                    };
                                    var result = await apiUsers.InsertMessageFileAsync(fileList, Settings.AccessToken);
                                    if (result.IsSuccessStatusCode)
                                    {
                                        // The new file record ID is unwrapped the same way as
                                        // msgID.
                                        var listRecord = result.Content.ReadAsStringAsync().Result;
                                        listRecord = listRecord.Replace(@"\", "").Trim(new char[] { '"' });

                                        // The attachment row joins the file record to the message.
                                        // A file counts only when this third call succeeds.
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
                        }
                        // With no attachments, 0 < 0 is false and the send goes on.
                        if (fileCount < AttachList.Count)
                        {
                            DependencyService.Get<ILodingPageService>().HideLoadingPage();
                            await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                            return;
                        }
                        // From here fileCount is reused to count recipients whose inbox row was
                        // created.
                        fileCount = 0;
                        foreach (var recipient in Recipients)
                        {
                            // Each recipient gets an unread Inbox row for the same message ID,
                            // with ReplyTo left null.
                            var messageReceipts = new Pub_MessageUser()
                            {
                                MessageUser_Company_Ref = long.Parse(Settings.Company_ID),
                                MessageUser_Folder=(int)EnumMessageFolder.Inbox,
                                MessageUser_IsRead=false,
                                MessageUser_Message_Ref= long.Parse(msgID),
                                MessageUser_UserID = recipient.User_ID,
                                MessageUser_ReplyTo=null
                            };
                            if ((await apiUsers.InsertMessageUserAsync(messageReceipts, Settings.AccessToken)).IsSuccessStatusCode)
                            {
                                fileCount++;
                            } 
                        }

                        DependencyService.Get<ILodingPageService>().HideLoadingPage();
                        // Any success counts as sent. For example, 3 of 4 successful inserts
                        // reports 3 people and closes the page. The failed recipient is not
                        // retried.
                        if (fileCount>0)
                        {
                            await DisplayAlert("پیام", $"پیام شما به {fileCount} نفر ارسال شد", "تایید");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // With zero successes the page stays open with its inputs intact.
                            await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                        }
                    }
                    else
                    {
                        DependencyService.Get<ILodingPageService>().HideLoadingPage();
                        await DisplayAlert("پیام", "متاسفانه پیام شما ارسال نشد", "تایید");
                    }
                    // Runs after either branch above, so the loading page is hidden again
                    // whichever branch ran.
                    DependencyService.Get<ILodingPageService>().HideLoadingPage();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILodingPageService>().HideLoadingPage();
                    // Exceptions whose message contains "401" end silently. All others show a long
                    // toast with the exception message appended.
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

        /// <summary>
        /// Closes the page as a modal.
        /// </summary>
        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }

    /// <summary>
    /// A row in the recipient lists. Only Checked raises PropertyChanged, so a bound check box
    /// follows toggles, while changes to the other properties are not pushed to the view.
    /// </summary>
    public class Recipient: INotifyPropertyChanged
    {
        public Guid? User_ID { get; set; }
        public string Full_Name { get; set; }
        public string Course_Name { get; set; }
        private bool _Checked = false;
        public bool Checked
        {
            get { return _Checked; }
            set
            {
                // Setting the same value again raises no event.
                if (_Checked != value)
                {
                    _Checked = value;
                    OnPropertyChanged(nameof(Checked));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }


}
