/*
 * Code-behind for a help page deriving from BasePage that only loads its XAML-defined layout.
 */
#region Using Directives
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
#endregion

namespace ZALDATIA.Pages.AboutAndSetting
{
    public partial class Help : BasePage
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
