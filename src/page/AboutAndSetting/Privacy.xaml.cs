/*
 * Page code-behind that only builds its XAML-defined content; all other behaviour comes from
 * BasePage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ZALDATIA.page.AboutAndSetting
{
    public partial class Privacy : BasePage
    {
        public Privacy()
        {
            InitializeComponent();
        }
    }
}
