/*
 * A StackPanel placed directly in a ScrollViewer that raises LoadData once the user has scrolled
 * to the bottom, checked every 0.5 s by a DispatcherTimer. isBusy stops repeated firing until the
 * caller calls ClearBusyFlag. On unload it stops the timer and collapses the parent ScrollViewer.
 * It then subscribes to the enclosing page's Loaded event so that ShowAll can make the viewer
 * visible again and restart polling.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Controls;

namespace ZALDATIA
{
    public class FastScrollStackPanel : StackPanel
    {
        private DispatcherTimer timer;//必须要定时器才能滚动到快速查看的位置，否则此时scrollview的ScrollableHeight还为0无法查看
        private bool isBusy;

        public FastScrollStackPanel()
        {
            this.timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.5) };
            this.timer.Tick += new EventHandler(timer_Tick);
            this.isBusy = false;

            this.Unloaded += new RoutedEventHandler(HideSome);//仅隐藏
            this.Loaded += new RoutedEventHandler(FastScrollStackPanel_Loaded);
        }

        private void FastScrollStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            this.timer.Start();
            
            if (this.Parent is ScrollViewer)
            {
                ScrollViewer sv = this.Parent as ScrollViewer;
                // If the panel fits inside the viewer, ScrollableHeight is 0 and VerticalOffset
                // stays 0, so the VerticalOffset > 0 test in timer_Tick never passes. Example:
                // viewer 800, panel 600 gives MinHeight 801, which makes it scrollable by one
                // pixel.
                if (this.ActualHeight <= sv.ActualHeight)//如果实际高度没有ScrollViewer高，那么就无法滚动，则设置最小为1个像素以上的高度（先随便设置1像素试验下滚动条。。。）
                {
                    this.MinHeight = sv.ActualHeight + 1;
                }
            }

            // Runs only for the first Loaded; later reloads depend on ShowAll to restart the
            // timer.
            this.Loaded -= new RoutedEventHandler(FastScrollStackPanel_Loaded);
        }

        private void RegisterEvent()//注册重新显示整个窗口
        {
            FrameworkElement fe = this;
            // Walks up the Parent chain until it finds a PhoneApplicationPage; if it reaches the
            // root without one, nothing is registered.
            while (true)
            {
                if (fe.Parent == null)
                {
                    break;
                }

                // Removing before adding keeps a single subscription, even though HideSome runs on
                // every unload.
                if (fe.Parent is PhoneApplicationPage)//最上级是PhoneApplicationPage
                {
                    (fe.Parent as PhoneApplicationPage).Loaded -= new RoutedEventHandler(ShowAll);
                    (fe.Parent as PhoneApplicationPage).Loaded += new RoutedEventHandler(ShowAll);
                    return;
                }

                fe = fe.Parent as FrameworkElement;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.Parent is ScrollViewer)
            {
                ScrollViewer sv = this.Parent as ScrollViewer;
                // VerticalOffset > 0 excludes the unscrolled state, and offset >= ScrollableHeight
                // means the bottom is reached.
                if (LoadData != null && !isBusy && sv.VerticalOffset > 0 && sv.VerticalOffset >= sv.ScrollableHeight)//现在必须滚动到底部才触发，也可强制触发
                {
                    // Set before Invoke so that the following ticks do not fire again while the
                    // caller is still loading.
                    isBusy = true;
                    LoadData.Invoke(this, new EventArgs());
                }
            }
        }

        public void ClearBusyFlag()
        {
            isBusy = false;//需要上拉滚动更新时或者在下拉界面的回调里并且是成功后，调用本方法清除忙状态，这样可以让调用者选择何时进行装载
        }

        public void SetBusyFlag()
        {
            // Lets the caller suppress LoadData until it calls ClearBusyFlag.
            isBusy = true;
        }

        public event EventHandler LoadData;

        public void AddChild(FrameworkElement ele, object obj = null)
        {
            Children.Add(ele);
        }

        //隐藏全部子元素，避免滚动时有个子元素占页面时太长，拖延解绑逻辑处理大量对象

        private void HideSome(object sender, RoutedEventArgs e)
        {
            if (this.Parent is ScrollViewer)
            {
                // Collapses the parent ScrollViewer rather than this panel; ShowAll reverses both
                // this step and the timer stop.
                this.timer.Stop();
                (this.Parent as FrameworkElement).Visibility = System.Windows.Visibility.Collapsed;
            }

            RegisterEvent();//增加重新显示的绑定
        }

        private void ShowAll(object sender, RoutedEventArgs e)
        {
            if (this.Parent is ScrollViewer)
            {
                (this.Parent as FrameworkElement).Visibility = System.Windows.Visibility.Visible;
                this.timer.Start();
            }
        }
    }
}
