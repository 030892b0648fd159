/*
 * Activates an account after sign-in: sn, snKey, the login id and password arrive in the query
 * string, as the login page builds it for type "site", and the page adds a nickname and sex. The
 * request goes to regSdoUser or regSinaUser by type. On success the returned user is stored in the
 * session and a version check runs at most once a day, as on the login page. succ then opens the
 * main page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Microsoft.Phone.Controls;

using System.Device.Location;


namespace ZALDATIA.Pages.LoginAndRegister
{
    public partial class ActiveAccount : BasePage
    {
        public ActiveAccount()
        {
            InitializeComponent();
            SetAutoSaveControlList(new object[] { pivot, txtNickName, sex, sex2 });
        }

        /// <summary>
        /// Only pivot tab 0 exists here; any other tab, or an unknown status, ends the app.
        /// </summary>
        protected override void OnPageLoad(int status, int index)
        {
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
                else
                {
                    Utils.app_die();
                }
                return;
            }
            Utils.app_die();
        }

        private void index_0_first_load()
        {

        }

        private void index_0_reactive_load()
        {

        }

        private void index_0_back_load()
        {

        }


        /// <summary>
        /// The activation values are passed on from the query string unchanged; only the nickname
        /// is checked.
        /// </summary>
        private void btnActive_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<String, Object> param = new Dictionary<string, object>();
            param["sn"] = GET("sn");
            param["snKey"] = GET("snKey");
            param["ptpwd"] = GET("ptpwd");
            param["ptid"] = GET("ptid");

            Checker.Result ret;
            ret = Checker.check(Checker.TYPE_NICKNAME, txtNickName.Text);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("昵称" + ret.ERR_STR);
                return;
            }
            param["nickName"] = ret.VAL;

            // The first radio button checked sends "1", otherwise "0".
            param["sex"] = sex.IsChecked.Value ? "1" : "0";
            // auto is the number 1 here, whereas the login page sends the string "1".
            param["auto"] = 1;


            btnActive.IsEnabled = false;
            // The progress bar is driven through Context's properties rather than ShowProgressBar.
            Context.ProgressBarShow = true;
            Context.ProgressBarText = "正在激活...";
            // Only "site" and "sina" send a request; any other type leaves the button disabled and
            // the progress bar showing.
            switch(GET("type") as string)
            {
                case "site":
                    WebApi.Instance.regSdoUser(param, on_register);
                    break;
                case "sina":
                    WebApi.Instance.regSinaUser(param, on_register);
                    break;
            }
            
        }

        void on_register(Dictionary<string, Object> param)
        {
            // CheckLoadedData decides success. On failure the button and progress bar are restored
            // so the user can try again.
            if (CheckLoadedData(param))
            {
                SESSION("User", param["data"]);
                check_version();
            }
            else
            {
                btnActive.IsEnabled = true;
                Context.ProgressBarShow = false;
            }
        }


        void check_version()
        {
            int last_check_version_time = Utils.intval(COOKIE("last_check_version_time"));
            int now = Utils.ConvertToUnixTimestamp(DateTime.Now);

            // A version check runs when none is stored, when the stored time lies in the future,
            // or when it is more than 86400 seconds (one day) old.
            if (last_check_version_time == 0 ||
                last_check_version_time > now ||
                last_check_version_time < now - 60 * 60 * 24)
            {
                Dictionary<String, Object> param = new Dictionary<string, object>();
                // Needs the session user stored by on_register to hold sessID and autoID.
                param["sessID"] = (SESSION("User") as Dictionary<String, Object>)["sessID"];
                param["autoID"] = (SESSION("User") as Dictionary<String, Object>)["autoID"];

                Context.ProgressBarText = "正在检查版本...";
                WebApi.Instance.checkVersion(param, on_checkversion);
            }
            else
            {
                // No request is made on this path, so the button and bar are reset here before
                // succ navigates.
                btnActive.IsEnabled = true;
                Context.ProgressBarShow = false;
                succ("24小时之内检查过了，不需要检查了");
            }
        }
        void on_checkversion(Dictionary<string, Object> param)
        {
            btnActive.IsEnabled = true;
            Context.ProgressBarShow = false;
            // Only response "100" records the check time, so other answers cause a new check on
            // the next activation.
            if ((param["response"] as string) == "100")
            {
                COOKIE("last_check_version_time", Utils.ConvertToUnixTimestamp(DateTime.Now).ToString());
                succ("正常登录");
            }
            else if ((param["response"] as string) == "201")
            {
                ShowMsg(param["message"] as string);
                succ("有新版本");
            }
            else if ((param["response"] as string) == "202")
            {
                // Response "202" shows the message but does not navigate on.
                ShowMsg(param["message"] as string);
               
            }
            else
            {
                ShowMsg(param["message"] as string);
            }
        }
        /// <summary>
        /// Reads userID from the session user, so User must already be stored, as on_register does
        /// before check_version.
        /// </summary>
        private void succ(string comment)
        {
            string userID = (SESSION("User") as Dictionary<string, Object>)["userID"] as string;
            // The per-user cookie is set to "1" unless it already holds "0", which is kept.
            if (COOKIE(userID) != "0")
            {
                COOKIE(userID, "1");
            }
            NavigateTo("/page/Main/Index.xaml");
        }

    }
}
