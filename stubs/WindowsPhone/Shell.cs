// Stand-in for Microsoft.Phone.Shell: application bar, system tray, application lifetime service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public partial class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// Buttons is a plain ArrayList here that takes any number of items, while the real
        /// application bar holds at most four icon buttons.
        /// </summary>
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public partial class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public partial class ApplicationBarIconButton : IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public static partial class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
    }

    public sealed partial class LaunchingEventArgs : EventArgs { }
    public sealed partial class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }
    public sealed partial class DeactivatedEventArgs : EventArgs { }
    public sealed partial class ClosingEventArgs : EventArgs { }

    public sealed partial class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>Kept across a deactivation (tombstoning).</summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Lifetime events fire only when these internal methods are called; the real service
        /// raises them itself as the phone launches, activates, deactivates or closes the app.
        /// </summary>
        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseActivated(bool preserved) { if (Activated != null) Activated(this, new ActivatedEventArgs { IsApplicationInstancePreserved = preserved }); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }
}
