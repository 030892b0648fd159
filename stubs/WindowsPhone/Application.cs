// Stand-in for Silverlight's System.Windows.Application (and System.Windows.Resources.StreamResourceInfo).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;

namespace System.Windows
{
    public partial class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        UIElement rootVisual;

        /// <summary>The element the phone shows: setting it puts it (and what is below it) in the shown tree.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                FrameworkElement.SetLive(rootVisual as FrameworkElement, false);
                rootVisual = value;
                FrameworkElement.SetLive(value as FrameworkElement, true);
            }
        }
        public IList ApplicationLifetimeObjects { get; } = new ArrayList();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            var handler = UnhandledException;
            if (handler != null) handler(this, args);
            return args.Handled;
        }

        /// <summary>The frame the phone navigates (the first PhoneApplicationFrame the app creates).</summary>
        internal Microsoft.Phone.Controls.PhoneApplicationFrame Frame;

        /// <summary>Whether the app has ended, and the exception that ended it (null when it closed normally).</summary>
        internal bool IsTerminated { get; private set; }
        internal Exception TerminatedBy { get; private set; }

        /// <summary>Ends the app: its queued work and timers are dropped.</summary>
        internal void Terminate(Exception e)
        {
            IsTerminated = true;
            TerminatedBy = e;
            System.Windows.Threading.Dispatcher.UI.Reset();
        }

        /// <summary>Builds a component from its XAML (the XAML loader sets it).</summary>
        internal static Action<object, Uri> ComponentLoader;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            if (ComponentLoader != null) ComponentLoader(component, resourceLocator);
        }

        /// <summary>"/Assembly;component/path": the resource embedded under path, else the file at path beside the app.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string s = Uri.UnescapeDataString(uriResource.OriginalString).TrimStart('/');
            string asm = null;
            int i = s.IndexOf(";component/", StringComparison.Ordinal);
            if (i >= 0) { asm = s.Substring(0, i); s = s.Substring(i + 11); }
            Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == asm);
            Stream res = a == null ? null : OpenResource(a, s);
            if (res != null) return new StreamResourceInfo(res, null);
            string path = Path.Combine(AppContext.BaseDirectory, s);
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }

        /// <summary>The resource embedded under path, matched regardless of case (as the phone's build stores them).</summary>
        internal static Stream OpenResource(Assembly assembly, string path)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Resources
{
    public partial class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
