// Stand-in for the phone's device services (MessageBox, Microsoft.Phone.Tasks, System.Device.Location, Microsoft.Phone.Info).
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows
{
    /// <summary>
    /// Unlike the phone's MessageBox, which shows a system dialog itself, this stub throws
    /// InvalidOperationException until the device has set Handler, and the answer is whatever
    /// Handler returns.
    /// </summary>
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static partial class MessageBox
    {
        /// <summary>Shows the box and returns the person's answer (the device sets it).</summary>
        internal static Func<string, string, MessageBoxButton, MessageBoxResult> Handler;

        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            if (Handler == null) throw new InvalidOperationException("No device to show the message box.");
            return Handler(messageBoxText, caption, button);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public partial class TaskEventArgs : EventArgs
    {
        public TaskEventArgs() { }
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }
        public TaskResult TaskResult { get; set; }
    }

    public partial class PhotoResult : TaskEventArgs
    {
        public PhotoResult() { }
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }
        public Stream ChosenPhoto { get; internal set; }
    }

    /// <summary>Hands each launcher or chooser that is shown to the device.</summary>
    internal static class Launcher
    {
        internal static Action<object> Show;
        internal static void Shown(object task) { if (Show != null) Show(task); }
    }

    public abstract partial class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;
        /// <summary>
        /// Unlike the phone, which opens the chooser and raises Completed when the person returns,
        /// this stub only passes the chooser to Launcher; Completed is raised here only through
        /// RaiseCompleted.
        /// </summary>
        public virtual void Show() { Launcher.Shown(this); }
        internal void RaiseCompleted(TTaskEventArgs e) { if (Completed != null) Completed(this, e); }
    }

    public sealed partial class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public bool ShowCamera { get; set; }
    }

    public sealed partial class PhoneCallTask
    {
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public void Show() { Launcher.Shown(this); }
    }
}

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public partial class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();
        public GeoCoordinate() { Latitude = double.NaN; Longitude = double.NaN; }
        /// <summary>
        /// No range check here, unlike System.Device.Location, whose constructor throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsUnknown { get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); } }
    }

    public partial class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public partial class GeoCoordinateWatcher : IDisposable
    {
        /// <summary>Where the device is (NaN until it has a fix) and whether the app may know (the device sets both).</summary>
        internal static GeoCoordinate DeviceLocation = GeoCoordinate.Unknown;
        internal static GeoPositionPermission DevicePermission = GeoPositionPermission.Granted;

        bool started;

        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default) { }
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        public double MovementThreshold { get; set; }
        public GeoPositionPermission Permission { get { return DevicePermission; } }

        public GeoPosition<GeoCoordinate> Position
        {
            get
            {
                var at = started && DevicePermission != GeoPositionPermission.Denied ? DeviceLocation : GeoCoordinate.Unknown;
                return new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, at);
            }
        }

        public void Start() { started = true; }
        public void Stop() { started = false; }
        public void Dispose() { Stop(); }
    }
}

namespace Microsoft.Phone.Info
{
    public static partial class DeviceExtendedProperties
    {
        /// <summary>The device's properties by name (DeviceUniqueId is a byte[]); the device fills it.</summary>
        internal static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static object GetValue(string propertyName) { return Values[propertyName]; }
    }
}
