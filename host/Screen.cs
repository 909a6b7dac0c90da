/*
 * Runs a live Xamarin.Forms app with no renderer. It raises the page events a platform would,
 * lists the top page as numbered items and turns numbers back into taps. All page work runs on the
 * shared UiThread through Invoke. The constructor and Command end with Settle, so handlers such as
 * a load on appear can finish before the next listing. Lines refills the items list and Command
 * indexes it, so a command must use numbers from the latest Lines.
 */
using Solmedex.Helpers;
using Solmedex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Solmedex.Host
{
    /// <summary>
    /// The app on the console, doing the platform's part: it shows each page that comes on top,
    /// prints the top page as numbered lines and carries out the commands on them.
    /// </summary>
    public class Screen
    {
        private static readonly UiThread Ui = PlatformServices.Ui;
        private readonly List<object> items = new List<object>();
        private Application app;
        private Page shown;

        static Screen()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IMessage, ConsoleMessage>();
            DependencyService.Register<ILodingPageService, ConsoleMessage>();
            // Answers every alert at once with accept, printed as "Title: Message (button)" with
            // the accept label or, when there is none, the cancel label, so an awaited
            // DisplayAlert goes on without input.
            MessagingCenter.Subscribe<Page, AlertArguments>(Ui, Page.AlertSignalName, (page, alert) =>
            {
                ConsoleMessage.Say($"{alert.Title}: {alert.Message} ({alert.Accept ?? alert.Cancel})");
                alert.SetResult(true);
            });
        }

        /// <summary>
        /// Copies the Name=value settings into Settings and starts the app.
        /// </summary>
        public Screen(params string[] settings)
        {
            foreach (var setting in settings)
            {
                var pair = setting.Split('=', 2);
                // Splits at the first '=' only, so a value may itself hold '='; an unknown
                // property name or a setting with no '=' throws here.
                typeof(Settings).GetProperty(pair[0]).SetValue(null, pair[1]);
            }
            Ui.Invoke(() =>
            {
                app = new App();
                var navigation = (NavigationPage)app.MainPage;
                navigation.Pushed += (sender, e) => Show(Top);
                navigation.Popped += (sender, e) => Show(Top);
                // The modal page is taken from the event rather than from Top, which reads the
                // modal stack.
                app.ModalPushing += (sender, e) => Show(e.Modal);
                app.ModalPopped += (sender, e) => Show(Top);
                Show(Top);
            });
            // Returns once the inbox's load on appear is done, or after half a second without new
            // posts while it still waits.
            Ui.Settle();
        }

        public Page Top => app.MainPage.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)app.MainPage).CurrentPage;

        private void Show(Page page)
        {
            // Skips when the top did not change, so a page gets Appearing once per showing.
            if (page == shown)
            {
                return;
            }
            if (shown != null)
            {
                ((IPageController)shown).SendDisappearing();
            }
            shown = page;
            // Marks the page as shown by a platform, which Xamarin.Forms checks before it sends a
            // page's alerts to the subscriber above.
            page.IsPlatformEnabled = true;
            ((IPageController)page).SendAppearing();
        }

        /// <summary>
        /// Numbers restart on every call: the title line takes none and toolbar items come first,
        /// so a toolbar item and one label list as "1. &lt;item&gt;" and "2. label".
        /// </summary>
        public List<string> Lines() => Ui.Invoke(() =>
        {
            items.Clear();
            var lines = new List<string> { "— " + Top.Title };
            foreach (var item in Top.ToolbarItems)
            {
                Add(lines, item, $"<{item.Text}>", "");
            }
            Walk(Top, lines, "");
            return lines;
        });

        private void Add(List<string> lines, object item, string text, string indent)
        {
            items.Add(item);
            lines.Add($"{indent}{items.Count}. {text}");
        }

        private void Walk(Element element, List<string> lines, string indent)
        {
            switch (element)
            {
                case Label label: Add(lines, label, label.Text, indent); break;
                case InputView input: Add(lines, input, $"[{input.Placeholder}] {input.Text}", indent); break;
                case Button button: Add(lines, button, $"({button.Text})", indent); break;
                case CheckBox check: Add(lines, check, check.IsChecked ? "[x]" : "[ ]", indent); break;
                // Each row gets its own line, holding the list, its index and its cell, and then
                // its cell's views indented beneath it, so a row's first view is numbered one
                // after the row.
                case ListView list:
                    var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var i = 0; i < rows.Count; i++)
                    {
                        Add(lines, (list, i, rows[i]), "›", indent);
                        Walk(rows[i], lines, indent + "  ");
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, lines, indent);
            }
        }

        /// <summary>
        /// "N" taps, toggles or selects line N; "N text" types into it.
        /// </summary>
        public void Command(string command)
        {
            // Splits at the first space only, so "3 two words" gives item 3 the text "two words".
            var parts = command.Split(' ', 2);
            Ui.Invoke(() =>
            {
                // The number is 1-based into the last listing; a non-number or an out-of-range
                // number throws, and the exception reaches the caller through Invoke's
                // Task.Result. A label matches no case and does nothing.
                switch (items[int.Parse(parts[0]) - 1])
                {
                    case InputView input: input.Text = parts.Length > 1 ? parts[1] : ""; break;
                    case Button button: ((IButtonController)button).SendClicked(); break;
                    case CheckBox check: check.IsChecked = !check.IsChecked; break;
                    case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                    case ValueTuple<ListView, int, Cell> row: row.Item1.NotifyRowTapped(row.Item2, row.Item3); break;
                }
            });
            // Lets what the command started, such as a send or a navigation, run before the next
            // listing.
            Ui.Settle();
        }
    }
}
