// Stand-in for Silverlight's navigation frame (System.Windows.Controls.Frame, Microsoft.Phone.Controls.PhoneApplicationFrame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public partial class Frame : ContentControl
    {
        public Frame() { NavigationService = new NavigationService(this); }

        internal NavigationService NavigationService { get; private set; }

        /// <summary>The earlier pages, newest on top, each with the URI it was reached by.</summary>
        internal readonly Stack<KeyValuePair<Uri, object>> BackStack = new Stack<KeyValuePair<Uri, object>>();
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
            Schedule(() => Run(entry.Key, entry.Value, NavigationMode.Back));
        }

        void Schedule(Action navigation)
        {
            bool queued = pending != null;
            pending = navigation;
            if (!queued) Dispatcher.BeginInvoke(() => { var run = pending; pending = null; run(); });
        }

        void Run(Uri uri, object page, NavigationMode mode)
        {
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            if (Navigating != null) Navigating(this, navigating);
            if (navigating.Cancel) return;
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
            }
            var e = new NavigationEventArgs(page, uri, mode);
            var old = Content as Page;
            if (old != null) old.NavigatedFrom(e);
            if (mode == NavigationMode.Back) BackStack.Pop();
            else if (Content != null) BackStack.Push(new KeyValuePair<Uri, object>(CurrentSource, Content));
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
    public partial class PhoneApplicationFrame : System.Windows.Controls.Frame { }
}
