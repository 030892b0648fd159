// Stand-in for the phone itself: it launches the app, runs its UI thread and takes a person's (or a test's) touches, typing and answers.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace System.Windows
{
    /// <summary>The element tree as it is shown: a control's template in its place, the content a presenter shows.</summary>
    internal static class Tree
    {
        static readonly DependencyObject[] none = new DependencyObject[0];

        /// <summary>The children on screen; shownOnly leaves out closed popups and the pivot items not selected.</summary>
        internal static IEnumerable<DependencyObject> Children(DependencyObject d, bool shownOnly)
        {
            var pivot = d as Pivot;
            if (pivot != null && shownOnly)
            {
                var item = pivot.SelectedItem as DependencyObject;
                return item == null ? none : new[] { item };
            }
            var popup = d as Popup;
            if (popup != null && shownOnly && !popup.IsOpen) return none;
            var control = d as Control;
            if (control != null && control.TemplateRoot != null) return new DependencyObject[] { control.TemplateRoot };
            var presenter = d as ContentPresenter;
            if (presenter != null) return presenter.Content is UIElement ? new[] { (DependencyObject)presenter.Content } : none;
            var fe = d as FrameworkElement;
            return fe == null ? none : fe.LogicalChildren;
        }

        /// <summary>The element and everything below it, parents first.</summary>
        internal static IEnumerable<DependencyObject> All(DependencyObject d, bool shownOnly)
        {
            if (shownOnly && d is UIElement && ((UIElement)d).Visibility == Visibility.Collapsed) yield break;
            yield return d;
            foreach (var c in Children(d, shownOnly).ToList())
                foreach (var x in All(c, shownOnly)) yield return x;
        }
    }
}

namespace Microsoft.Phone.Testing
{
    /// <summary>
    /// The phone: launches the app on its start page, runs its UI thread, and takes touches, typing, the back key,
    /// answers to message boxes, photos for the chooser, a position, and deactivation (tombstoning).
    /// One app runs at a time in a process.
    /// </summary>
    public sealed class Device
    {
        public Device()
        {
            GeoCoordinateWatcher.DeviceLocation = GeoCoordinate.Unknown;
            GeoCoordinateWatcher.DevicePermission = GeoPositionPermission.Granted;
            DeviceUniqueId = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
            HttpWatch.Start();
        }

        /// <summary>The device's id as the app reads it (DeviceUniqueId); set before Launch.</summary>
        public byte[] DeviceUniqueId { get; set; }

        /// <summary>Answers to OK/Cancel message boxes, in turn (an empty queue answers OK); used when OnMessageBox is not set.</summary>
        public Queue<MessageBoxResult> Answers { get; } = new Queue<MessageBoxResult>();
        /// <summary>Asks a person for the answer to a message box (text, caption, buttons).</summary>
        public Func<string, string, MessageBoxButton, MessageBoxResult> OnMessageBox { get; set; }
        /// <summary>Every message box shown, as "caption: text".</summary>
        public List<string> Messages { get; } = new List<string>();
        /// <summary>Every launcher or chooser the app opened (a phone call, the photo chooser).</summary>
        public List<string> Launched { get; } = new List<string>();

        public Application App { get; private set; }
        public PhoneApplicationFrame Frame { get { return App == null ? null : App.Frame; } }
        public object CurrentPage { get { return Frame == null ? null : Frame.Content; } }
        /// <summary>The app has ended (back on its first page, or an exception it did not handle); not while deactivated.</summary>
        public bool IsClosed { get { return tombstone == null && (App == null || App.IsTerminated); } }
        /// <summary>The exception that ended the app, unhandled (null when it closed from the back key).</summary>
        public Exception Crash { get { return App == null ? null : App.TerminatedBy; } }
        public bool IsDeactivated { get { return tombstone != null; } }
        public bool ChooserOpen { get { return chooser != null; } }

        Type appType;
        PhotoChooserTask chooser;
        List<System.Windows.Controls.Frame.JournalEntry> tombstone;
        IDictionary<string, object> tombstoneState;

        PhoneApplicationService Service
        {
            get { return App.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().FirstOrDefault(); }
        }

        /// <summary>Starts the app in the assembly: App is made, Launching raised, and the manifest's start page shown.</summary>
        public void Launch(Assembly app)
        {
            appType = app.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            tombstone = null;
            Start();
            Dispatcher.Run(() => Service.RaiseLaunching());
            using (var manifest = Application.OpenResource(app, "Properties/WMAppManifest.xml"))
            {
                var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                App.Frame.Navigate(new Uri((string)task.Attribute("NavigationPage"), UriKind.Relative));
            }
            RunUntil(() => CurrentPage != null);
        }

        // a new process: an empty UI thread, the device's services, a new App
        void Start()
        {
            Dispatcher.UI.Reset();
            Control.Focused = null;
            chooser = null;
            MessageBox.Handler = ShowMessage;
            Launcher.Show = Shown;
            DeviceExtendedProperties.Values["DeviceManufacturer"] = "Stand-in";
            DeviceExtendedProperties.Values["DeviceName"] = "Phone";
            DeviceExtendedProperties.Values["DeviceUniqueId"] = DeviceUniqueId;
            DeviceExtendedProperties.Values["DeviceFirmwareVersion"] = "7.10";
            DeviceExtendedProperties.Values["DeviceHardwareVersion"] = "1.0";
            try { App = (Application)Activator.CreateInstance(appType); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Runs the UI thread until the condition holds (true) or the time is up or the app ended (false).</summary>
        public bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (condition()) return true;
                if (IsClosed || IsDeactivated || DateTime.UtcNow > end) return condition();
                if (!Step()) Thread.Sleep(5);
            }
        }

        /// <summary>Runs the UI thread for a while (timers tick).</summary>
        public void Run(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Runs the UI thread until nothing has happened and no web request has been open for a moment.</summary>
        public void Settle(double quietSeconds = 0.3, double maxSeconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quiet = DateTime.UtcNow;
            while (!IsClosed && !IsDeactivated && DateTime.UtcNow < end)
            {
                if (Step() || HttpWatch.Open > 0) quiet = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quiet).TotalSeconds >= quietSeconds) return;
                else Thread.Sleep(5);
            }
        }

        // a person's input comes after the work already queued (a page's Loaded, a reply being shown)
        void Flush()
        {
            for (int i = 0; i < 100 && Step(); i++) { }
        }

        /// <summary>Whether the screen shows this text.</summary>
        public bool Shows(string text) { return Screen().Contains(text); }

        // one turn of the UI thread, then the "layout" of the scroll viewers
        bool Step()
        {
            if (!Dispatcher.UI.RunPending()) return false;
            if (Frame != null)
                foreach (var sv in Tree.All(Frame, true).OfType<ScrollViewer>().ToList()) Measure(sv);
            return true;
        }

        // no layout engine: the content's height is guessed from how many elements it shows
        static void Measure(ScrollViewer sv)
        {
            sv.ViewportHeight = 800;
            var content = sv.Content as DependencyObject;
            sv.ScrollableHeight = content == null ? 0 : 40 * (Tree.All(content, true).Count() - 1);
            if (sv.VerticalOffset > sv.ScrollableHeight) sv.ScrollToVerticalOffset(sv.ScrollableHeight);
        }

        MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button)
        {
            Messages.Add(string.IsNullOrEmpty(caption) ? text : caption + ": " + text);
            if (OnMessageBox != null) return OnMessageBox(text, caption, button);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
        }

        // launchers are recorded; the photo chooser covers the app until a photo (or none) is handed to it
        void Shown(object task)
        {
            var call = task as PhoneCallTask;
            if (call != null) Launched.Add("call " + call.PhoneNumber + " (" + call.DisplayName + ")");
            var photo = task as PhotoChooserTask;
            if (photo == null) return;
            Launched.Add(photo.ShowCamera ? "photo chooser with camera" : "photo chooser");
            Dispatcher.UI.BeginInvoke(() =>
            {
                chooser = photo;
                var page = CurrentPage as Page;
                if (page != null) page.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New));
                Service.RaiseDeactivated();
            });
        }

        /// <summary>Hands the open photo chooser a picture file, or null to cancel it; the app comes back with the result.</summary>
        public void Photo(string file)
        {
            Flush();
            if (chooser == null) throw new InvalidOperationException("No photo chooser is open.");
            var task = chooser;
            chooser = null;
            var result = new PhotoResult(file == null ? TaskResult.Cancel : TaskResult.OK);
            if (file != null) result.ChosenPhoto = new MemoryStream(File.ReadAllBytes(file));
            Dispatcher.Run(() =>
            {
                Service.RaiseActivated(true);
                task.RaiseCompleted(result);
                var page = CurrentPage as Page;
                if (page != null) page.NavigatedTo(new NavigationEventArgs(page, Frame.CurrentSource, NavigationMode.Back));
            });
        }

        /// <summary>Where the phone is.</summary>
        public void Gps(double latitude, double longitude)
        {
            GeoCoordinateWatcher.DeviceLocation = new GeoCoordinate(latitude, longitude);
        }

        /// <summary>Whether the person lets apps know the location.</summary>
        public bool LocationAllowed
        {
            get { return GeoCoordinateWatcher.DevicePermission != GeoPositionPermission.Denied; }
            set { GeoCoordinateWatcher.DevicePermission = value ? GeoPositionPermission.Granted : GeoPositionPermission.Denied; }
        }

        /// <summary>The person leaves the app (start button): it is deactivated and tombstoned, keeping only its State.</summary>
        public void Deactivate()
        {
            Flush();
            if (IsClosed || IsDeactivated) throw new InvalidOperationException("The app is not running.");
            Dispatcher.Run(() =>
            {
                var page = CurrentPage as Page;
                if (page != null) page.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New));
                Service.RaiseDeactivated();
            });
            if (App.IsTerminated) return;
            tombstone = Frame.Journal();
            tombstoneState = Service.State;
            chooser = null;
            App.Terminate(null);
        }

        /// <summary>The person comes back: a new App is made, Activated raised, and the last page rebuilt from its URI and State.</summary>
        public void Activate()
        {
            if (tombstone == null) throw new InvalidOperationException("The app is not deactivated.");
            var journal = tombstone;
            tombstone = null;
            Start();
            Service.State = tombstoneState;
            Dispatcher.Run(() => Service.RaiseActivated(false));
            if (journal.Count > 0) App.Frame.Restore(journal);
            RunUntil(() => CurrentPage != null);
        }

        /// <summary>The hardware back key: the page may cancel it; otherwise back, or on the first page the app closes.</summary>
        public void Back()
        {
            Flush();
            if (chooser != null) { Photo(null); return; }
            Dispatcher.Run(() =>
            {
                var page = CurrentPage as PhoneApplicationPage;
                if (page != null && page.BackKey()) return;
                if (Frame.CanGoBack) Frame.GoBack();
                else
                {
                    Service.RaiseClosing();
                    App.Terminate(null);
                }
            });
        }

        /// <summary>Taps an element on the screen, found by its name or its text (also pivot headers and app bar buttons); false when it is disabled.</summary>
        public bool Tap(string nameOrText)
        {
            Flush();
            var path = Find(nameOrText);
            if (path == null)
            {
                int index = TapBar(nameOrText);
                if (index >= 0) return AppBar(index);
                if (index < -1) return Menu(-2 - index);
                if (TapHeader(nameOrText)) return true;
                throw new InvalidOperationException("Nothing called \"" + nameOrText + "\" on the screen.\n" + Screen());
            }
            var button = path.OfType<ButtonBase>().LastOrDefault();
            if (button != null && !button.IsEnabled) return false;
            Dispatcher.Run(() => Touch(path));
            return true;
        }

        // the touch goes down, starts and ends a manipulation, and lifts; each bubbles from the element up
        void Touch(List<DependencyObject> path)
        {
            var up = Enumerable.Reverse(path).OfType<UIElement>().ToList();
            var target = up[0];
            var input = up.OfType<Control>().FirstOrDefault(c => c is TextBox || c is PasswordBox);
            if (input != null) input.Focus();
            var down = new MouseButtonEventArgs { OriginalSource = target };
            foreach (var e in up)
            {
                if (e is ButtonBase) down.Handled = true;
                if (down.Handled) break;
                e.RaiseMouseLeftButtonDown(down);
            }
            var started = new ManipulationStartedEventArgs { OriginalSource = target };
            foreach (var e in up) e.RaiseManipulationStarted(started);
            var completed = new ManipulationCompletedEventArgs { OriginalSource = target };
            foreach (var e in up) e.RaiseManipulationCompleted(completed);
            var lift = new MouseButtonEventArgs { OriginalSource = target };
            foreach (var e in up)
            {
                if (e is ButtonBase) lift.Handled = true;
                if (lift.Handled) break;
                e.RaiseMouseLeftButtonUp(lift);
            }
            var button = up.OfType<ButtonBase>().FirstOrDefault();
            if (button != null) button.RaiseClick();
        }

        // the app bar button with the text (its index), else the menu item (-2 - its index), else -1
        int TapBar(string text)
        {
            var bar = Bar();
            if (bar == null) return -1;
            for (int i = 0; i < bar.Buttons.Count; i++)
                if (((IApplicationBarMenuItem)bar.Buttons[i]).Text == text) return i;
            for (int i = 0; i < bar.MenuItems.Count; i++)
                if (((IApplicationBarMenuItem)bar.MenuItems[i]).Text == text) return -2 - i;
            return -1;
        }

        bool TapHeader(string text)
        {
            foreach (var pivot in Shown().OfType<Pivot>())
                for (int i = 0; i < pivot.Items.Count; i++)
                {
                    var item = pivot.Items[i] as PivotItem;
                    if (item != null && Equals(item.Header, text)) { Pivot(i); return true; }
                }
            return false;
        }

        /// <summary>Types into a text or password box found by name (the box inside a control that wraps one), after focusing it.</summary>
        public void Type(string name, string text)
        {
            Flush();
            var box = Box(name);
            if (!box.IsEnabled || box is TextBox && ((TextBox)box).IsReadOnly) throw new InvalidOperationException("The box \"" + name + "\" takes no typing.");
            Dispatcher.Run(() =>
            {
                box.Focus();
                if (box is TextBox) ((TextBox)box).Text = text;
                else ((PasswordBox)box).Password = text;
            });
        }

        /// <summary>The Enter key in a box found by name.</summary>
        public void Enter(string name)
        {
            Flush();
            var box = Box(name);
            var path = Find(name);
            var up = Enumerable.Reverse(path).OfType<UIElement>().ToList();
            if (!up.Contains(box)) up.Insert(0, box);
            Dispatcher.Run(() =>
            {
                var e = new KeyEventArgs(Key.Enter) { OriginalSource = box };
                foreach (var x in up) if (!e.Handled) x.RaiseKeyUp(e);
            });
        }

        Control Box(string name)
        {
            var path = Find(name);
            var box = path == null ? null : Tree.All(path[path.Count - 1], true).OfType<Control>().FirstOrDefault(c => c is TextBox || c is PasswordBox);
            if (box == null) throw new InvalidOperationException("No box called \"" + name + "\" on the screen.\n" + Screen());
            return box;
        }

        /// <summary>Pinches an element found by name: two fingers move apart (ratio above 1, zoom in) or together.</summary>
        public void Pinch(string name, double ratio) { Gesture(name, (l, e) => l.Pinch(e, ratio)); }

        /// <summary>Drags an element found by name by (dx, dy).</summary>
        public void Drag(string name, double dx, double dy) { Gesture(name, (l, e) => l.Drag(e, dx, dy)); }

        /// <summary>Double-taps an element found by name.</summary>
        public void DoubleTap(string name) { Gesture(name, (l, e) => l.RaiseDoubleTap(e)); }

        // the gesture goes to the element's gesture listener
        void Gesture(string name, Action<GestureListener, DependencyObject> gesture)
        {
            Flush();
            var path = Find(name);
            if (path == null) throw new InvalidOperationException("Nothing called \"" + name + "\" on the screen.\n" + Screen());
            var element = path[path.Count - 1];
            Dispatcher.Run(() => gesture(GestureService.GetGestureListener(element), element));
        }

        /// <summary>Swipes the pivot on the screen to its item at index.</summary>
        public void Pivot(int index)
        {
            Flush();
            var pivot = Shown().OfType<Pivot>().FirstOrDefault();
            if (pivot == null) throw new InvalidOperationException("No pivot on the screen.\n" + Screen());
            Dispatcher.Run(() => pivot.SelectedIndex = index);
        }

        /// <summary>Presses the app bar button at index (from 0); false when it is disabled.</summary>
        public bool AppBar(int index)
        {
            Flush();
            var bar = Bar();
            if (bar == null || index >= bar.Buttons.Count) throw new InvalidOperationException("No app bar button " + index + ".\n" + Screen());
            var button = bar.Buttons[index] as ApplicationBarIconButton;
            bool enabled = button.IsEnabled;
            if (enabled) Dispatcher.Run(button.RaiseClick);
            return enabled;
        }

        /// <summary>Opens the app bar menu and presses its item at index (from 0); false when it is disabled.</summary>
        public bool Menu(int index)
        {
            Flush();
            var bar = Bar();
            if (bar == null || !bar.IsMenuEnabled || index >= bar.MenuItems.Count) throw new InvalidOperationException("No menu item " + index + ".\n" + Screen());
            var item = bar.MenuItems[index] as ApplicationBarMenuItem;
            bool enabled = item.IsEnabled;
            if (enabled) Dispatcher.Run(item.RaiseClick);
            return enabled;
        }

        /// <summary>Scrolls a scroll viewer (by name, else the first one on the screen) to its bottom, as a finger does.</summary>
        public void Scroll(string name = null)
        {
            Flush();
            var path = name == null ? null : Find(name);
            var sv = path != null ? Tree.All(path[path.Count - 1], true).OfType<ScrollViewer>().FirstOrDefault()
                : Shown().OfType<ScrollViewer>().FirstOrDefault(x => x.Content != null);
            if (sv == null) throw new InvalidOperationException("Nothing to scroll.\n" + Screen());
            Measure(sv);
            // a finger's scroll: it goes down on the viewer, moves the content to its bottom, and lifts
            Dispatcher.Run(() =>
            {
                sv.RaiseMouseLeftButtonDown(new MouseButtonEventArgs { OriginalSource = sv });
                sv.RaiseManipulationStarted(new ManipulationStartedEventArgs { OriginalSource = sv });
                sv.RaiseMouseMove(new MouseEventArgs { OriginalSource = sv });
                sv.ScrollToVerticalOffset(sv.ScrollableHeight);
                sv.RaiseMouseMove(new MouseEventArgs { OriginalSource = sv });
                sv.RaiseManipulationCompleted(new ManipulationCompletedEventArgs { OriginalSource = sv });
                sv.RaiseMouseLeftButtonUp(new MouseButtonEventArgs { OriginalSource = sv });
            });
        }

        IApplicationBar Bar()
        {
            var page = CurrentPage as PhoneApplicationPage;
            var bar = page == null ? null : page.ApplicationBar;
            return bar != null && bar.IsVisible ? bar : null;
        }

        IEnumerable<DependencyObject> Shown() { return Frame == null ? new DependencyObject[0] : Tree.All(Top(), true); }

        // what the frame shows on top: a layer of its template over the page that shows something (the child window), else the frame
        DependencyObject Top()
        {
            var root = Frame.TemplateRoot as Panel;
            var page = CurrentPage as DependencyObject;
            var over = root == null ? null : root.Children.LastOrDefault(c => c.Visibility == Visibility.Visible
                && !Tree.All(c, false).Contains(page) && Tree.All(c, true).Skip(1).Any());
            return over ?? Frame;
        }

        /// <summary>The visible element with the name, else with the text, else whose text holds it, else shown so ("[image]"): its path from the frame.</summary>
        List<DependencyObject> Find(string nameOrText)
        {
            if (Frame == null) return null;
            var all = new List<List<DependencyObject>>();
            Paths(Top(), new List<DependencyObject>(), all);
            Func<DependencyObject, bool>[] tests =
            {
                d => d is FrameworkElement && ((FrameworkElement)d).Name == nameOrText,
                d => Text(d) == nameOrText,
                d => Text(d) != null && Text(d).Contains(nameOrText),
                d => Label(d) == nameOrText,
            };
            foreach (var test in tests)
            {
                var found = all.FirstOrDefault(p => test(p[p.Count - 1]));
                if (found != null) return found;
            }
            return null;
        }

        static void Paths(DependencyObject d, List<DependencyObject> above, List<List<DependencyObject>> all)
        {
            if (d is UIElement && ((UIElement)d).Visibility == Visibility.Collapsed) return;
            if (d is Image && ((Image)d).Source == null) return; // an image with no picture shows nothing to touch
            var path = new List<DependencyObject>(above) { d };
            all.Add(path);
            foreach (var c in Tree.Children(d, true)) Paths(c, path, all);
        }

        /// <summary>The text an element shows, if it shows one.</summary>
        static string Text(DependencyObject d)
        {
            var block = d as TextBlock;
            if (block != null) return block.Text != "" || block.Inlines.Count == 0 ? block.Text : string.Concat(block.Inlines.OfType<Run>().Select(r => r.Text));
            object content = d is ContentPresenter ? ((ContentPresenter)d).Content : d is ContentControl && !(d is PivotItem) ? ((ContentControl)d).Content : null;
            if (content is string) return (string)content;
            if (d is ButtonBase && content is DependencyObject)
                return string.Join(" ", Tree.All((DependencyObject)content, true).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
            return content == null || content is DependencyObject ? null : content.ToString();
        }

        /// <summary>The screen as text: the page, then each visible element with its name and text, the child window, the app bar.</summary>
        public string Screen()
        {
            if (IsDeactivated) return "(the app is deactivated)\n";
            if (IsClosed) return "(the app is closed)\n";
            var page = CurrentPage;
            var lines = new List<string> { "== " + (page == null ? "(starting)" : page.GetType().FullName + " " + Frame.CurrentSource) + " ==" };
            if (page == null) return lines[0] + "\n";
            var top = Top();
            if (top != Frame) lines.Add("-- child window --");
            lines.AddRange(Lines(top, false, new string[1]));
            var bar = Bar();
            if (bar != null && bar.Buttons.Count > 0)
                lines.Add("appbar: " + string.Join(" | ", bar.Buttons.Cast<IApplicationBarMenuItem>().Select((b, i) => i + " " + b.Text + (b.IsEnabled ? "" : " (disabled)"))));
            if (bar != null && bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                lines.Add("menu: " + string.Join(" | ", bar.MenuItems.Cast<IApplicationBarMenuItem>().Select((b, i) => i + " " + b.Text)));
            if (chooser != null) lines.Add("(photo chooser open: photo FILE, or photo cancel)");
            return string.Join("\n", lines) + "\n";
        }

        // an element's lines: its own, or its children's, each group of several lines set off with "- "
        static List<string> Lines(DependencyObject d, bool inTemplate, string[] giveName)
        {
            var lines = new List<string>();
            if (d is UIElement && ((UIElement)d).Visibility == Visibility.Collapsed) return lines;
            string label = Label(d);
            if (label != null)
            {
                var fe = d as FrameworkElement;
                string name = !inTemplate && fe.Name != "" ? fe.Name : null;
                if ((d is TextBox || d is PasswordBox) && giveName[0] != null) { name = giveName[0]; giveName[0] = null; }
                var control = d as Control;
                lines.Add(label + (name == null ? "" : "  #" + name) + (control != null && !control.IsEnabled ? "  (disabled)" : ""));
                return lines;
            }
            var pivot = d as Pivot;
            if (pivot != null)
                lines.Add((pivot.Title is string ? pivot.Title + ": " : "") + string.Join(" | ", pivot.Items.OfType<PivotItem>().Select(p => p == pivot.SelectedItem ? "[" + p.Header + "]" : "" + p.Header)));
            var c = d as Control;
            bool template = c != null && c.TemplateRoot != null;
            if (template && c.Name != "" && !inTemplate) giveName = new[] { c.Name };
            bool childInTemplate = template || (!(d is ContentPresenter) && inTemplate);
            var groups = Tree.Children(d, true).Select(x => Lines(x, childInTemplate, giveName)).Where(g => g.Count > 0).ToList();
            foreach (var g in groups)
                for (int i = 0; i < g.Count; i++)
                    lines.Add((pivot != null ? "  " : groups.Count == 1 || g.Count == 1 ? "" : i == 0 ? "- " : "  ") + g[i]);
            return lines;
        }

        static string Label(DependencyObject d)
        {
            var box = d as TextBox;
            if (box != null) return "[" + box.Text + "]";
            var password = d as PasswordBox;
            if (password != null) return "[" + new string('*', password.Password.Length) + "]";
            var radio = d as RadioButton;
            if (radio != null) return (radio.IsChecked == true ? "(x) " : "( ) ") + Text(d);
            var toggle = d as ToggleButton;
            if (toggle != null) return (toggle.IsChecked == true ? "[x] " : "[ ] ") + Text(d);
            var toggleSwitch = d as ToggleSwitch;
            if (toggleSwitch != null) return (toggleSwitch.IsChecked == true ? "[on] " : "[off] ") + Text(d);
            if (d is ButtonBase) return "(" + Text(d) + ")";
            if (d is Image) return ((Image)d).Source == null ? null : "[image]";
            string text = Text(d);
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }

    /// <summary>Counts the web requests under way (from the HTTP client's diagnostic events).</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int open;
        static IDisposable subscription;
        internal static int Open { get { return open; } }

        internal static void Start()
        {
            if (subscription == null) subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref open);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref open);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
