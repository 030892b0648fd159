/*
 * Shows a place on a static map image with its name, its address and, when known, a phone number
 * that can be dialled. OnPageLoad reads every value from the dictionary passed as
 * NavigationContext.Param and starts the image download. It wires progress, success and failure
 * handlers that replace the loading panel with either the map or a failure image. Tapping the
 * number starts a PhoneCallTask with the name and number from the same dictionary.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using System.Collections.Generic;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class POIMap : BasePage
    {
        public POIMap()
        {
            InitializeComponent();
        }

        private void hyperlinkButtonCall_Click(object sender, RoutedEventArgs e)
        {
           
        }

        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            // Param must be a dictionary with lat, lng, poiName and address keys; a missing key
            // throws on the lines below.
            Dictionary<string, object> param = this.NavigationContext.Param as Dictionary<string, object>;
            // The coordinates are concatenated as given, e.g. lat 39.9 and lng 116.4 give
            // center=39.9,116.4. The zoom and size are fixed, so each request asks for one 430 by
            // 365 image.
            string url = "http://ditu.google.cn/staticmap?center=" + param["lat"] + "," + param["lng"] + "&zoom=14&size=430x365&&format=png";
            BitmapImage bm = new BitmapImage(new Uri(url, UriKind.Absolute));
            bm.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(bitmap_DownloadProgress);
            bm.ImageOpened += new EventHandler<RoutedEventArgs>(bitmap_ImageOpened);
            bm.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(bitmap_ImageFailed);
            imgMap.Source = bm;
            pivot.Title = param["poiName"];
            txtAddress.Text = param["address"].ToString();
            // A tel that is missing, null or only whitespace counts as absent and collapses
            // girdMap instead of showing a number.
            if (param.ContainsKey("tel") && param["tel"] != null && param["tel"].ToString().Trim() != "")
            {
                hyperlinkButtonCall.Text = param["tel"].ToString();
            }
            else
            {
                girdMap.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Failure and success both hide the progress panel and stop the indicator; they differ
        /// only in which image is shown.
        /// </summary>
        void bitmap_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgLoadFaild.Visibility = System.Windows.Visibility.Visible;
            stackPanelProgress.Visibility = Visibility.Collapsed;
            loadingIndicator.StopAnimation();
        }

        void bitmap_ImageOpened(object sender, RoutedEventArgs e)
        {
            imgTile.Visibility = System.Windows.Visibility.Visible;
            stackPanelProgress.Visibility = Visibility.Collapsed;
            loadingIndicator.StopAnimation();
        }

        void bitmap_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Progress is shown as a whole percentage, e.g. 42 becomes "42%".
            txtProgress.Text = String.Format("{0}%", e.Progress);
        }

        private void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
           
        }

        private void imgMap_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void hyperlinkButtonCall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Dictionary<string, object> param = this.NavigationContext.Param as Dictionary<string, object>;

            PhoneCallTask phoneCallTask = new PhoneCallTask();
            
            // Because these use as string, poiName or tel values of any other type are passed to
            // the task as null.
            phoneCallTask.DisplayName = param["poiName"] as string;
            phoneCallTask.PhoneNumber = param["tel"] as string;
            phoneCallTask.Show();
        }
    }
}
