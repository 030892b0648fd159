/*
 * Lets the user pick or take a photo for a place, add a description and upload it. The page stays
 * hidden while the photo chooser is open. A chosen photo is decoded into bitmap and shown, and a
 * cancelled choice goes back. Save sends the bitmap as a JPEG with poiID and the text. A
 * successful upload leaves the returned data in the session under UploadPhotoSuccessData and
 * returns to the place page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class WritePhotoDescription : BasePage
    {
        /// <summary>
        /// Null until a photo is chosen. The reactivated load and the upload both depend on it.
        /// </summary>
        private WriteableBitmap bitmap = null;

        public WritePhotoDescription()
        {
            InitializeComponent();
            // Hidden so that only the chooser is seen until a photo is decoded and the page is
            // made visible.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void OnPageLoad(int status, int index)
        {
            // The title is taken from the query string on every load, not only the first.
            pivot.Title = GET("poiName");
            if (status == STATUS_FIRST_LOAD)
            {
                this.ShowPhotoChooserTask();
            }
            else if (status == STATUS_REACTIVE_LOAD)
            {
                // A reactivated page that holds no photo has nothing to send, so it returns to the
                // place.
                if (this.bitmap == null)
                {
                    this.NavigationService.GoBack();
                }
            }
        }

        private void ShowPhotoChooserTask()
        {
            PhotoChooserTask photoChooserTask = new PhotoChooserTask();
            photoChooserTask.ShowCamera = true;
            // The handler is attached before Show so that the result is not missed.
            photoChooserTask.Completed += photoChooserTask_Completed;
            photoChooserTask.Show();
        }

        void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                this.bitmap = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
                this.img.Source = this.bitmap;
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // No photo: back to the place, nothing is sent.
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.NavigationService.GoBack();
                });
            }
        }

        /// <summary>
        /// 上传照片
        /// </summary>
        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            Focus();
            // The upload button stays disabled until the reply arrives, so the photo cannot be
            // sent twice.
            var AppBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            AppBarBtn.IsEnabled = false;
            // The photo is sent as a JPEG at its own size.
            MemoryStream stream = new MemoryStream();
            // Encodes at the bitmap's own width and height, with orientation 0 and quality 100.
            this.bitmap.SaveJpeg(stream, this.bitmap.PixelWidth, this.bitmap.PixelHeight, 0, 100);
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["poiID"] = GET("poiID");
            param["content"] = txtDescription.Text;
            ShowProgressBar("正在上传照片...");
            WebApi.Instance.uploadPhoto(param, on_uploadPhoto, stream.ToArray());
        }

        /// <summary>
        /// 上传照片回调
        /// </summary>
        private void on_uploadPhoto(Dictionary<string, object> param)
        {
            var AppBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // Re-enabled on every reply, so a failed upload can be sent again.
            AppBarBtn.IsEnabled = true;
            CloseProgressBar();
            // The returned data reaches the place page through the session.
            if (CheckLoadedData(param))
            {
                SESSION("UploadPhotoSuccessData", param["data"] as Dictionary<string, object>);
                NavigationService.GoBack();
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
