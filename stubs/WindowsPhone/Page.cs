// Stand-in for Silverlight's pages (System.Windows.Controls.Page, Microsoft.Phone.Controls.PhoneApplicationPage).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Controls
{
    public partial class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2 }

    public partial class PhoneApplicationPage : System.Windows.Controls.Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        /// <summary>
        /// Here State can be read or replaced at any time, unlike the phone, which throws
        /// InvalidOperationException when State is used outside OnNavigatedTo and OnNavigatedFrom.
        /// </summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
        }

        /// <summary>The hardware back key on this page; true when the page cancelled it.</summary>
        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            OnBackKeyPress(e);
            return e.Cancel;
        }
    }
}
