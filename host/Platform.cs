// Stand-ins for what the phone's platform gives Xamarin.Forms and the app, so that the pages run
// in a console: one UI thread, the platform services, toasts, alerts and the busy overlay.
using System.Collections.Concurrent;
using System.Reflection;
using Solmedex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Solmedex.Host
{
    /// <summary>
    /// The UI thread: runs what is posted to it one at a time and counts the async void handlers
    /// still running.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending, handlers;

        public UiThread()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { Console.WriteLine(ex); }
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref handlers);
        public override void OperationCompleted() => Interlocked.Decrement(ref handlers);

        public T Invoke<T>(Func<T> func)
        {
            var task = new Task<T>(func);
            Post(_ => task.RunSynchronously(), null);
            return task.Result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until nothing is left to run, or until nothing has come for half a second while
        /// a handler waits (on the network or on a page the user must answer).
        /// </summary>
        public void Settle()
        {
            for (var quiet = 0; quiet < 25 && (pending > 0 || handlers > 0); quiet = pending > 0 ? 0 : quiet + 1)
            {
                Thread.Sleep(20);
            }
        }
    }

    public class PlatformServices : IPlatformServices
    {
        public static readonly UiThread Ui = new UiThread();
        public bool IsInvokeRequired => !Ui.IsCurrent;
        public string RuntimePlatform => "Console";
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Toasts, alerts and the busy overlay, printed on the console and kept in Said.
    /// </summary>
    public class ConsoleMessage : IMessage, ILodingPageService
    {
        public static readonly List<string> Said = new List<string>();

        public static void Say(string text)
        {
            lock (Said) Said.Add(text);
            Console.WriteLine("» " + text);
        }

        public void ShortTime(string message) => Say(message);
        public void LongTime(string message) => Say(message);
        public void InitLoadingPage(ContentPage loadingIndicatorPage) { }
        public void ShowLoadingPage() => Console.WriteLine("… لطفا صبر کنید");
        public void HideLoadingPage() { }
    }
}
