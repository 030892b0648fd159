using System.Windows;
using System.Windows.Controls;

namespace ZALDATIA
{
    /// <summary>
    /// Shown while a picture loads; StopAnimation hides it once the picture is in or has failed.
    /// </summary>
    public class LoadingIndicator : ContentControl
    {
        public void StopAnimation()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
