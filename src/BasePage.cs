/*
 * Base for pivot pages that turns navigation and pivot switches into OnPageLoad calls tagged as a
 * first, back or reactivated load, each keyed by a logical pivot index. A per-page key/value store
 * (VAR) is written to the page State as JSON when the page is left and read back on arrival. It
 * carries both auto-saved control values and the merged navigation parameters read through GET.
 * SESSION and COOKIE wrap Utils storage, and the signed-in user is mirrored between them. A pivot
 * can be opened on a later item by rotating items to the front, so every index is mapped through
 * pivot_index_base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.Windows.Resources;
using System.IO.IsolatedStorage;

namespace ZALDATIA
{
    public class BasePage : PhoneApplicationPage
    {
        /// <summary>
        /// Passed to OnPageLoad: first load marks a pivot index seen for the first time, back load
        /// an index already loaded, and reactive load each loaded index after the page is rebuilt
        /// from saved State.
        /// </summary>
        protected const int STATUS_FIRST_LOAD = 1;
        protected const int STATUS_BACK_LOAD = 2;
        protected const int STATUS_REACTIVE_LOAD = 3;
        public NavigationContext NavigationContext { get; private set; }
        public BasePage()
        {
            AcceptGoBack = true;
            // Context and the progress bar helpers expect a DefaultDataContext here.
            DataContext = new DefaultDataContext();
            NavigationContext = new NavigationContext();
            IsFirstPage = false;
        }

        protected bool NavigateTo(NavigateUri navigateUri)
        {
            return QKApplicationFrame.Instance.Navigate(navigateUri);
        }

        private List<object> auto_save_control_list = new List<object>();
        public void SetApplicationBarButtons(params ApplicationBarIconButton[] buttons)
        {
            // Buttons are compared by reference and position. If the bar already holds the same
            // objects in the same order it is left untouched; otherwise it is cleared and refilled
            // in the given order.
            if (ApplicationBar.Buttons.Count == buttons.Length)
            {
                bool sameButtons = true;
                for (int i = ApplicationBar.Buttons.Count; i-- > 0; )
                {
                    if (ApplicationBar.Buttons[i] != buttons[i])
                    {
                        sameButtons = false;
                        break;
                    }
                }
                if (sameButtons)
                {
                    return;
                }
            }
            ApplicationBar.Buttons.Clear();
            for (int i = 0; i < buttons.Length; i++)
           {
                ApplicationBar.Buttons.Add(buttons[i]);
            }
        }

        /// <summary>
        /// Any other DataContext type leads to Utils.app_die and a null result.
        /// </summary>
        public DefaultDataContext Context { get { if (DataContext is DefaultDataContext) return DataContext as DefaultDataContext; Utils.app_die(); return null; } }
        public void SetAutoSaveControlList(params object[] control_list)
        {
            auto_save_control_list.Clear();
            // The foreach casts every element to Control, so only controls may be passed; the last
            // Pivot in the list becomes the page pivot whose selection drives
            // OnPivotSelectedIndexChanged.
            foreach (Control ctl in control_list)
            {
                auto_save_control_list.Add(ctl);
                if (ctl is Pivot)
                {
                    var pivot = ctl as Pivot;
                    this.pivot = pivot;
                    pivot.SelectionChanged += pivot_SelectionChanged;
                }
            }
        }

        public void SaveAutoSaveControl()
        {
            // Values go into the VAR store under a type prefix plus the control Name, so
            // auto-saved controls need distinct names; OnNavigatedFrom then persists the store.
            foreach (Control ctl in auto_save_control_list)
            {
                if (ctl is Pivot)
                {
                    var t = (ctl as Pivot);
                    // The pivot is saved as its logical index: with pivot_index_base 2,
                    // SelectedIndex 1 and 3 items, (2 + 1) % 3 gives 0.
                    VAR("PivotIndex_" + t.Name, ((pivot_index_base + t.SelectedIndex) % t.Items.Count).ToString());
                }
                else if (ctl is TextBox)
                {
                    var t = (ctl as TextBox);
                    VAR("TextBoxText_" + t.Name, t.Text);
                }
                else if (ctl is PasswordBox)
                {
                    var t = ctl as QKPasswordBox;
                    if (t == null)
                        VAR("PasswordBoxPassword_" + (ctl as PasswordBox).Name, (ctl as PasswordBox).Password);
                    else
                        VAR("PasswordBoxPassword_" + t.Name, t.Password);
                }
                else if (ctl is CheckBox)
                {
                    var t = (ctl as CheckBox);
                    // The three checked states are kept as "1", "0" and "null", which
                    // RestoreAutoSaveControl reads back.
                    VAR("CheckBoxIsChecked_" + t.Name, t.IsChecked == true ? "1" : (t.IsChecked == false ? "0" : "null"));
                }
                else if (ctl is RadioButton)
                {
                    var t = (ctl as RadioButton);
                    VAR("RadioButtonIsChecked_" + t.Name, t.IsChecked == true ? "1" : (t.IsChecked == false ? "0" : "null"));
                }
            }
        }

        /// <summary>
        /// Number of pivot items moved from the front to the back; the logical index of a shown
        /// item is (SelectedIndex + pivot_index_base) % Items.Count.
        /// </summary>
        int pivot_index_base = 0;
        /// <summary>
        /// Set while items are being rotated, so pivot_SelectionChanged ignores the selection
        /// changes this causes.
        /// </summary>
        bool skip_event = false;
        Pivot pivot = null;
        public void RestoreAutoSaveControl()
        {
            foreach (var ctl in auto_save_control_list)
            {
                if (ctl is Pivot)
                {
                    if (VAR("PivotIndex_" + (ctl as Control).Name) != null)
                    {
                        // The saved logical index replaces pivot_index_base, and that many items
                        // are rotated from the front to the back so the saved item becomes the
                        // first one: items A B C D with a saved 2 become C D A B, and
                        // SelectedIndex 0 maps to (0 + 2) % 4 = 2.
                        pivot_index_base = Utils.intval(VAR("PivotIndex_" + (ctl as Control).Name));
                        // 没有实现循环滚动，做了个比较讨巧的办法
                        skip_event = true;
                        for (int i = pivot_index_base; i-- > 0; )
                        {
                            var n = (((ctl as Pivot).Items[0]) as PivotItem);
                            (ctl as Pivot).Items.Remove(n);
                            (ctl as Pivot).Items.Add(n);
                        }
                        skip_event = false;
                        this.CurrentPivotSelectedIndex = pivot_index_base;
                    }
                }
                else if (ctl is TextBox)
                {
                    // Controls with no saved value keep whatever they already show.
                    if (VAR("TextBoxText_" + (ctl as Control).Name) != null)
                        (ctl as TextBox).Text = VAR("TextBoxText_" + (ctl as Control).Name) as string;
                }
                else if (ctl is PasswordBox)
                {
                    if (VAR("PasswordBoxPassword_" + (ctl as Control).Name) != null)
                        (ctl as PasswordBox).Password = VAR("PasswordBoxPassword_" + (ctl as Control).Name) as string;
                }
                else if (ctl is CheckBox)
                {
                    if (VAR("CheckBoxIsChecked_" + (ctl as Control).Name) != null)
                    {
                        // Any stored text other than "null" or "1" restores as unchecked.
                        var t = VAR("CheckBoxIsChecked_" + (ctl as Control).Name) as string;
                        if (t == "null")
                            (ctl as CheckBox).IsChecked = null;
                        else if (t == "1")
                            (ctl as CheckBox).IsChecked = true;
                        else
                            (ctl as CheckBox).IsChecked = false;
                    }
                }
                else if (ctl is RadioButton)
                {
                    if (VAR("RadioButtonIsChecked_" + (ctl as Control).Name) != null)
                    {
                        var t = VAR("RadioButtonIsChecked_" + (ctl as Control).Name) as string;
                        if (t == "null")
                            (ctl as RadioButton).IsChecked = null;
                        else if (t == "1")
                            (ctl as RadioButton).IsChecked = true;
                        else
                            (ctl as RadioButton).IsChecked = false;
                    }
                }
            }
        }
        void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (skip_event)
                return ;
            var pivot = sender as Pivot;
            var id = (pivot.SelectedIndex + pivot_index_base) % pivot.Items.Count;//+ pivot_index_base 是为了解决 BasePage.pivot_index_base 问题，具体参考 BasePage.RestoreAutoSaveControl
            // The load logic runs only when the logical index actually differs from the one
            // already current.
            if (id != this.CurrentPivotSelectedIndex)
            {
                this.CurrentPivotSelectedIndex = id;
                OnPivotSelectedIndexChanged();
            }
        }
        public int CurrentPivotSelectedIndex { get; set; }
        /// <summary>
        /// Dispatches a load for the current logical index, falling back to 0 without a pivot; any
        /// running timer is stopped and the progress bar closed first, so the previous view leaves
        /// nothing pending.
        /// </summary>
        void OnPivotSelectedIndexChanged()
        {
            CurrentPivotSelectedIndex = (pivot == null ? 0 : (pivot.SelectedIndex + pivot_index_base) % pivot.Items.Count);//+ pivot_index_base 是为了解决 BasePage.pivot_index_base 问题，具体参考 BasePage.RestoreAutoSaveControl
            CloseProgressBar();
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            Utils.update_page_counter();
            // An index already in access_time_pivot has been loaded before; with AcceptGoBack
            // false the page goes back instead of reloading.
            if (access_time_pivot.ContainsKey(CurrentPivotSelectedIndex))                                                         // from other page
            {
                if (this.AcceptGoBack)
                {
                    // A pending goto_redirect is cleared before navigating, so it is followed only
                    // once; the parameters NavigateBackTo left go with it.
                    if (SESSION("goto_redirect") != null)
                    {
                        string goto_redirect = SESSION("goto_redirect") as string;
                        SESSION("goto_redirect", null);
                        NavigateTo(goto_redirect, SESSION("GET_PARAM") as Dictionary<string, object>);
                    }
                    else
                        OnPageLoad(STATUS_BACK_LOAD, CurrentPivotSelectedIndex);
                }
                else
                    this.NavigationService.GoBack();
            }
            else
            {
                // The index is recorded before OnPageLoad runs, so a later visit takes the
                // back-load branch; Reload removes it to force a first load again.
                access_time_pivot[CurrentPivotSelectedIndex] = 1;                                       // first 
                OnPageLoad(STATUS_FIRST_LOAD, this.CurrentPivotSelectedIndex);
            }
        }

        public FrameworkElement CreateElement(string res_name, object data_source = null, FrameworkElement obj = null)
        {
            if (obj == null)
                obj = this;
            // The resource is looked up by key on obj, which defaults to the page, and must be a
            // DataTemplate; LoadContent builds a fresh element on each call.
            var new_element = (obj.Resources[res_name] as DataTemplate).LoadContent() as FrameworkElement;
            if (data_source != null)
                new_element.DataContext = data_source;
            return new_element;
        }

        public object SESSION(string k)
        {
            var s = Utils.session(k);
            if (s != null)
                return s;
            // For "User" the session falls back to the User cookie, decoding its JSON and caching
            // the result in the session; an empty cookie yields null.
            if (k == "User")
            {
                var cookie_val = COOKIE("User");
                if (cookie_val == "")
                    return null;
                var user = Utils.json_decode(cookie_val);
                SESSION("User", user);
                return user;
            }
            return null;
        }

        public void SESSION(string k, object v)
        {
            // Only null, strings, List<object> and Dictionary<string, object> are accepted;
            // anything else goes to Utils.app_die. The user is also written to the User cookie
            // through Utils.dump_s, so SESSION("User") can rebuild it later.
            if (v == null || v is string || v is List<object> || v is Dictionary<string, object>)
            {
                Utils.session(k, v);
                if (k == "User")
                    COOKIE("User", Utils.dump_s(v));
            }
            else                                    // unsupported this variable format
                Utils.app_die();
        }

        public object GET(string k)
        {
            // GET_PARAM is set in OnNavigatedTo from the query string, merged with the parameters
            // passed through NavigateTo or NavigateBackTo.
            var val = VAR("GET_PARAM") as Dictionary<string, object>;
            if (!val.ContainsKey(k))
                return null;
            return val[k];
        }

        public string COOKIE(string k)
        {
            return Utils.cookie(k);
        }

        public void COOKIE(string k, string v)
        {
            Utils.cookie(k, v);
        }

        protected bool AcceptGoBack { get; set; }
        protected bool IsFirstPage { get; set; }
        protected void ShowMsg(string msg)
        {
            MessageBox.Show(msg);
        }
        public bool CheckLoadedData(Dictionary<string, object> data)
        {
            // Response code "100" counts as success; any other code shows the reply's message and
            // returns false.
            if (data["response"] as string == "100")
                return true;
            ShowMsg(data["message"] as string);
            return false;
        }

        /// <summary>
        /// Overridden by pages; pivot_index is the logical index, not the pivot's raw
        /// SelectedIndex.
        /// </summary>
        protected virtual void OnPageLoad(int status, int pivot_index)
        {

        }
        /// <summary>
        /// Per-page values that survive leaving the page, because OnNavigatedFrom writes them to
        /// State as JSON and LoadVAR decodes them.
        /// </summary>
        private Dictionary<string, object> var_store = new Dictionary<string, object>();
        public object VAR(string k)
        {
            if (!var_store.ContainsKey(k))
                return null;
            return var_store[k];
        }

        protected void DumpVar()
        {
            ShowMsg(Utils.dump_s(State));
        }

        public void VAR(string k, object v)
        {
            // Storing null removes the key, so reading it back gives null just as for a key never
            // set.
            if (v == null)
            {
                var_store.Remove(k);
                return;
            }
            var_store[k] = v;
        }

        void LoadVAR()
        {
            // Decoding happens only while the store is still empty, that is, when the page object
            // was created anew. The State entry is removed after decoding, and a failed decode
            // goes to Utils.app_die.
            if (var_store.Count == 0)
                if (State.ContainsKey("var_store"))
                {
                    var success = false;
                    this.var_store = Utils.json_decode(State["var_store"] as string, ref success) as Dictionary<string, object>;
                    State.Remove("var_store");
                    if (!success)
                        Utils.app_die();
                }
        }
        protected void NavigateBackTo(string uri, Dictionary<string, object> param = null)
        {
            // The target page and its parameters wait in the session; when the previous page is
            // shown again, its OnPivotSelectedIndexChanged finds goto_redirect and navigates on
            // with them.
            SESSION("GET_PARAM", param);
            SESSION("goto_redirect", uri);
            NavigationService.GoBack();
        }
        internal void NavigateTo(string uri, Dictionary<string, object> param = null)
        {
            // The next BasePage's OnNavigatedTo picks these parameters up and clears them, and
            // there they override query-string values of the same name.
            SESSION("GET_PARAM", param);
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
        public void ShowProgressBar(string msg)
        {
            Context.ProgressBarText = msg;
            Context.ProgressBarShow = true;
        }

        public void CloseProgressBar()
        {
            Context.ProgressBarShow = false;
        }
        public void Reload()
        {
            // Removing the index makes OnPivotSelectedIndexChanged treat it as a first load.
            access_time_pivot.Remove(CurrentPivotSelectedIndex);        // fake
            OnPivotSelectedIndexChanged();
        }
        public void ActionReload(object sender, EventArgs e)
        {
            Reload();
        }
        public void ActionGotoSetting(object sender, EventArgs e)
        {
            NavigateTo("/page/AboutAndSetting/Index.xaml", null);
        }
        public void ActionLogout(object sender, EventArgs e) {
            // The user is cleared from both cookie and session, then the login page matching
            // login_type is opened; any other login_type leaves the user on this page.
            COOKIE("User", null);
            SESSION("User", null);
            if (COOKIE("login_type") == "site")
                NavigateTo("/page/Index.xaml?pg=0&isLogout=1", null);
            else if (COOKIE("login_type") == "sina")
                NavigateTo("/page/LoginAndRegister/SinaLogin.xaml?isLogout=1", null);
        }

        /// <summary>
        /// Each call appends both menu items again.
        /// </summary>
        public void AddDefaultMenuItem() {
            var settingItem = new ApplicationBarMenuItem("设置");
            settingItem.Click += ActionGotoSetting;
            this.ApplicationBar.MenuItems.Add(settingItem);
            var logoutItem = new ApplicationBarMenuItem("注销");
            logoutItem.Click += ActionLogout;
            this.ApplicationBar.MenuItems.Add(logoutItem);
        }
        /// <summary>
        /// Subclasses may keep a timer here; it is stopped and dropped when leaving the page or
        /// switching pivot items.
        /// </summary>
        protected DispatcherTimer timer = null;
        /// <summary>
        /// Logical pivot indexes already loaded, with every value 1; null until the first
        /// OnNavigatedTo on this page instance. The same dictionary object is stored in State, so
        /// later additions go with it.
        /// </summary>
        Dictionary<int, int> access_time_pivot = null;
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            // Control values are saved into the store before it is encoded, so they are part of
            // the JSON.
            SaveAutoSaveControl();
            State["var_store"] = Utils.json_encode(var_store);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            LoadVAR();
            // A null field with the key still in State means the page object was rebuilt from
            // saved State: controls are restored and each previously loaded index gets a reactive
            // load. The final OnPivotSelectedIndexChanged then finds the current index already
            // recorded and also runs a back load.
            if ((access_time_pivot == null) && State.ContainsKey("access_time_pivot"))        // from tombstoning
            {
                access_time_pivot = State["access_time_pivot"] as Dictionary<int, int>;
                RestoreAutoSaveControl();
                foreach (var pair in access_time_pivot)
                {
                    OnPageLoad(STATUS_REACTIVE_LOAD, pair.Key);
                }
            }
            else if (access_time_pivot == null)
            {
                // A first visit builds GET_PARAM from the query string, overlaid by any session
                // parameters, which are then cleared so they serve one navigation only. A page
                // still holding its dictionary skips both branches and goes straight to
                // OnPivotSelectedIndexChanged.
                access_time_pivot = new Dictionary<int, int>();
                State["access_time_pivot"] = access_time_pivot;
                // handle QueryString in url
                var g = new Dictionary<string, object>();
                foreach (var k in base.NavigationContext.QueryString)
                    g[k.Key] = k.Value;
                if (SESSION("GET_PARAM")!=null)
                {
                    foreach (var k in SESSION("GET_PARAM") as Dictionary<string, object>)
                        g[k.Key] = k.Value;
                    SESSION("GET_PARAM", null);
                }
                VAR("GET_PARAM", g);
                if (pivot != null)
                    if (GET("pg") is string && (GET("pg") as string != "0"))
                    {
                        // A pg parameter opens the pivot on a later item by rotating that many
                        // items to the back: with 3 items and pg=2, pivot_index_base becomes 2 and
                        // the old third item comes first.
                        int page_index_base = Utils.intval(GET("pg"));
                        if (page_index_base != 0)
                        {
                            // 没有实现循环滚动，做了个比较讨巧的办法
                            pivot_index_base = (pivot_index_base + page_index_base) % pivot.Items.Count;
                            skip_event = true;
                            for (int i = page_index_base; i-- > 0; )
                            {
                                var n = ((pivot.Items[0]) as PivotItem);
                                pivot.Items.Remove(n);
                                pivot.Items.Add(n);
                            }
                            skip_event = false;
                        }
                    }
            }
            OnPivotSelectedIndexChanged();
        }
    }
}
