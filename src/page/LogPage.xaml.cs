/*
 * Shows the log files kept in isolated storage under log and opens one in a message box when
 * tapped. A password field lets the user reset the onError cookie or delete every log file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;

namespace ZALDATIA.page
{
    public partial class LogPage : PhoneApplicationPage
    {
        string password = "LOG_PAGE_PASSWORD";
        public LogPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Utils.session("IsCheckLog", "1");
            var foler = IsolatedStorageFile.GetUserStoreForApplication();
            // The folder is created first, so the file listing below has a directory to read.
            if (!foler.DirectoryExists("log"))
                foler.CreateDirectory("log");
            var ls = foler.GetFileNames("log/*.*").ToList<string>();
            // The listing is shown in reverse of the order GetFileNames returns.
            ls.Reverse();
            listBox.ItemsSource = ls;
            
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                string f = listBox.SelectedItem as string;
                MessageBox.Show(Utils.file_get_contents("log/" + f));
                // Clearing the selection lets the same file be opened again; the null check
                // ignores the SelectionChanged this raises.
                listBox.SelectedItem = null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty field just goes back without touching onError, while a correct password
            // resets onError to "0" before going back.
            if (txtPassword.Text == string.Empty)
            {
                NavigationService.GoBack();
            }
            else if (txtPassword.Text != password)
            {
                MessageBox.Show("密码输入错误！");
            }
            else 
            {
                Utils.cookie("onError", "0");
                MessageBox.Show("感谢为Windows Phone手机开发提出宝贵意见！");
                NavigationService.GoBack();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            
            base.OnBackKeyPress(e);
            // Going back with the key also sets IsCheckLog in the application-wide State.
            PhoneApplicationService.Current.State["IsCheckLog"] = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (txtPassword.Text != password)
            {
                MessageBox.Show("密码输入错误！");
            }
            else
            {
                var foler = IsolatedStorageFile.GetUserStoreForApplication();
                
                // Only the files are deleted; the log folder stays, and onError is reset as on a
                // successful check.
                foreach (var f in foler.GetFileNames("log/*.*"))
                {
                    foler.DeleteFile("log/" + f);
                }
                Utils.cookie("onError", "0");
                listBox.ItemsSource = new string[] { };
                MessageBox.Show("已清空日志！");
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(Utils.log_str);
        }
    }
}
