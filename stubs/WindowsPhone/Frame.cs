// Stand-in for Silverlight's navigation frame (System.Windows.Controls.Frame, Microsoft.Phone.Controls.PhoneApplicationFrame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows.Controls
{
    public partial class Frame : ContentControl
    {
        public Frame() { NavigationService = new NavigationService(this); }

        internal NavigationService NavigationService { get; private set; }

        /// <summary>A page the frame showed: the URI it was reached by, the instance (null once tombstoned) and its State.</summary>
        internal sealed class JournalEntry
        {
            internal Uri Source;
            internal object Page;
            internal IDictionary<string, object> State;
        }

        /// <summary>The earlier pages, newest on top.</summary>
        internal readonly Stack<JournalEntry> BackStack = new Stack<JournalEntry>();
        internal Uri CurrentSource { get; private set; }
        Action pending;

        public bool CanGoBack { get { return BackStack.Count > 0; } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Returns at once; the navigation runs later on the UI thread, and a later call before then replaces it.</summary>
        public bool Navigate(Uri source)
        {
            Schedule(() => Run(source, null, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back.");
            var entry = BackStack.Peek();
            Schedule(() => Run(entry.Source, entry, NavigationMode.Back));
        }

        void Schedule(Action navigation)
        {
            bool queued = pending != null;
            pending = navigation;
            if (!queued) Dispatcher.BeginInvoke(() => { var run = pending; pending = null; run(); });
        }

        void Run(Uri uri, JournalEntry entry, NavigationMode mode)
        {
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            if (Navigating != null) Navigating(this, navigating);
            if (navigating.Cancel) return;
            object page = entry == null ? null : entry.Page;
            if (page == null)
            {
                try { page = CreatePage(uri); }
                catch (Exception ex)
                {
                    var failed = new NavigationFailedEventArgs(uri, ex);
                    if (NavigationFailed != null) NavigationFailed(this, failed);
                    if (!failed.Handled) throw;
                    return;
                }
                // a page rebuilt after tombstoning gets back its State
                var phonePage = page as PhoneApplicationPage;
                if (entry != null && phonePage != null) phonePage.State = entry.State;
            }
            var e = new NavigationEventArgs(page, uri, mode);
            var old = Content as Page;
            if (old != null) old.NavigatedFrom(e);
            if (BackStack.Count > 0 && BackStack.Peek() == entry) BackStack.Pop();
            else if (Content != null && mode != NavigationMode.Back) BackStack.Push(Entry(CurrentSource, Content));
            CurrentSource = uri;
            var p = page as Page;
            if (p != null)
            {
                p.NavigationService = NavigationService;
                p.NavigationContext = new NavigationContext(uri);
            }
            Content = page;
            if (p != null) p.NavigatedTo(e);
            if (Navigated != null) Navigated(this, e);
        }

        static JournalEntry Entry(Uri source, object page)
        {
            var phonePage = page as PhoneApplicationPage;
            return new JournalEntry { Source = source, Page = page, State = phonePage == null ? null : phonePage.State };
        }

        /// <summary>The back stack (oldest first) and then the current page, without their instances (tombstoning).</summary>
        internal List<JournalEntry> Journal()
        {
            var all = BackStack.Reverse().Select(x => Entry(x.Source, x.Page)).ToList();
            if (Content != null) all.Add(Entry(CurrentSource, Content));
            foreach (var x in all) x.Page = null;
            return all;
        }

        /// <summary>After tombstoning: takes the journal back and rebuilds its last page from its URI and State.</summary>
        internal void Restore(List<JournalEntry> journal)
        {
            var current = journal[journal.Count - 1];
            foreach (var x in journal.Take(journal.Count - 1)) BackStack.Push(x);
            Schedule(() => Run(current.Source, current, NavigationMode.Back));
        }

        /// <summary>A new instance of the class that the x:Class of the app's XAML at the URI's path names.</summary>
        static object CreatePage(Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0].TrimStart('/');
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0) path = path.Substring(component + 11);
            var asm = Application.Current.GetType().Assembly;
            using (var xaml = Application.OpenResource(asm, path))
            {
                if (xaml == null) throw new InvalidOperationException("No XAML at " + uri);
                XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                string cls = (string)XDocument.Load(xaml).Root.Attribute(x + "Class");
                return Activator.CreateInstance(asm.GetType(cls, true));
            }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public partial class PhoneApplicationFrame : System.Windows.Controls.Frame
    {
        /// <summary>The app's first frame is the one the phone navigates.</summary>
        public PhoneApplicationFrame()
        {
            var app = System.Windows.Application.Current;
            if (app != null && app.Frame == null) app.Frame = this;
        }
    }
}
