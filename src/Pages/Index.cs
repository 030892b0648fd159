using System;
using System.Windows.Controls;
using System.Windows;

namespace ZALDATIA.Pages
{
    public partial class Index : BasePage
    {
        private void ChangeBtnState(bool isEnable)
        { 
        }
    }
}
