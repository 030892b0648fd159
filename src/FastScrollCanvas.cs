/*
 * Stacks children vertically so the canvas Height equals their summed heights, polls the parent
 * ScrollViewer every half second while loaded, and raises LoadData when the view reaches the
 * bottom. On unload it collapses children outside the viewport, and on load it shows them again.
 * After one raise, LoadData stays blocked until ClearBusyFlag is called. Hiding recomputes each
 * child's position from the heights in child order, which matches the AddChild layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZALDATIA{
    /**
     * 列表滚动时, 只显示出渲染范围的控件, 不在范围的控件单独隐藏
     * 使用这个控件的时候应该将此类控件放在 ScrollView 中
     * */
    public class FastScrollCanvas : Canvas
    {
        /// <summary>
        /// Runs only from Loaded to Unloaded, and only when the direct parent is a ScrollViewer.
        /// </summary>
        DispatcherTimer timer;

        // 正在加载数据
        bool isBusy;

        public FastScrollCanvas()
        {
            Height = 0;
            timer = new DispatcherTimer(){
                Interval = TimeSpan.FromSeconds(0.5)
            };
            timer.Tick += new EventHandler(timer_Tick);

            isBusy = false;
            Loaded += new RoutedEventHandler(ShowAll);
            Unloaded += new RoutedEventHandler(HideSome);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (Parent is ScrollViewer) // 监听可见Parent的滚动
            {
                ScrollViewer sv = Parent as ScrollViewer;
                // Requiring offset above 0 keeps an unscrolled view from raising LoadData, for
                // example content shorter than the viewport, where ScrollableHeight and offset are
                // both 0.
                if(LoadData != null && !isBusy                     // 事件处理器不为空 & 当前没有加载数据 
                    && sv.VerticalOffset > 0 && sv.VerticalOffset >= sv.ScrollableHeight)
                {
                    isBusy = true;
                    LoadData(this, new EventArgs());
                }
            }
        }

        /**
         * 添加一个子元素, 同时更新自己的高度值
         */
        public void AddChild(FrameworkElement ele)
        {
            if(Children.Count == 0)
            {
                Height = 0;
            }
            Canvas.SetLeft(ele, 0);
            // Each top is the sum of the heights added before it: heights 100 and 50 give tops 0
            // and 100 and a canvas Height of 150. Each element needs an explicit Height, since an
            // unset Height is NaN.
            Canvas.SetTop(ele, Height);
            Height += ele.Height;
            Children.Add(ele);
        }

        public void ClearBusyFlag()
        {
            isBusy = false;
        }

        public event EventHandler LoadData;

        private void HideSome(object sender, RoutedEventArgs e)
        {
            if (Parent is ScrollViewer)
            {
                // 计算渲染的范围
                double offset = (Parent as ScrollViewer).VerticalOffset;
                double view_end = (Parent as ScrollViewer).VerticalOffset
                            + (Parent as ScrollViewer).ViewportHeight;
                double content_pos = 0;

                Height = ActualHeight;

                // 隐藏不渲染的控件
                foreach (FrameworkElement child in Children)
                {
                    if (child != null)
                    {
                        // A child is kept if its top or bottom lies in [offset, view_end). With
                        // offset 200 and a 300-high viewport, 100-high children at tops 100 to 400
                        // stay, and those at 0 and 500 collapse.
                        if ((content_pos >= offset && content_pos < view_end)
                           || (content_pos + child.Height >= offset && content_pos + child.Height < view_end))
                        {
                            content_pos += child.Height;
                            continue;
                        }
                        else
                        {
                            content_pos += child.Height;
                            child.Visibility = System.Windows.Visibility.Collapsed;
                        }

                    }
                }
                timer.Stop();
            }
        }

        private void ShowAll(object sender, RoutedEventArgs e)
        {
            if(Parent is ScrollViewer)
            {
                // 重新显示隐藏掉的控件
                foreach (UIElement child in Children)
                {
                    if (child != null && child.Visibility == Visibility.Collapsed)
                    {
                        child.Visibility = Visibility.Visible;
                    }
                }
                timer.Start();
            }
        }
    }
}
