/*
 * Closes the privacy dialog from its OK button after passing the checkbox state to Utils.cookie
 * under the key IsOpenLocation.
 */
namespace ZALDATIA.page.AboutAndSetting {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Description for PrivacyDetail.
    /// </summary>
    public partial class PrivacyDetail : ChildWindow {
        public PrivacyDetail() {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            // The nullable IsChecked value is stored in its string form, so the checked state
            // becomes "True".
            Utils.cookie("IsOpenLocation", this.checkBoxPrivacy.IsChecked.ToString());
            this.Close();
        }
    }
}
