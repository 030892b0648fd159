/*
 * Shows a remote photo in a child window that can be rotated, zoomed and moved by touch. Setting
 * Url starts an asynchronous download, and its completion handler decodes the result into img and
 * then stops the loading indicator. Pinch and drag handlers share a single transform: a pinch
 * rotates and scales it from values captured when the pinch starts, a drag moves it, and a double
 * tap resets it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;

namespace ZALDATIA.Pages.Main.Concern
{
    public partial class BrowserBigPhotoChildWindow : ChildWindow
    {
        public BrowserBigPhotoChildWindow()
        {
            InitializeComponent();
        }

        private string url;
        public string Url {
            // Each assignment starts its own WebClient download, so if Url is set twice, whichever
            // download finishes last sets the image.
            set {
                url = value;
                WebClient client = new WebClient();
                client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
                // UriKind.Absolute makes a relative address throw here, before any download
                // starts.
                client.OpenReadAsync(new Uri(url, UriKind.Absolute));
            }
            get {
                return url;
            }
        }
        private Stream stream;
        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e) {
            // On a failed download the previous image stays in place, but the indicator below
            // still stops.
            if(e.Error == null) {
                stream = e.Result;
                BitmapImage image = new BitmapImage();
                image.SetSource(stream);
                stream.Close();
                img.Source = image;
            }
            loadingIndicator.StopAnimation();
        }

        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
        }

        private double initialAngle;
        private double initialScale;

        /// <summary>
        /// Centring the pivot makes rotation and scaling turn around the middle of the image rather
        /// than its top-left corner.
        /// </summary>
        private void OnPinchStarted(object sender, PinchStartedGestureEventArgs e) {
            transform.CenterX = img.ActualWidth / 2;
            transform.CenterY = img.ActualHeight / 2;

            // Pinch deltas count from the start of the gesture, so the starting angle and scale
            // are kept as the base.
            initialAngle = transform.Rotation;
            initialScale = transform.ScaleX;
        }

        private void OnPinchDelta(object sender, PinchGestureEventArgs e) {
            transform.Rotation = initialAngle + e.TotalAngleDelta;
            // Sharing one factor keeps the aspect ratio; starting at scale 2 with a DistanceRatio
            // of 1.5 gives 3 on both axes.
            transform.ScaleX = transform.ScaleY = initialScale * e.DistanceRatio;
        }

        private void OnPinchCompleted(object sender, PinchGestureEventArgs e) {

        }

        private void OnDragStarted(object sender, DragStartedGestureEventArgs e) {

        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e) {
            // Drag changes are incremental, so they are added to the current offset rather than
            // assigned.
            transform.TranslateX += e.HorizontalChange;
            transform.TranslateY += e.VerticalChange;
        }

        private void OnDragCompleted(object sender, DragCompletedGestureEventArgs e) {

        }

        private void OnDoubleTap(object sender, GestureEventArgs e) {
            //复原
            transform.ScaleX = transform.ScaleY = 1;
            transform.TranslateX = transform.TranslateY = 0;
            transform.Rotation = 0;
        }

        private void img_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

    }
}
