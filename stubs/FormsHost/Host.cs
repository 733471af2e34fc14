// The host: starts Xamarin.Forms on the stand-in platform, registers the device services, creates
// the app and runs it on the UI loop; shows the page on view on the text screen and carries out the
// screen's commands (type, tap, pick, check, date, answer, back, show, quit). Tests drive it
// in-process through Start() and Execute().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public partial class Host
    {
        public static Host Current { get; private set; }

        readonly Func<Application> appFactory;
        readonly object writeLock = new object();
        readonly Queue<string> answers = new Queue<string>();
        List<Page> shownChain = new List<Page>();
        VisualElement focused;
        string lastShown;

        public UiLoop Loop { get; private set; }
        public HostSettings Settings { get; private set; }
        public Application App { get; private set; }

        /// <summary>Where the screen is written (the console by default).</summary>
        public TextWriter Output { get; }

        /// <summary>Every line written to the screen, in order (alerts, prints, pages …).</summary>
        public List<string> Transcript { get; } = new List<string>();

        /// <summary>The alerts shown, as "title: message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        public bool Closed { get; private set; }

        /// <summary>Raised when the app asks to end (IPrinter.closeApplication, quit).</summary>
        public event Action Quitting;

        /// <summary>How long Execute waits at most for the app to settle.</summary>
        public int MaxWaitMs { get; set; } = 120000;

        public Host(Func<Application> appFactory, TextWriter output = null)
        {
            this.appFactory = appFactory;
            Output = output ?? Console.Out;
        }

        #region start

        /// <summary>
        /// Starts the platform and the app, shows its main page and returns the screen.
        /// </summary>
        public string Start()
        {
            Current = this;
            // A phone always has a language: the app gets the machine's, English where it has none.
            if (CultureInfo.CurrentCulture.Name.Length == 0)
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture
                    = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en");
            Settings = HostSettings.Load();
            Loop = new UiLoop();
            Loop.Failed += ex => Write("[exception] " + ex);
            Loop.AfterWork += SyncPages;
            Acr.UserDialogs.UserDialogs.Screen = new ScreenWriter(this);
            Acr.UserDialogs.UserDialogs.LoadingText = null;

            Loop.Invoke(() =>
            {
                Device.PlatformServices = new HostPlatformServices(this);
                // The ticker is a static of Forms: animations tick on this host's loop, not a stopped one.
                Xamarin.Forms.Internals.Ticker.SetDefault(new HostTicker(this));
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new List<string>());
                RegisterServices();
                SubscribeDialogs();
                App = appFactory();
                SyncPages();
                App.SendStart();
            });
            WaitSettled();
            return Show(true);
        }

        /// <summary>
        /// The platform's services and the device services (Devices.cs), as the platform project
        /// registers them.
        /// </summary>
        static void RegisterServices()
        {
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            RegisterDevices();
        }

        static partial void RegisterDevices();

        public void Quit()
        {
            if (Closed)
                return;
            Closed = true;
            Write("[host] the app has ended");
            Quitting?.Invoke();
        }

        /// <summary>
        /// Ends the UI loop (tests: after the app has been used).
        /// </summary>
        public void Stop()
        {
            Loop?.Stop();
        }

        #endregion

        #region screen

        /// <summary>
        /// Writes a line to the screen and the transcript.
        /// </summary>
        public void Write(string line)
        {
            lock (writeLock)
            {
                Transcript.Add(line);
                Output.WriteLine(line);
                Output.Flush();
            }
        }

        /// <summary>
        /// The pages from the application's main page down to the page on view.
        /// </summary>
        public List<Page> PageChain()
        {
            var chain = new List<Page>();
            Page page = App?.MainPage;
            if (page == null)
                return chain;
            var modal = page.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                page = modal;
            while (page != null)
            {
                chain.Add(page);
                if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else
                    break;
            }
            return chain;
        }

        /// <summary>The page on view.</summary>
        public Page CurrentPage => Loop.Invoke(() => PageChain().LastOrDefault());

        /// <summary>
        /// After each piece of UI work: pages that came on view are enabled for the platform (their
        /// alerts are shown) and get Appearing; pages that left get Disappearing, as the renderers do.
        /// </summary>
        void SyncPages()
        {
            if (App == null)
                return;
            var chain = PageChain();
            if (chain.SequenceEqual(shownChain))
                return;
            var old = shownChain;
            shownChain = chain;
            foreach (var page in old.AsEnumerable().Reverse())
                if (!chain.Contains(page))
                    page.SendDisappearing();
            foreach (var page in chain)
            {
                if (!page.IsPlatformEnabled)
                    page.IsPlatformEnabled = true;
            }
            // The pages fill the phone's screen (360 x 640), as the renderers lay them out.
            var root = chain.FirstOrDefault();
            if (root != null)
            {
                var screenBounds = new Rectangle(0, 0, 360, 640);
                if (root.Bounds != screenBounds)
                    root.Layout(screenBounds);
                else
                    root.ForceLayout();
            }
            foreach (var page in chain)
                if (!old.Contains(page))
                    page.SendAppearing();
        }

        TextScreen BuildScreen() => TextScreen.Build(PageChain(), Acr.UserDialogs.UserDialogs.LoadingText);

        /// <summary>The screen text of the page on view (call on the UI thread).</summary>
        public string RenderScreen() => BuildScreen().Text;

        /// <summary>The screen text of the page on view.</summary>
        public string Screen => Loop.Invoke(RenderScreen);

        /// <summary>
        /// Writes the screen when it changed since it was last written (or always, with force).
        /// </summary>
        string Show(bool force)
        {
            var text = Screen;
            if (force || text != lastShown)
            {
                lastShown = text;
                foreach (var line in text.TrimEnd().Split('\n'))
                    Write(line.TrimEnd('\r'));
            }
            return text;
        }

        /// <summary>
        /// Waits until the app has done what the last command started (a loading dialog counts as
        /// work under way).
        /// </summary>
        public void WaitSettled()
        {
            Loop.WaitIdle(busy: () => Acr.UserDialogs.UserDialogs.LoadingText != null, maxMs: MaxWaitMs);
        }

        #endregion

        #region dialogs

        void SubscribeDialogs()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Host), Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(typeof(Host), Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (page, args) => Current?.OnAlert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Host), Page.ActionSheetSignalName, (page, args) => Current?.OnActionSheet(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Host), Page.PromptSignalName, (page, args) => Current?.OnPrompt(args));
        }

        string NextAnswer()
        {
            lock (answers)
                return answers.Count > 0 ? answers.Dequeue() : null;
        }

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// DisplayAlert: shown, then answered with the next `answer` or by default the accept button
        /// (the only button of a one-button alert).
        /// </summary>
        void OnAlert(AlertArguments args)
        {
            Alerts.Add(args.Title + ": " + args.Message);
            Write("[alert] " + args.Title + ": " + args.Message + "  " + (args.Accept != null ? "[" + args.Accept + "] " : "") + "[" + args.Cancel + "]");
            var answer = NextAnswer();
            bool accepted = args.Accept != null && (answer == null || !Same(answer, args.Cancel));
            Write("[answer] " + (accepted ? args.Accept : args.Cancel));
            Loop.Post(_ => args.SetResult(accepted), null);
        }

        /// <summary>
        /// DisplayActionSheet: the buttons are shown numbered; answered with the next `answer` (a
        /// button's text or number) or by default the first button.
        /// </summary>
        void OnActionSheet(ActionSheetArguments args)
        {
            var buttons = new List<string>();
            if (args.Buttons != null)
                buttons.AddRange(args.Buttons.Where(b => b != null));
            if (args.Destruction != null)
                buttons.Add(args.Destruction);
            if (args.Cancel != null)
                buttons.Add(args.Cancel);
            Alerts.Add(args.Title + ": " + string.Join(" | ", buttons));
            Write("[choose] " + args.Title + "  " + string.Join("  ", buttons.Select((b, i) => i + ":[" + b + "]")));
            var answer = NextAnswer();
            string chosen = buttons.FirstOrDefault();
            if (answer != null)
            {
                if (int.TryParse(answer, out var index) && index >= 0 && index < buttons.Count)
                    chosen = buttons[index];
                else
                    chosen = buttons.FirstOrDefault(b => Same(b, answer)) ?? chosen;
            }
            Write("[answer] " + chosen);
            Loop.Post(_ => args.SetResult(chosen), null);
        }

        /// <summary>
        /// DisplayPromptAsync: answered with the next `answer` (the cancel button's text cancels) or by
        /// default the initial value.
        /// </summary>
        void OnPrompt(PromptArguments args)
        {
            Alerts.Add(args.Title + ": " + args.Message);
            Write("[prompt] " + args.Title + ": " + args.Message + "  [" + args.Accept + "] [" + args.Cancel + "]");
            var answer = NextAnswer();
            string result = answer == null ? (args.InitialValue ?? "") : Same(answer, args.Cancel) ? null : answer;
            Write("[answer] " + (result ?? args.Cancel));
            Loop.Post(_ => args.SetResult(result), null);
        }

        #endregion

        #region commands

        /// <summary>
        /// Runs one screen command and returns the screen after the app has settled.
        /// </summary>
        public string Execute(string command)
        {
            command = (command ?? "").Trim();
            if (command.Length == 0)
                return lastShown;
            var (verb, rest) = Split(command);
            switch (verb.ToLowerInvariant())
            {
                case "show":
                    return Show(true);
                case "quit":
                case "exit":
                    Quit();
                    return lastShown;
                case "answer":
                    lock (answers)
                        answers.Enqueue(rest);
                    return lastShown;
            }
            string error = Loop.Invoke(() =>
            {
                try
                {
                    return Run(verb.ToLowerInvariant(), rest);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            });
            if (error != null)
                Write("[host] " + error);
            WaitSettled();
            return Show(false);
        }

        /// <summary>
        /// Reads commands from the reader until it ends or the app quits; echo writes each command
        /// to the screen (when they do not come from a keyboard).
        /// </summary>
        public void Run(TextReader input, bool echo = true)
        {
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (echo)
                    Write("> " + line);
                Execute(line);
            }
        }

        static (string first, string rest) Split(string text)
        {
            text = text.Trim();
            int space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        /// <summary>
        /// Carries out a command on the UI thread; returns an error text or null.
        /// </summary>
        string Run(string verb, string rest)
        {
            var screen = BuildScreen();
            if (verb == "type" || verb == "pick" || verb == "check" || verb == "date")
            {
                // As on the phone, a hidden, disabled or read-only input takes nothing.
                var name = Split(rest).first;
                var input = Find(screen, name, byText: false) as VisualElement;
                if (input != null)
                {
                    if (!input.IsVisible || !screen.Items.Any(i => i.Element == input))
                        return name + " is not shown";
                    if (!input.IsEnabled)
                        return name + " is disabled";
                    if (input is InputView field && field.IsReadOnly)
                        return name + " is read-only";
                }
            }
            switch (verb)
            {
                case "type":
                {
                    var (name, text) = Split(rest);
                    var target = Find(screen, name, byText: false);
                    switch (target)
                    {
                        case Entry entry:
                            SetFocus(entry);
                            entry.Text = text;
                            entry.SendCompleted();
                            return null;
                        case Editor editor:
                            SetFocus(editor);
                            editor.Text = text;
                            editor.SendCompleted();
                            return null;
                        case SearchBar search:
                            SetFocus(search);
                            search.Text = text;
                            search.OnSearchButtonPressed();
                            return null;
                    }
                    return target == null ? "nothing named " + name : name + " is not an entry";
                }
                case "tap":
                    return Tap(screen, rest);
                case "pick":
                {
                    var (name, choice) = Split(rest);
                    return Pick(screen, name, choice);
                }
                case "check":
                {
                    var (name, state) = Split(rest);
                    bool on = state.Equals("on", StringComparison.OrdinalIgnoreCase) || state == "1" || state.Equals("true", StringComparison.OrdinalIgnoreCase);
                    switch (Find(screen, name, byText: false))
                    {
                        case CheckBox check:
                            check.IsChecked = on;
                            return null;
                        case Switch toggle:
                            toggle.IsToggled = on;
                            return null;
                        case RadioButton radio:
                            radio.IsChecked = on;
                            return null;
                    }
                    return "no check box named " + name;
                }
                case "date":
                {
                    var (name, value) = Split(rest);
                    var target = Find(screen, name, byText: false);
                    if (target is DatePicker date)
                    {
                        if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                            return "the date is written yyyy-MM-dd";
                        SetFocus(date);
                        date.Date = day;
                        SetFocus(null);
                        return null;
                    }
                    if (target is TimePicker time)
                    {
                        if (!TimeSpan.TryParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture, out var at))
                            return "the time is written HH:mm";
                        time.Time = at;
                        return null;
                    }
                    return "no date named " + name;
                }
                case "back":
                    return Back();
                case "arrow":
                    return Arrow();
            }
            return "unknown command " + verb + " (type, tap, pick, check, date, answer, back, arrow, show, quit)";
        }

        /// <summary>
        /// Finds a visible element by name (x:Name / field name), or by its text.
        /// </summary>
        static object Find(TextScreen screen, string key, bool byText)
        {
            var item = screen.Items.FirstOrDefault(i => i.Name == key)
                ?? screen.Items.FirstOrDefault(i => i.Name != null && Same(i.Name, key));
            if (item != null)
                return item.Element;
            if (byText)
            {
                item = screen.Items.FirstOrDefault(i => Same(StripBrackets(i.Text), key))
                    ?? screen.Items.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (item != null)
                    return item.Element;
            }
            // A named element that is not shown (hidden, or behind another part of the page).
            return screen.Named.TryGetValue(key, out var hidden) ? hidden : null;
        }

        static string StripBrackets(string text) => text != null && text.StartsWith("[") && text.EndsWith("]") ? text.Substring(1, text.Length - 2) : text;

        void SetFocus(VisualElement element)
        {
            if (focused == element)
                return;
            var old = focused;
            focused = element;
            if (old != null)
                ((IVisualElementController)old).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (element != null)
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        string Tap(TextScreen screen, string key)
        {
            var target = Find(screen, key, byText: true);
            if (target is VisualElement visual && (!visual.IsVisible || !visual.IsEnabled))
                return key + " is " + (visual.IsVisible ? "disabled" : "not shown");
            switch (target)
            {
                case null:
                    return "nothing to tap named or showing " + key;
                case Button button:
                    SetFocus(null);
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    SetFocus(null);
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return null;
                case MenuItem menuItem:
                    if (!menuItem.IsEnabled)
                        return key + " is disabled";
                    SetFocus(null);
                    ((IMenuItemController)menuItem).Activate();
                    return null;
                case Page tab when tab.Parent is MultiPage<Page> tabs:
                    tabs.CurrentPage = tab;
                    return null;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    SetFocus((VisualElement)target);
                    return null;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case Cell cell:
                    return "pick list rows with pick LIST INDEX-or-TEXT";
            }
            // A tapped span of a label's formatted text.
            if (target is Label spanned && spanned.FormattedText != null)
            {
                var span = spanned.FormattedText.Spans.FirstOrDefault(sp => sp.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && sp.Text != null && sp.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? spanned.FormattedText.Spans.FirstOrDefault(sp => sp.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (span != null && !spanned.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    SetFocus(null);
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.SendTapped(spanned);
                    return null;
                }
            }
            // A tapped label or tile: the nearest element with a tap recogniser.
            for (var element = target as Element; element != null; element = element.Parent)
            {
                if (element is View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        SetFocus(null);
                        foreach (var tap in taps)
                            tap.SendTapped(view);
                        return null;
                    }
                }
                if (element is Page)
                    break;
            }
            return key + " does not answer a tap";
        }

        string Pick(TextScreen screen, string name, string choice)
        {
            var target = Find(screen, name, byText: false);
            switch (target)
            {
                case Picker picker:
                {
                    int index = IndexOf(picker.Items.ToList(), choice);
                    if (index < 0)
                        return "no item " + choice + " in " + name;
                    SetFocus(picker);
                    picker.SelectedIndex = index;
                    SetFocus(null);
                    return null;
                }
                case ListView list:
                {
                    var rows = TextScreen.ListRows(list);
                    int index = IndexOf(rows.Select(r => TextScreen.CellText(r.cell)).ToList(), choice);
                    if (index < 0)
                        return "no row " + choice + " in " + name;
                    var (group, inGroup, cell) = rows[index];
                    if (group >= 0)
                        list.NotifyRowTapped(group, inGroup, cell);
                    else
                        list.NotifyRowTapped(inGroup, cell);
                    return null;
                }
                case SelectableItemsView items:
                {
                    var all = TextScreen.ItemsOf(items);
                    int index = IndexOf(all.Select(i => TextScreen.ItemText(items, i)).ToList(), choice);
                    if (index < 0)
                        return "no row " + choice + " in " + name;
                    if (items.SelectionMode == SelectionMode.Multiple)
                        items.SelectedItems.Add(all[index]);
                    else
                        items.SelectedItem = all[index];
                    return null;
                }
            }
            return target == null ? "nothing named " + name : name + " is not a picker or list";
        }

        /// <summary>
        /// An index given as a number, else the first item equal to (or containing) the text.
        /// </summary>
        static int IndexOf(List<string> items, string choice)
        {
            if (int.TryParse(choice, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                return index >= 0 && index < items.Count ? index : -1;
            index = items.FindIndex(i => Same(i, choice));
            if (index < 0)
                index = items.FindIndex(i => i != null && i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0);
            return index;
        }

        /// <summary>
        /// The phone's back button: the page on view may handle it; else the navigation page pops.
        /// With nothing to go back to, the app goes to the background (on the text screen: ends).
        /// </summary>
        string Back()
        {
            SetFocus(null);
            var main = App.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return null;
            }
            if (!main.SendBackButtonPressed())
                Quit();
            return null;
        }

        /// <summary>
        /// The navigation bar's back arrow: the navigation page pops the page on view without
        /// asking it (as the arrow does on a phone).
        /// </summary>
        string Arrow()
        {
            SetFocus(null);
            var nav = TextScreen.BackArrow(PageChain());
            if (nav == null)
                return "there is no back arrow on this page";
            nav.PopAsync();
            return null;
        }

        #endregion

        /// <summary>
        /// Routes what the dialogs stand-in writes to the screen.
        /// </summary>
        class ScreenWriter : TextWriter
        {
            readonly Host host;
            readonly StringBuilder line = new StringBuilder();

            public ScreenWriter(Host host)
            {
                this.host = host;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                if (value == '\n')
                {
                    host.Write(line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
                else
                    line.Append(value);
            }
        }
    }
}
