/*
 * Lets the user pick or take a photo, position it, crop it to 250 by 250 pixels and upload it as a
 * JPEG head image. The first page load opens the photo chooser. A chosen photo's stream is decoded
 * into the img element after a short timer, and then the page becomes visible. Pinch, drag and
 * double-tap gestures all change the shared transform. btnOK renders the area under grid through
 * that transform, encodes it and sends the bytes to WebApi. on_uploadUserIco then stores the reply
 * in the session and navigates back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;

namespace ZALDATIA.page.Main.My
{
    public partial class ChangeHeadPhoto : BasePage
    {
        /// <summary>
        /// Set when the chooser is shown, so the Completed handler can measure how long the chooser
        /// was open.
        /// </summary>
        private DateTime task_time;
        /// <summary>
        /// Holds the chosen photo until the timer decodes it. If it is still null when the page is
        /// reactivated, no photo was chosen and the page navigates back.
        /// </summary>
        private Stream imgStream = null;
        private DispatcherTimer decodeTimer = null;
        /// <summary>
        /// Both are captured at pinch start, so each delta scales from the starting value rather
        /// than compounding. For example, a start scale of 2 with DistanceRatio 1.5 gives 3.
        /// </summary>
        private double initialAngle;
        private double initialScale;

        public ChangeHeadPhoto()
        {
            InitializeComponent();
            // Kept hidden until a photo is chosen; the Completed handler makes the page visible.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }


        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            if (status == STATUS_FIRST_LOAD)
            {
                this.ShowPhotoChooserTask();
            }
            else if (status == STATUS_REACTIVE_LOAD)
            {
                // A reactivated page with no stored stream has nothing to crop, so it leaves.
                if (this.imgStream == null)
                {
                    this.NavigationService.GoBack();
                }
            }
        }


        private void ShowPhotoChooserTask()
        {
            task_time = DateTime.Now;
            PhotoChooserTask photoChooserTask = new PhotoChooserTask();
            photoChooserTask.ShowCamera = true;
            photoChooserTask.Completed += photoChooserTask_Completed;
            photoChooserTask.Show();
        }

        void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // On a result other than OK, the page goes back only if at least 100 ms passed since
            // Show. A quicker non-OK result leaves the page where it is.
            double interval = (DateTime.Now - task_time).TotalMilliseconds;
            if (e.TaskResult == TaskResult.OK)
            {
                this.imgStream = e.ChosenPhoto;
                // Decoding is deferred 0.3 seconds through a one-shot timer instead of running
                // inside this handler.
                decodeTimer = new DispatcherTimer();
                decodeTimer.Interval = TimeSpan.FromSeconds(0.3);
                decodeTimer.Tick += decodeTimer_Tick;
                decodeTimer.Start();
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else if (interval >= 100)
            {
                // Queues the navigation on the dispatcher rather than calling it directly from the
                // handler.
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.NavigationService.GoBack();
                });
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        void decodeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping and clearing the timer makes the tick run only once.
            decodeTimer.Stop();
            decodeTimer = null;
            if (this.imgStream != null)
            {
                this.InitialImg(this.imgStream);
                this.imgStream.Close();
            }
        }

        private void InitialImg(Stream s)
        {
            WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(s);
            this.img.Source = bitmap;
        }

        private void ShowPic(Stream stream)
        {
            WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(stream);
            img.Source = bitmap;

        }

        private void OnPinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            // Centring the transform on the image makes scaling grow or shrink around its middle.
            transform.CenterX = (img.ActualWidth / 2);
            transform.CenterY = (img.ActualHeight / 2);

            initialAngle = transform.Rotation;
            // Reading only ScaleX is enough because ScaleX and ScaleY are always assigned
            // together.
            initialScale = transform.ScaleX;
            this.SetClip();
        }

        private void OnPinchDelta(object sender, PinchGestureEventArgs e)
        {
            // Scale the image
            transform.ScaleX = transform.ScaleY = initialScale * e.DistanceRatio;
        }

        private void OnPinchCompleted(object sender, PinchGestureEventArgs e)
        {

        }

        private void OnDragStarted(object sender, DragStartedGestureEventArgs e)
        {

        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // Adds each drag step to the running translation, so the image follows the finger.
            transform.TranslateX += e.HorizontalChange;
            transform.TranslateY += e.VerticalChange;
        }

        private void OnDragCompleted(object sender, DragCompletedGestureEventArgs e)
        {

        }

        private void SetClip()
        {

        }


        private void OnDoubleTap(object sender, GestureEventArgs e)
        {
            // Restores the identity transform: scale 1, no offset and no rotation.
            transform.ScaleX = transform.ScaleY = 1;
            transform.TranslateX = transform.TranslateY = 0;
            transform.Rotation = 0;
        }

        private void img_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // p is grid's origin in img's coordinates. Translating by the negated, scaled p
                // draws the region under grid at the bitmap origin; for example, p (40, 30) at
                // scale 2 gives an offset of (-80, -60).
                Point p = grid.TransformToVisual(img).Transform(new Point(0, 0));
                var w = new WriteableBitmap(img, new CompositeTransform
                {
                    TranslateX = -p.X * transform.ScaleX,
                    TranslateY = -p.Y * transform.ScaleY,
                    ScaleX = transform.ScaleX,
                    ScaleY = transform.ScaleY
                });
                // Create an Image with no stretch  


                Image croppedImage = new Image
                {
                    Width = 250,
                    Height = 250,
                    Stretch = Stretch.None,
                    Clip = new System.Windows.Media.RectangleGeometry
                    {
                        Rect = new Rect(0, 0, 250, 250)
                    }
                };

                // Set the source of 
                // the "cropped" Image as the WriteableBitmap  
                croppedImage.Source = w;
                // Rendering the clipped 250 by 250 Image produces the final cropped bitmap.
                var resized = new WriteableBitmap(croppedImage, null);
                // The button stays disabled until the upload callback re-enables it.
                this.btnOK.IsEnabled = false;
                byte[] buffer;
                Stream stream = new MemoryStream();
                // Encodes at 250 by 250 pixels with orientation 0 and quality 100.
                resized.SaveJpeg(stream, 250, 250, 0, 100);
                // Writing leaves the stream position at the end, so the code seeks back to the
                // start before reading the whole length into the buffer.
                buffer = new byte[stream.Length];
                // Read the bytes back from the JPEG stream.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
                Dictionary<string, object> param = new Dictionary<string, object>();
                ShowProgressBar("正在上传头像...");
                WebApi.Instance.uploadUserIcon(param, on_uploadUserIco, buffer);
            }
            catch (Exception ex)
            {
                // Any failure shows the message and stack trace. If it occurs after the button was
                // disabled, the button stays disabled.
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void on_uploadUserIco(Dictionary<string, object> param)
        {
            CloseProgressBar();
            // On valid data the reply is stored under "UploadUserIconSuccess" before going back.
            // The button is re-enabled either way.
            if (this.CheckLoadedData(param))
            {
                SESSION("UploadUserIconSuccess", param);
                this.NavigationService.GoBack();
            }
            this.btnOK.IsEnabled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
