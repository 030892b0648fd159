/*
 * Check-in page for a place. It shows the place name passed in the navigation parameter and
 * collects a message plus privacy and sync choices. It sends them through WebApi.checkIn and, on
 * success, stores the returned data in the session and navigates back. The submit button stays
 * disabled while a request is pending, and a timeout response offers a retry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using System.Windows.Resources;


namespace ZALDATIA.Pages.Main.Place
{
    public partial class CheckIn : BasePage
    {
        public CheckIn()
        {
            InitializeComponent();



            SetAutoSaveControlList(
                this.pivot,
                this.txtContent,
                this.checkBoxPrivacy,
                this.checkBoxSync
                );
        }



        /// <summary>
        /// Only index 0 with one of the three known load statuses is valid. Anything else ends the
        /// app through Utils.app_die.
        /// </summary>
        protected override void OnPageLoad(int status, int index)
        {
            if (index == 0)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    this.index_0_first_load();
                }

                else if (status == STATUS_REACTIVE_LOAD)
                {
                    this.index_0_reactive_load();
                }

                else if (status == STATUS_BACK_LOAD)
                {
                    this.index_0_back_load();
                }

                else Utils.app_die();
            }
            else Utils.app_die();
        }

        private void index_0_first_load()
        {
            this.txtContent.Text = "";
            // A first visit starts with an empty message and both boxes checked. Later statuses
            // leave the inputs as they are.
            this.checkBoxPrivacy.IsChecked = true;
            this.checkBoxSync.IsChecked = true;

            index_0_reload_data();
        }

        private void index_0_reactive_load()
        {

            index_0_reload_data();
        }

        void index_0_reload_data()
        {
            // Param must be a dictionary that holds poiName, or this line throws.
            var param = this.NavigationContext.Param as Dictionary<string, object>;
            this.txtPoiName.Text = param["poiName"] as string;
        }

        private void index_0_back_load()
        {
        }

        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            this.Focus();
            this.CheckInMethod();
        }

        void CheckInMethod()
        {
            // Stays disabled until on_checkin re-enables it, so a pending request cannot be sent
            // twice.
            var button = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            button.IsEnabled = false;

            Dictionary<string, object> param = new Dictionary<string, object>();





            param["poiID"] = this.GET("poiID");

            // The two flags map in opposite ways: a checked privacy box sends "0", while a checked
            // sync box sends "1".
            param["privacy"] = this.checkBoxPrivacy.IsChecked == true ? "0" : "1";
            param["sync"] = this.checkBoxSync.IsChecked == true ? "1" : "0";
            param["content"] = this.txtContent.Text;

            this.ShowProgressBar("正在签到...");

            WebApi.Instance.checkIn(param, this.on_checkin);
        }

        private void on_checkin(Dictionary<string, object> param)
        {
            var button = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            button.IsEnabled = true;

            this.CloseProgressBar();

            var response = param["response"] as string;
            // A response of "1" is treated as a timeout. Choosing OK resends the form through
            // CheckInMethod, which disables the button again.
            if (response == "1")
            {
                if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.CheckInMethod();
                }
            }
            else if (this.CheckLoadedData(param))
            {
                // This runs only when CheckLoadedData accepts the result; the returned data is
                // saved under CheckInSuccessData before the page closes.
                this.SESSION("CheckInSuccessData", param["data"] as Dictionary<string, object>);
                this.NavigationService.GoBack();
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }



        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The counter always shows 140 as the limit.
            this.txtCount.Text = txtContent.Text.Length + "/" + 140;
        }

        private void checkBoxSync_Click(object sender, RoutedEventArgs e)
        {
            // Sync is forced off and disabled when privacy is unchecked at the time of this click.
            // Otherwise sync stays enabled.
            if (this.checkBoxPrivacy.IsChecked == false)
            {
                this.checkBoxSync.IsChecked = false;
                this.checkBoxSync.IsEnabled = false;
            }
            else this.checkBoxSync.IsEnabled = true;
        }
    }
}
