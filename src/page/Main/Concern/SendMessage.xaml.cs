/*
 * Message page. The pivot title comes from the "userName" value. The first application bar button,
 * enabled only while txtContent has text, sends the text to the "userID" receiver through
 * WebApi.Instance.sendMsg, with a progress bar shown until on_sendMsg runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Device.Location;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace ZALDATIA.Pages.Main.Place
{
    public partial class SendMessage : BasePage
    {
        
        public SendMessage()
        {
            InitializeComponent();
            SetAutoSaveControlList(txtContent);
        }

        protected override void  OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            pivot.Title = GET("userName");
        }

        #region 事件函数
        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            SendMsg();
        }

        private void SendMsg()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["recvID"] = GET("userID");
            param["content"] = txtContent.Text;
            ShowProgressBar("正在发送消息...");
            WebApi.Instance.sendMsg(param, on_sendMsg);
        }

        /// <summary>
        /// The progress bar closes whether or not CheckLoadedData accepts the result. On success
        /// the result is kept in SESSION under SendUserMsgSuccess and the page goes back.
        /// </summary>
        private void on_sendMsg(Dictionary<string, object> param)
        {
            if (this.CheckLoadedData(param))
            {
                SESSION("SendUserMsgSuccess", param);
                this.NavigationService.GoBack();
            }

            CloseProgressBar();
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            
        }

        #endregion

        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplicationBarIconButton button = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // As on the feedback page, an empty message leaves the send button disabled.
            if (this.txtContent.Text != string.Empty)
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
