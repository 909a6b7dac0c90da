/*
 * Each test builds Screens for signed-in users, finds items by their shown text and taps or types
 * by the number found. It then checks the top page, the listed lines or the alerts and toasts
 * gathered in ConsoleMessage.Said. Lookups poll, since a page's load may finish after Settle stops
 * waiting. A new Screen overwrites the static Settings that every earlier Screen reads, so a test
 * drives only its latest Screen. All tests share one server whose rows are never cleared, so
 * checks rest on fresh content such as a random subject.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Solmedex.Host;
using Solmedex.Messaging;
using Xamarin.Forms;
using Xunit;

/// <summary>
/// Drives App through the console host, as a user would, against the stand-in server that it
/// starts on a free loopback port.
/// </summary>
public class AppTests
{
    /// <summary>
    /// These are handed to Settings.User_ID; the server knows the user only by the token passed
    /// beside them.
    /// </summary>
    private const string Ali = "a1000000-0000-0000-0000-000000000001", Maryam = "b2000000-0000-0000-0000-000000000001", Hossein = "b2000000-0000-0000-0000-000000000002";
    /// <summary>
    /// Started once for the class, so every test talks to the same server and sees the rows earlier
    /// tests stored.
    /// </summary>
    private static readonly string Url = StartServer();

    public AppTests()
    {
        // Said is static, and xUnit makes a new instance per test, so each test starts with it
        // empty.
        ConsoleMessage.Said.Clear();
    }

    private static string StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Runs the Server assembly's entry point on a pool thread, where app.Run keeps it serving;
        // "--urls" is read by WebApplication.Create.
        Task.Run(() => Assembly.Load("Server").EntryPoint.Invoke(null, new object[] { new[] { "--urls", url } }));
        // Polls up to 100 times, 100 ms apart. Any HTTP answer, even the 401 of the token check,
        // shows the server is listening, since only a failed connection throws.
        for (var tries = 0; tries < 100; tries++)
        {
            try
            {
                new HttpClient().GetAsync(url).Wait();
                break;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        return url;
    }

    /// <summary>
    /// Each call starts a new App on the shared UI thread and returns once its inbox has begun
    /// loading.
    /// </summary>
    private static Screen As(string userId, string roleKind, string token) =>
        new Screen("ApiUrl=" + Url, "Company_ID=1", "User_ID=" + userId, "RoleKind=" + roleKind, "AccessToken=" + token);

    /// <summary>
    /// The number of the first line that shows the text, once it is shown.
    /// </summary>
    private static int Find(Screen screen, string text)
    {
        // Reads the lines afresh each try, so the number returned matches the numbering Command
        // will use; "  7. text" gives 7 after Trim.
        for (var tries = 0; tries < 100; tries++, Thread.Sleep(100))
        {
            var line = screen.Lines().FirstOrDefault(l => l.Contains(text));
            if (line != null)
            {
                return int.Parse(line.Trim().Split('.')[0]);
            }
        }
        throw new Xunit.Sdk.XunitException("not shown: " + text + "\n" + string.Join("\n", screen.Lines()));
    }

    private static string Line(Screen screen, int number) => screen.Lines().First(l => l.Trim().StartsWith(number + "."));

    /// <summary>
    /// The offset reaches a neighbouring line: -1 on a list row's first view gives the row's own
    /// line, whose tap raises ItemTapped.
    /// </summary>
    private static void Tap(Screen screen, string text, int offset = 0) => screen.Command((Find(screen, text) + offset).ToString());

    private static void Type(Screen screen, string placeholder, string text) => screen.Command(Find(screen, placeholder) + " " + text);

    private static void Attach(Screen screen, string path)
    {
        Console.SetIn(new StringReader(path + "\n"));
        Tap(screen, "(افزودن پیوست)");
    }

    /// <summary>
    /// The content is the file's own name, so each upload carries a few bytes.
    /// </summary>
    private static string File(string name)
    {
        var path = Path.Combine(Path.GetTempPath(), name);
        System.IO.File.WriteAllText(path, name);
        return path;
    }

    private static void Said(string text)
    {
        for (var tries = 0; tries < 100 && !ConsoleMessage.Said.Contains(text); tries++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains(text, ConsoleMessage.Said);
    }

    private static void PickTeachers(Screen screen, params string[] names)
    {
        Tap(screen, "(انتخاب گیرندگان)");
        foreach (var name in names)
        {
            // In the picker, the line above a name is that row's check box, so this toggles it.
            Tap(screen, name, -1);
        }
        Tap(screen, "(تایید)");
    }

    [Fact]
    public void StartShowsTheInboxAndTheNewMessagePageGoesBack()
    {
        var screen = As(Ali, "1", "student-ali");
        // The toolbar item opens the new-message page, and its back button returns to the inbox.
        Tap(screen, "<پیام جدید>");
        Assert.IsType<NewMessagePage>(screen.Top);
        Tap(screen, "(بازگشت)");
        Assert.IsType<InboxPage>(screen.Top);
    }

    [Fact]
    public void StudentPicksRemovesAndKeepsTeachersOnCancel()
    {
        var screen = As(Ali, "1", "student-ali");
        Tap(screen, "<پیام جدید>");
        PickTeachers(screen, "مریم احمدی", "حسین کریمی");
        Find(screen, "حسین کریمی");
        Assert.IsType<NewMessagePage>(screen.Top);
        // Two lines below a chosen name is the item that removes it from the recipients.
        Tap(screen, "مریم احمدی", 2);
        Assert.DoesNotContain(screen.Lines(), l => l.Contains("مریم احمدی"));
        Tap(screen, "(انتخاب گیرندگان)");
        // Reopening the picker keeps the remaining choice checked and the removed one unchecked;
        // only the student's own teachers are offered.
        Assert.Contains("[x]", Line(screen, Find(screen, "حسین کریمی") - 1));
        Assert.Contains("[ ]", Line(screen, Find(screen, "مریم احمدی") - 1));
        Assert.DoesNotContain(screen.Lines(), l => l.Contains("نرگس عباسی"));
        // Cancel gives null, so the recipients stay as they were before the picker opened.
        Tap(screen, "(انصراف)");
        Assert.IsType<NewMessagePage>(screen.Top);
        Find(screen, "حسین کریمی");
        Assert.DoesNotContain(screen.Lines(), l => l.Contains("مریم احمدی"));
    }

    [Fact]
    public void TeacherPicksOwnStudentsAndRoleThreeGetsNoPicker()
    {
        // RoleKind 2 gets the students of the teacher's classes, not students outside them.
        var teacher = As(Maryam, "2", "teacher-maryam");
        Tap(teacher, "<پیام جدید>");
        Tap(teacher, "(انتخاب گیرندگان)");
        Find(teacher, "علی رضایی");
        Assert.DoesNotContain(teacher.Lines(), l => l.Contains("سارا محمدی"));

        // With RoleKind 3 the choose-recipients button opens nothing, so the new-message page
        // stays on top.
        var other = As(Ali, "3", "student-ali");
        Tap(other, "<پیام جدید>");
        Tap(other, "(انتخاب گیرندگان)");
        Assert.IsType<NewMessagePage>(other.Top);
    }

    [Fact]
    public void MessageReachesBothTeachersAndTheReplyOnlyItsSender()
    {
        // A random subject sets this test's rows apart from those other tests left on the shared
        // server.
        var subject = "آزمون " + Guid.NewGuid().ToString("N").Substring(0, 6);
        var student = As(Ali, "1", "student-ali");
        Tap(student, "<پیام جدید>");
        PickTeachers(student, "مریم احمدی", "حسین کریمی");
        Type(student, "[موضوع]", subject);
        Type(student, "[متن پیام]", "متن");
        Attach(student, File("a.txt"));
        Attach(student, File("b.pdf"));
        Tap(student, "(ارسال)");
        // The alert counts the recipients; the host accepts it, so the page goes back to the
        // inbox.
        Said("پیام: پیام شما به 2 نفر ارسال شد (تایید)");
        Find(student, "<پیام جدید>");

        var hossein = As(Hossein, "2", "teacher-hossein");
        // Two lines below the subject the row shows its attachment count, 2 for the two files
        // attached.
        Assert.EndsWith("پیوست: 2", Line(hossein, Find(hossein, subject) + 2));
        // The row's own line lies just above its subject; tapping it opens the reply page as a
        // modal, and its close button returns to the inbox.
        Tap(hossein, subject, -1);
        Tap(hossein, "(بستن)");
        Assert.IsType<InboxPage>(hossein.Top);
        var maryam = As(Maryam, "2", "teacher-maryam");
        Assert.EndsWith("پیوست: 2", Line(maryam, Find(maryam, subject) + 2));

        Tap(maryam, subject, -1);
        Find(maryam, "پاسخ:" + subject);
        // Shows the reply page anew, as after a return from another page; the subject must still
        // carry one reply prefix, not two.
        PlatformServices.Ui.Invoke(() =>
        {
            ((IPageController)maryam.Top).SendDisappearing();
            ((IPageController)maryam.Top).SendAppearing();
        });
        Assert.DoesNotContain(maryam.Lines(), l => l.Contains("پاسخ:پاسخ:"));
        Type(maryam, "[متن پاسخ]", "پاسخ");
        Attach(maryam, File("c.txt"));
        Tap(maryam, "(ارسال)");
        Said("پیام: پیام شما ارسال شد (تایید)");
        Assert.IsType<InboxPage>(maryam.Top);

        // The reply reaches the original sender with its one attachment.
        var reply = As(Ali, "1", "student-ali");
        Assert.EndsWith("پیوست: 1", Line(reply, Find(reply, "پاسخ:" + subject) + 2));
        hossein = As(Hossein, "2", "teacher-hossein");
        Find(hossein, subject);
        // The other teacher has the message but not the reply.
        Assert.DoesNotContain(hossein.Lines(), l => l.Contains("پاسخ:" + subject));
        // A wrong token gets 401, which the inbox neither reports nor lists.
        Assert.DoesNotContain(As(Maryam, "2", "wrong").Lines(), l => l.Contains(subject));
    }

    [Fact]
    public void SendRefusesWithoutRecipientSubjectOrBodyAndStoresNothing()
    {
        // The server runs in this process, so its printed rows land in this writer too.
        var log = new StringWriter();
        Console.SetOut(log);
        var screen = As(Ali, "1", "student-ali");
        Tap(screen, "<پیام جدید>");
        Tap(screen, "(ارسال)");
        Said("خطا: دریافت کننده پیام تعیین نشده است (تایید)");
        PickTeachers(screen, "مریم احمدی");
        Tap(screen, "(ارسال)");
        Said("خطا: موضوع پیام را وارد نمایید (تایید)");
        Type(screen, "[موضوع]", "موضوع");
        Tap(screen, "(ارسال)");
        Said("خطا: متن پیام را وارد نمایید (تایید)");
        Assert.IsType<NewMessagePage>(screen.Top);
        // Checks that no row with a Pub_Message name was stored by the refused sends.
        Assert.DoesNotContain("Pub_Message", log.ToString());
    }

    [Fact]
    public void AttachmentsRefuseTheSameNameAndUnpickableFilesAndAreRemoved()
    {
        var screen = As(Ali, "1", "student-ali");
        Tap(screen, "<پیام جدید>");
        Attach(screen, File("a.txt"));
        // Picking a file of the same name again is refused with a toast.
        Attach(screen, File("a.txt"));
        Said("فایل قبلا انتخاب شده است");
        Attach(screen, "/missing/d.txt");
        Said("خطا در انتخاب فایل رخ داده است");
        Assert.Single(screen.Lines(), l => l.EndsWith(". a.txt"));
        // The line after a file's name is its remove item.
        Tap(screen, ". a.txt", 1);
        Assert.DoesNotContain(screen.Lines(), l => l.EndsWith(". a.txt"));
    }
}
