/*
 * Settings page that lists the signed-in user's sync sites, shows a brief notice when feedback was
 * sent, and keeps a location on/off switch in a cookie.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Windows.Resources;

namespace ZALDATIA.Pages.AboutAndSetting
{
    public partial class Index : BasePage
    {
        public Index()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Index_Loaded);
        }
        void Index_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is cleared after the notice is shown, so the notice appears only once per
            // send.
            if (SESSION("SendCallBackSuccess") != null)
            {
                ShowState("反馈成功！");
                SESSION("SendCallBackSuccess", null);
            }
        }

        private void hyperlinkButton1_Click(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnPageLoad(int status, int pivot_index)
        {
            // Each sync site of the signed-in user opens BindPage with its own entry, which the
            // page marks bound and saves with the user.
            listSync.ItemsSource = (SESSION("User") as Dictionary<string, object>)["syncSites"] as List<object>;
            // The cookie holds the switch state as text, so only "False" turns the switch off; a
            // missing cookie leaves it as the page defines it.
            if (COOKIE("IsOpenLocation") == "False")
            {
                toggleSwitch.IsChecked = false;
                toggleSwitch.Content = "关";
            }
        }

        private void ShowState(string strState)
        {
            txtState.Text = strState;
            // The popup stays open for two seconds; the tick handler stops its own timer, so it
            // fires once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                DispatcherTimer t = s as DispatcherTimer;
                t.Stop();
                popupState.IsOpen = false;
            };
            popupState.IsOpen = true;
            timer.Start();
        }

        private void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (toggleSwitch.IsChecked==true)
            {
                toggleSwitch.Content = "开";
            }
            else 
            {
                toggleSwitch.Content = "关";
            }
            // Stores "True" or "False", or an empty string if the switch has no value, which
            // OnPageLoad does not treat as off.
            COOKIE("IsOpenLocation", toggleSwitch.IsChecked.ToString());
        }
        

    }
}
