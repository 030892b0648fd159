/*
 * Lets the user bind an account for a sync site named by the navigation parameter, whose "chname"
 * and "site" entries drive the header and the request. Save sends the name and password through
 * WebApi.bindSyncSite behind a progress bar. On a successful reply the page writes "isBind" into
 * that same parameter dictionary, stores the reply's data in the session and navigates back. The
 * first application bar button is enabled only while both inputs are non-empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ZALDATIA.Pages.Main.Place
{
    public partial class BindPage : BasePage
    {
        public BindPage()
        {
            InitializeComponent();
            SetAutoSaveControlList(new object[] { txtPwd, txtUserName });
        }

        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);
            // The navigation parameter must be a dictionary holding a "chname" entry.
            pitem.Header = "绑定" + ((Dictionary<string, object>)this.NavigationContext.Param)["chname"];
        }

        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // site, name and pwd are exactly the keys bindSyncSite requires, so its presence check
            // passes.
            param["site"] = ((Dictionary<string, object>)this.NavigationContext.Param)["site"];
            param["name"] = txtUserName.Text;
            param["pwd"] = txtPwd.Password;
            ShowProgressBar("正在绑定...");
            // on_bindSyncSite belongs to this page, so WebApi runs it on this page's dispatcher
            // and drops it if the page counter changes first.
            WebApi.Instance.bindSyncSite(param, this.on_bindSyncSite);
        }

        void on_bindSyncSite(Dictionary<string, object> param)
        {
            // The progress bar is closed before the reply is checked, so it also disappears when
            // CheckLoadedData rejects the reply.
            CloseProgressBar();
            if (CheckLoadedData(param))
            {
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;
                ((Dictionary<string, object>)this.NavigationContext.Param)["isBind"] = "1";
                SESSION("User", SESSION("User"));
                SESSION("BindSiteSuccessData", data);
                // isBind was written into the same dictionary object that arrived as the
                // navigation parameter, so any holder of that object sees "1" after going back.
                this.NavigationService.GoBack();  //绑定成功后退出
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both change handlers apply the same rule because either field may be edited last.
            // For example, name "a" with an empty password disables the button.
            ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            if (txtUserName.Text != string.Empty && txtPwd.Password != string.Empty)
            {
                btn.IsEnabled = true;
            }
            else
            {
                btn.IsEnabled = false;
            }
        }

        private void txtPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            if (txtUserName.Text != string.Empty && txtPwd.Password != string.Empty)
            {
                btn.IsEnabled = true;
            }
            else
            {
                btn.IsEnabled = false;
            }
        }
    }
}
