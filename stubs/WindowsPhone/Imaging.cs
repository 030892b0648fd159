// Stand-in for Silverlight's System.Windows.Media.Imaging and Microsoft.Phone.PictureDecoder; pictures are SkiaSharp bitmaps.
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public abstract partial class BitmapSource : ImageSource
    {
        /// <summary>The decoded picture (null until a source is set).</summary>
        internal SKBitmap Bitmap;

        public int PixelWidth { get { return Bitmap == null ? 0 : Bitmap.Width; } }
        public int PixelHeight { get { return Bitmap == null ? 0 : Bitmap.Height; } }

        public void SetSource(Stream streamSource)
        {
            Bitmap = SKBitmap.Decode(streamSource);
            if (Bitmap == null) throw new Exception("The image could not be decoded.");
        }
    }

    public sealed partial class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        Uri uriSource;

        /// <summary>Setting it loads the picture: a web address is downloaded, any other is the app's resource.</summary>
        public Uri UriSource
        {
            get { return uriSource; }
            set { uriSource = value; if (value != null) Load(value); }
        }

        // the outcome is raised later on the UI thread, as the phone does
        void Load(Uri uri)
        {
            var ui = Dispatcher;
            if (uri.IsAbsoluteUri && uri.Scheme.StartsWith("http"))
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    byte[] data = null;
                    Exception error = null;
                    try { using (var client = new System.Net.Http.HttpClient()) data = await client.GetByteArrayAsync(uri); }
                    catch (Exception e) { error = e; }
                    ui.BeginInvoke(() => Opened(data == null ? null : new MemoryStream(data), error));
                });
                return;
            }
            var info = Application.GetResourceStream(uri);
            ui.BeginInvoke(() => Opened(info == null ? null : info.Stream, null));
        }

        void Opened(Stream stream, Exception error)
        {
            if (stream != null)
                try { SetSource(stream); }
                catch (Exception e) { error = e; }
            if (Bitmap == null)
            {
                if (ImageFailed != null) ImageFailed(this, new ExceptionRoutedEventArgs(error ?? new Exception("AG_E_NETWORK_ERROR")) { OriginalSource = this });
                return;
            }
            // Only one DownloadProgress is raised here, with Progress 100 and after the picture
            // has decoded, whereas Silverlight raises it repeatedly while a download is under way.
            if (DownloadProgress != null) DownloadProgress(this, new DownloadProgressEventArgs(100));
            if (ImageOpened != null) ImageOpened(this, new RoutedEventArgs { OriginalSource = this });
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public sealed partial class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; private set; }
    }

    public sealed partial class WriteableBitmap : BitmapSource
    {
        internal WriteableBitmap(SKBitmap bitmap) { Bitmap = bitmap; }

        /// <summary>Draws the element's picture (an Image's source, after its Stretch and Clip) through transform.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            // Unlike Silverlight, which renders the element with all of its visual subtree, this
            // stub draws only an Image's own picture. Any other element gives a transparent bitmap
            // of the element's size.
            var image = element as Image;
            var source = image == null ? null : image.Source as BitmapSource;
            SKBitmap picture = source == null ? null : source.Bitmap;
            var fe = element as FrameworkElement;
            double w = fe == null ? 0 : fe.ActualWidth, h = fe == null ? 0 : fe.ActualHeight;
            if (w <= 0) w = fe != null && !double.IsNaN(fe.Width) ? fe.Width : (picture == null ? 0 : picture.Width);
            if (h <= 0) h = fe != null && !double.IsNaN(fe.Height) ? fe.Height : (picture == null ? 0 : picture.Height);
            Bitmap = new SKBitmap(Math.Max(1, (int)Math.Round(w)), Math.Max(1, (int)Math.Round(h)));
            using (var canvas = new SKCanvas(Bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                // Only a CompositeTransform takes effect here; any other kind of Transform is
                // ignored, although Silverlight applies every kind.
                var ct = transform as CompositeTransform;
                if (ct != null)
                {
                    var m = ct.Matrix();
                    canvas.SetMatrix(new SKMatrix((float)m[0], (float)m[2], (float)m[4], (float)m[1], (float)m[3], (float)m[5], 0, 0, 1));
                }
                var clip = element.Clip as RectangleGeometry;
                if (clip != null) canvas.ClipRect(SKRect.Create((float)clip.Rect.X, (float)clip.Rect.Y, (float)clip.Rect.Width, (float)clip.Rect.Height));
                if (picture != null) canvas.DrawBitmap(picture, Place(picture, image.Stretch, w, h));
            }
        }

        static SKRect Place(SKBitmap picture, Stretch stretch, double w, double h)
        {
            if (stretch == Stretch.None) return SKRect.Create(picture.Width, picture.Height);
            if (stretch == Stretch.Fill) return SKRect.Create((float)w, (float)h);
            double sx = w / picture.Width, sy = h / picture.Height;
            double s = stretch == Stretch.Uniform ? Math.Min(sx, sy) : Math.Max(sx, sy);
            double pw = picture.Width * s, ph = picture.Height * s;
            return SKRect.Create((float)((w - pw) / 2), (float)((h - ph) / 2), (float)pw, (float)ph);
        }
    }

    public static partial class Extensions
    {
        /// <summary>Encodes the bitmap, scaled to the target size, as a JPEG of the given quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var scaled = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
            using (var data = scaled.Encode(SKEncodedImageFormat.Jpeg, quality))
                data.SaveTo(targetStream);
        }
    }
}

namespace Microsoft.Phone
{
    public static partial class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var bitmap = SKBitmap.Decode(source);
            if (bitmap == null) throw new Exception("The image could not be decoded.");
            return new WriteableBitmap(bitmap);
        }
    }
}
