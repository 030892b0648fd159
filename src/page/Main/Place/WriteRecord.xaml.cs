/*
 * Page for writing a text record about a place given by the poiID and poiName parameters. The text
 * is sent through WebApi.createRecord, and on success the returned data is left in the session as
 * WriteRecordSuccessData before the page goes back. The pivot and the text box are auto-saved, so
 * a draft survives a rebuild of the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class WriteRecord : BasePage
    {
        public WriteRecord()
        {
            InitializeComponent();
            SetAutoSaveControlList(new object[] { 
                pivot,
                txtRecord
            });
            txtRecord.TextChanged += new TextChangedEventHandler(txtRecord_TextChanged);
        }

        protected override void OnPageLoad(int status, int index)
        {
            pivot.Title = GET("poiName");
            // Only pivot index 0 exists here; any other index or status goes to Utils.app_die.
            if (index == 0)
            {
                if (status == STATUS_FIRST_LOAD)
                {
                    index_0_first_load();
                }
                else if (status == STATUS_REACTIVE_LOAD)
                {
                    index_0_reactive_load();
                }
                else if (status == STATUS_BACK_LOAD)
                {
                    index_0_back_load();
                }
                else { Utils.app_die(); }
            }
            else { Utils.app_die(); }
        }

        private void index_0_first_load()
        {
            // A first load starts empty, while a reactive load keeps the text
            // RestoreAutoSaveControl put back and a back load changes nothing.
            txtRecord.Text = "";
            index_0_reload_data();
        }

        private void index_0_reactive_load()
        {
            index_0_reload_data();
        }

        private void index_0_reload_data()
        {
            pivot.Title = GET("poiName");
        }

        private void index_0_back_load()
        {

        }

        /// <summary>
        /// 保存记录
        /// </summary>
        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            CreateRecord();
        }

        /// <summary>
        /// 创建记录
        /// </summary>
        private void CreateRecord()
        {
            // Focus moves to the page before sending. The first app bar button stays disabled
            // until the reply arrives, so the record cannot be sent twice at once.
            Focus();
            var AppBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            AppBarBtn.IsEnabled = false;
            //数据用dictionary表示
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["poiID"] = GET("poiID");
            param["content"] = txtRecord.Text;
            ShowProgressBar("正在上传记录...");        
            WebApi.Instance.createRecord(param, on_createRecord);
        }


        /// <summary>
        /// 创建记录回调
        /// </summary>
        /// <param name="param"></param>
        private void on_createRecord(Dictionary<string, object> param)
        {
            var AppBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            AppBarBtn.IsEnabled = true;

            string response = param["response"] as string;
            // Code "1" is a timeout. OK sends again with the bar left open; Cancel falls through,
            // so the bar closes and CheckLoadedData shows the reply's message.
            if (response == "1")                      // request time out
 	            if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) ==MessageBoxResult.OK)
                {
                    CreateRecord();
                    return;
                }
            CloseProgressBar();

            // "140" is accepted as success alongside the "100" that CheckLoadedData checks.
            if (response == "140" || CheckLoadedData(param))
            {
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                SESSION("WriteRecordSuccessData", data);
                NavigationService.GoBack();
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void txtRecord_TextChanged(object sender, TextChangedEventArgs e)
        {
            var AppBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // The first button is enabled only while there is text to send.
            if (this.txtRecord.Text != string.Empty)
                AppBarBtn.IsEnabled = true;
            else
            {
                AppBarBtn.IsEnabled = false;
            }
        }
    }
}
