/*
 * Reads the query string and a parameter of whichever page the application frame shows at the time
 * of each call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZALDATIA
{
    public class NavigationContext
    {
        public IDictionary<string, string> QueryString
        {
            get { return (QKApplicationFrame.Instance.Content as Microsoft.Phone.Controls.PhoneApplicationPage).NavigationContext.QueryString; } 
        }

        public object Param
        {
            // Param lives on the current page through VAR, so that page must derive from BasePage.
            get { return (QKApplicationFrame.Instance.Content as BasePage).VAR("NavigationContext_Param"); }
            set { (QKApplicationFrame.Instance.Content as BasePage).VAR("NavigationContext_Param",value); }
        }

    
    }
}
