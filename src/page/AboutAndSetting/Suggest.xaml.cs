/*
 * Feedback page. The first application bar button is enabled only while textBox1 has text, and it
 * sends that text through WebApi.Instance.feedBack. on_feedBack then either offers a retry or,
 * when CheckLoadedData accepts the result, stores it in SESSION and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace ZALDATIA.page.AboutAndSetting
{
    public partial class Suggest : BasePage
    {
        public Suggest()
        {
            InitializeComponent();
            SetAutoSaveControlList(textBox1);

        }

        #region 事件函数
        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            SendCallBack();
        }

        private void SendCallBack()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["content"] = textBox1.Text;
            WebApi.Instance.feedBack(param, on_feedBack);
           
        }

        private void on_feedBack(Dictionary<string, object> param)
        {
            // The result must contain a "response" key or the indexer throws. A value of "1"
            // brings up a retry prompt, and OK resends and returns at once.
            string response = param["response"] as string;
            if (response == "1")
            {
                if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    SendCallBack();
                    return;
                }
            }

            // Cancelling the prompt falls through to here, so that result is still checked and, if
            // accepted, saved under SendCallBackSuccess.
            if (this.CheckLoadedData(param))
            {
                SESSION("SendCallBackSuccess", param);
                this.NavigationService.GoBack();
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        #endregion

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the first application bar button enabled only while the box is non-empty, so
            // empty feedback cannot be sent from it.
            ApplicationBarIconButton button = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (this.textBox1.Text != string.Empty)
            {

                button.IsEnabled = true;
            }
            else
            {
                button.IsEnabled = false;
            }
        }
    }
}
