/*
 * Signs in with an SDO account and sends the app on according to the reply. Login checks the name
 * and the password with Checker and sends loginSdoUser with auto-login set. on_login then branches
 * on the response code. With 104 the account must first be activated, so the sn and snKey ticket
 * goes to ActiveAccount together with the typed name and password. With 100 the user is signed in:
 * the data goes into the session and check_version decides whether to ask checkVersion before
 * opening Index. The name and password saved in cookies after a successful reply fill the boxes on
 * the next first load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace ZALDATIA.Pages.LoginAndRegister
{
    /// <summary>
    /// Signs in with an SDO account, as SinaLogin does with a Sina one. SDO accounts are the site's own
    /// ("site": the login page's account box takes SDO names, and ActiveAccount activates "site" with regSdoUser).
    /// </summary>
    public partial class SndaLogin : BasePage
    {
        public SndaLogin()
        {
            // The named controls exist only after InitializeComponent, so they are handed to
            // SetAutoSaveControlList after it.
            InitializeComponent();
            SetAutoSaveControlList(new Control[] { 
                this.pivot,this.txtUserName,this.txtPwd }
                );
        }

        //页面载入时通知
        protected override void OnPageLoad(int status, int index)
        {
            // The page has only one pivot index. Any other index, or a status other than first,
            // reactivated or back load, ends the app through app_die, which throws ExitException.
            // Reactivated and back loads leave the boxes as they are.
            if (index == 0)
            {
                if (status == STATUS_FIRST_LOAD)
                    index_0_first_load();
                else if (status != STATUS_REACTIVE_LOAD && status != STATUS_BACK_LOAD)
                    Utils.app_die();
            }
            else
            {
                Utils.app_die();
            }
        }

        //首次加载
        private void index_0_first_load()
        {
            // Only a previous site sign-in fills the boxes, so cookies saved by another login
            // type, such as Sina, are not shown here.
            if (COOKIE("login_type") == "site")
            {
                this.txtUserName.Text = COOKIE("login_name");
                this.txtPwd.Password = COOKIE("login_pass");
            }
        }

        #region 登录数据处理
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void Login()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            // Checks run in order and the first failure stops the login: its message gets the
            // field name in front and nothing is sent. The checked VAL is sent, not the raw box
            // text.
            Checker.Result checkResult = Checker.check(Checker.TYPE_SndaUserName, this.txtUserName.Text);
            if (checkResult.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("盛大通行证" + checkResult.ERR_STR);
                return;
            }
            param["name"] = checkResult.VAL;

            checkResult = Checker.check(Checker.TYPE_PASSWORD, this.txtPwd.Password);
            if (checkResult.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("密码" + checkResult.ERR_STR);
                return;
            }
            param["pwd"] = checkResult.VAL;

            //是否自动登录
            param["auto"] = "1";

            Context.ProgressBarText = "正在登录中...";
            Context.ProgressBarShow = true;
            // The button stays disabled until on_login re-enables it, so a second tap cannot send
            // another login while one is pending.
            this.btnLogin.IsEnabled = false;
            WebApi.Instance.loginSdoUser(param, on_login);
        }

        private void on_login(Dictionary<string, object> param)
        {
            // These reset on every reply, success or failure, so a failed login can be tried again
            // at once.
            Context.ProgressBarShow = false;
            this.btnLogin.IsEnabled = true;
            string response = param["response"] as string;
            if (response == "104")
            {
                COOKIE("login_type", "site");
                COOKIE("login_name", this.txtUserName.Text);
                COOKIE("login_pass", this.txtPwd.Password);
                SESSION("clear_index_login_data", "1");
                Dictionary<string, object> data = param["data"] as Dictionary<string, object>;

                Dictionary<string, object> dict = new Dictionary<string, object>();
                // The ticket comes from the reply data, and the name and password come from the
                // boxes. build_query_string URL-encodes each of them into the ActiveAccount
                // address.
                dict["sn"] = data["sn"];
                dict["snKey"] = data["snKey"];
                dict["ptid"] = this.txtUserName.Text;
                dict["ptpwd"] = this.txtPwd.Password;
                dict["type"] = "site";

                NavigateTo("/page/LoginAndRegister/ActiveAccount.xaml?" + Utils.build_query_string(dict));
            }
            else if (response == "100")
            {
                COOKIE("login_type", "site");
                COOKIE("login_name", this.txtUserName.Text);
                COOKIE("login_pass", this.txtPwd.Password);
                string userId = (param["data"] as Dictionary<string, object>)["userID"] as string;
                // The per-user flag becomes "1" unless it is already "0". An unseen user reads ""
                // and becomes "1", "1" stays "1", and "0" stays "0".
                if (COOKIE(userId) != "0")
                {
                    //显示过后修改显示标志
                    COOKIE(userId, "1");
                }
                SESSION("clear_index_login_data", "1");
                // check_version reads sessID and autoID from this session entry, so it must be
                // stored before that call.
                SESSION("User", param["data"]);

                check_version();
            }
            else
            {
                CheckLoadedData(param);
            }
        }

        /// <summary>
        /// 检查版本相关
        /// </summary>
        private void check_version()
        {
            // A missing or non-numeric cookie gives 0, which always forces a check.
            int lastCheckTime = Utils.intval(COOKIE("last_check_version_time"));
            int currentTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.Now);

            // The check is skipped only when the last check lies within the past 86400 seconds.
            // Example with now 1000000: a last check at 950000 is skipped, 900000 is checked
            // because it is 100000 seconds ago, and 1100000 is checked because it lies in the
            // future.
            if (lastCheckTime != 0 &&
                lastCheckTime <= currentTimeStamp &&
                lastCheckTime >= currentTimeStamp - 24 * 60 * 60)
            {
                //直接登录成功
                this.succ("24小时之内检查过了，不需要检查了");
                return;
            }

            Dictionary<string, object> param = new Dictionary<string, object>();
            param["sessID"] = (SESSION("User") as Dictionary<string, object>)["sessID"];
            param["autoID"] = (SESSION("User") as Dictionary<string, object>)["autoID"];

            Context.ProgressBarText = "正在检查版本...";
            WebApi.Instance.checkVersion(param, on_checkversion);
        }

        private void succ(string comment)
        {
            NavigateTo("/page/Main/Index.xaml");
        }

        private void on_checkversion(Dictionary<string, object> param)
        {
            Context.ProgressBarShow = false;

            // Only 100 records the check time, so after a 201 the version is asked again at the
            // next login. A 201 shows its message and still opens Index. A 202 or any other code
            // shows the message and stays on this page.
            if (param["response"] as string == "100")
            {
                COOKIE("last_check_version_time", Utils.ConvertToUnixTimestamp(DateTime.Now).ToString());
                this.succ("正常登录");
            }
            else if (param["response"] as string == "201")
            {
                ShowMsg(param["message"] as string);
                this.succ("有新版本");
            }
            else if (param["response"] as string == "202")
            {
                ShowMsg(param["message"] as string);
            }
            else
            {
                ShowMsg(param["message"] as string);
            }
        }
        #endregion

        #region 各输入框联动
        private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled only when both the name and the password are non-empty at the
            // moment the name changes.
            if (this.txtPwd.Password != string.Empty && this.txtUserName.Text != string.Empty)
            {
                this.btnLogin.IsEnabled = true;
            }
            else
            {
                this.btnLogin.IsEnabled = false;
            }
        }
        #endregion
    }
}
