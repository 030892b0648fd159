/*
 * Drives the sign-in and sign-up pivot: tab 0 signs in a site user and tab 1 registers one, and
 * both check their input with Checker before calling WebApi. A sign-in or registration that
 * succeeds saves the credentials as cookies and stores the returned user in the session. It then
 * runs a version check at most once a day before opening the main page. A sign-in answered with
 * "104" goes to ActiveAccount with the server's sn and snKey in the query string. While a request
 * is out, the progress bar shows and the button stays disabled until the callback that ends the
 * request restores them.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
#endregion

namespace ZALDATIA.Pages {
    public partial class Index : BasePage {
        /// <summary>
        /// The pivot, both radio buttons and the two password boxes are in the auto-save list along
        /// with the text boxes.
        /// </summary>
        public Index() {
            InitializeComponent();
            //保存页面的临时数据
            SetAutoSaveControlList(
                pivot,
                txtLoginEmail,
                txtLoginPwd,
                txtRegisterEmail,
                txtRegisterNickname,
                txtRegisterPwd,
                sex,
                sex2
                );
        }

        /// <summary>
        /// Back on this page never navigates back: the navigation is cancelled and Utils.Exit
        /// throws ExitException, which ends the app.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e) {
            e.Cancel = true;
            base.OnBackKeyPress(e);
            Utils.Exit();
        }

        /// <summary>
        /// Dispatches on the pivot tab and the load status. Any tab other than 0 or 1, or any
        /// status other than the three known ones, ends the app through app_die. The register
        /// border is visible only on tab 1.
        /// </summary>
        protected override void OnPageLoad(int status, int index)
        {
            if (index == 0)
            {
                borderRegister.Visibility = System.Windows.Visibility.Collapsed;
                if(status == STATUS_FIRST_LOAD){
                    index_0_first_load();
                } else if(status == STATUS_REACTIVE_LOAD){
                    index_0_reactive_load();
                } else if(status == STATUS_BACK_LOAD){
                    index_0_back_load();
                } else {
                    Utils.app_die();
                }
            }
            else if (index == 1)
            {
                borderRegister.Visibility = System.Windows.Visibility.Visible;
                if(status == STATUS_FIRST_LOAD){
                    index_1_first_load();
                } else if(status == STATUS_REACTIVE_LOAD){
                    index_1_reactive_load();
                } else if(status == STATUS_BACK_LOAD){
                    index_1_back_load();
                } else {
                    Utils.app_die();
                }
            }
            else
            {
                Utils.app_die();
            }
        }
        /// <summary>
        /// Fills the login fields from the cookies only when the last login was a site login. A
        /// query of isLogout=1 stops here, so a user who has just signed out is not signed straight
        /// back in. Otherwise a user already in the session goes to the main page with
        /// isAutoLogin=1.
        /// </summary>
        private void index_0_first_load()
        {
            String isLogout = GET("isLogout") as String;
            if (COOKIE("login_type") == "site")
            {
                this.txtLoginEmail.Text = COOKIE("login_name");
                this.txtLoginPwd.Password = COOKIE("login_pass");
            }
            if (isLogout != null && isLogout == "1") {
                return;
            }
            if (SESSION("User") != null) {
                NavigateTo("/page/Main/Index.xaml?isAutoLogin=1");
            }

        }
        private void index_0_reactive_load()
        {
        }
        private void index_0_back_load()
        {
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            login();
        }

        /// <summary>
        /// Each field is checked in turn, and the first failure shows its label plus Checker's
        /// error text and sends nothing. The checked values, not the raw text, go into the request,
        /// with auto fixed at "1". The button stays disabled until on_login runs.
        /// </summary>
        private void login()
        {
            System.Collections.Generic.Dictionary<string, object> requestParam = new System.Collections.Generic.Dictionary<string, object>();
            Checker.Result ret = Checker.check(Checker.TYPE_SndaUserName, this.txtLoginEmail.Text);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("邮箱" + ret.ERR_STR);
                return;
            }
            requestParam["name"] = ret.VAL;
            ret = Checker.check(Checker.TYPE_PASSWORD, this.txtLoginPwd.Password);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("密码" + ret.ERR_STR);
                return;
            }
            requestParam["pwd"] = ret.VAL;
            requestParam["auto"] = "1";
            ShowProgressBar("正在登录中...");
            this.btnLogin.IsEnabled = false;
            WebApi.Instance.loginSiteUserMagic2(requestParam, on_login);
        }
        /// <summary>
        /// The response code picks the branch: "104" leads to activation, "100" is a signed-in
        /// user, "143" is a wrong email or password, and "1" is a timeout that may be retried.
        /// Anything else goes to CheckLoadedData.
        /// </summary>
        private void on_login(System.Collections.Generic.Dictionary<string, object> param)
        {
            CloseProgressBar();
            this.btnLogin.IsEnabled = true;
            String res = param["response"] as String;
            // The credentials are saved before activation, so index_0_first_load fills the login
            // fields next time. The typed email and password go on to ActiveAccount as ptid and
            // ptpwd, URL-encoded by build_query_string.
            if (res == "104")
            {
                COOKIE("login_type", "site");
                COOKIE("login_name", this.txtLoginEmail.Text);
                COOKIE("login_pass", this.txtLoginPwd.Password);
                SESSION("clear_index_login_data", "1");
                Dictionary<string, object> data = param["data"] as Dictionary<String, Object>;
                Dictionary<string, object> activeParam = new Dictionary<string, object>();
                activeParam["sn"] = data["sn"];
                activeParam["snKey"] = data["snKey"];
                activeParam["ptid"] = this.txtLoginEmail.Text;
                activeParam["ptpwd"] = this.txtLoginPwd.Password;
                activeParam["type"] = "site";
                NavigateTo("/page/LoginAndRegister/ActiveAccount.xaml?" + Utils.build_query_string(activeParam)); 
                return;
            }
            if (res == "100")
            {
                COOKIE("login_type", "site");
                COOKIE("login_name", this.txtLoginEmail.Text);
                COOKIE("login_pass", this.txtLoginPwd.Password);
                String uid = ((param["data"] as Dictionary<String, Object>)["userID"] as String);
                // The cookie named by the user id becomes "1" unless it already holds "0", which
                // is kept. A missing cookie reads as "" and is therefore set to "1".
                if (COOKIE(uid) != "0")
                {
                    COOKIE(uid, "1");
                }
                SESSION("clear_index_login_data", "1");
                // User must be in the session before check_version, which reads its sessID and
                // autoID.
                SESSION("User", param["data"]);
                check_version();
            }
            else if (res == "143")
            {
                MessageBox.Show("邮箱或密码输入有误，请重新输入！", "提示", MessageBoxButton.OK);
            }
            else if (res == "1")
            {
                // Retrying calls login again, which re-reads and re-checks the fields as they are
                // at that moment.
                if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    login();
                }
            }
            else {
                CheckLoadedData(param);
            }
        }
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateTo("/page/LoginAndRegister/SndaLogin.xaml");
        }
        private void HyperlinkButton_Click2(object sender, RoutedEventArgs e)
        {
            NavigateTo("/page/LoginAndRegister/SinaLogin.xaml?reset=1");
        }
        /// <summary>
        /// 
        /// 注册
        /// 
        /// </summary>
        
        private void index_1_first_load()
        {
        }
        private void index_1_reactive_load()
        {

        }
        private void index_1_back_load()
        {
        }
        private void btnRegiester_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        /// <summary>
        /// Same checks as login plus the nickname. Sex is "1" when the first radio button is
        /// checked and "0" otherwise.
        /// </summary>
        private void Register()
        {
            System.Collections.Generic.Dictionary<string, object> requestParam = new System.Collections.Generic.Dictionary<string, object>();
            Checker.Result ret = Checker.check(Checker.TYPE_SndaUserName, this.txtRegisterEmail.Text);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("邮箱" + ret.ERR_STR);
                return;
            }
            requestParam["name"] = ret.VAL;
            ret = Checker.check(Checker.TYPE_PASSWORD, this.txtRegisterPwd.Password);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("密码" + ret.ERR_STR);
                return;
            }
            requestParam["pwd"] = ret.VAL;
            ret = Checker.check(Checker.TYPE_NICKNAME, this.txtRegisterNickname.Text);
            if (ret.ERR_CODE != Checker.RET_OK)
            {
                ShowMsg("昵称" + ret.ERR_STR);
                return;
            }
            requestParam["nickName"] = ret.VAL;
            requestParam["sex"] = this.sex.IsChecked.Value ? "1" : "0";
            requestParam["auto"] = "1";
            this.btnRegiester.IsEnabled = false;
            ShowProgressBar("正在注册中...");
            WebApi.Instance.regSiteUser(requestParam, on_register);
        }

        /// <summary>
        /// Unlike on_login, this does not close the progress bar first. A retry leaves the bar and
        /// the disabled button as Register sets them again, and on success check_version takes them
        /// over.
        /// </summary>
        private void on_register(System.Collections.Generic.Dictionary<string, object> param)
        {
            String res = param["response"] as String;
            if (res == "1")
            {
                if (MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Register();
                } else
                {
                    CloseProgressBar();
                    this.btnRegiester.IsEnabled = true;
                    return;
                }
            } else if (CheckLoadedData(param)) {
                SESSION("User", param["data"]);
                COOKIE("login_type", "site");
                COOKIE("login_name", this.txtRegisterEmail.Text);
                COOKIE("login_pass", this.txtRegisterPwd.Password);
                String uid = ((param["data"] as Dictionary<String, Object>)["userID"] as String);
                if (COOKIE(uid) != "0")
                {
                    COOKIE(uid, "1");
                }
                this.txtLoginEmail.Text = this.txtRegisterEmail.Text;
                this.txtLoginPwd.Password = this.txtRegisterPwd.Password;
                check_version();

            } else {
                CloseProgressBar();
                this.btnRegiester.IsEnabled = true; 
            }
        }

        /// <summary>
        /// Runs the version check when no time is stored (intval gives 0 for the empty cookie),
        /// when the stored time is after now, or when it is more than 86400 seconds old. Example:
        /// stored 1000 and now 90000 gives 1000 &lt; 90000 - 86400 = 3600, so it checks. Stored
        /// 5000 is not older than a day, so it goes straight to the main page.
        /// </summary>
        private void check_version()
        {
            int last_check_version_time = Utils.intval(COOKIE("last_check_version_time"));
            int current_time = Utils.ConvertToUnixTimestamp(System.DateTime.Now);
            if (last_check_version_time == 0 || last_check_version_time > current_time || last_check_version_time < current_time - 86400)
            {
                System.Collections.Generic.Dictionary<string, object> checkVersionParam = new System.Collections.Generic.Dictionary<string, object>();
                checkVersionParam["sessID"] = (SESSION("User") as System.Collections.Generic.Dictionary<string, object>)["sessID"];
                checkVersionParam["autoID"] = (SESSION("User") as System.Collections.Generic.Dictionary<string, object>)["autoID"];
                ShowProgressBar("正在检查版本...");
                WebApi.Instance.checkVersion(checkVersionParam, on_checkversion);
            }else{
                CloseProgressBar();
                succ("24小时之内检查过了，不需要检查了");
            }
        }
        /// <summary>
        /// Both buttons are re-enabled because either sign-in or registration may have led here.
        /// Only "100" stores the check time, so any other answer checks again next time. "201"
        /// shows the message and still opens the main page, while "202" and unknown codes show it
        /// and stay.
        /// </summary>
        private void on_checkversion(System.Collections.Generic.Dictionary<string, object> param)
        {
            CloseProgressBar();
            this.btnLogin.IsEnabled = true;
            this.btnRegiester.IsEnabled = true;
            String res = param["response"] as String;
            if (res == "100")
            {
                COOKIE("last_check_version_time", Utils.ConvertToUnixTimestamp(System.DateTime.Now).ToString());
                succ("正常登录");
                return;
            }
            else if (res == "201")
            {
                ShowMsg(param["message"] as String);
                succ("有新版本");
            }
            else if (res == "202")
            {
                ShowMsg(param["message"] as String);
                return;
            }
            else
            {
                ShowMsg(param["message"] as String);
            }
        }
        /// <summary>
        /// Opens the main page without the isAutoLogin flag that index_0_first_load adds.
        /// </summary>
        private void succ(String comment)
        {
            NavigateTo("/page/Main/Index.xaml");
        }

        private void HyperlinkButton_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The register button is enabled only while email, password and nickname are all
        /// non-empty.
        /// </summary>
        private void txtRegisterEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtRegisterEmail.Text != string.Empty && this.txtRegisterPwd.Password != string.Empty && this.txtRegisterNickname.Text != string.Empty)
            {
                this.btnRegiester.IsEnabled = true;
            }
            else {
                this.btnRegiester.IsEnabled = false; 
            }
        }

        /// <summary>
        /// The login button is enabled only while both login fields are non-empty.
        /// </summary>
        private void txtLoginEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtLoginEmail.Text != string.Empty && this.txtLoginPwd.Password != string.Empty)
            {
                this.btnLogin.IsEnabled = true;
            }
            else
            {
                this.btnLogin.IsEnabled = false;
            }
        }

        private void ChangeBtnState(bool isEnable)
        { 
        }
    }
}
