/*
 * Panel that stacks its children vertically at full width and pulls each even-numbered child up by
 * 20 so it overlaps the one before. Measure and arrange apply the same offsets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZALDATIA
{
    public class QKMessagePanel : Panel
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Rect rc = new Rect(new Point(0, 0), arrangeSize);
            double oldHeight = 0;
            int count = 1;
            foreach (UIElement child in Children)
            {

                if (child != null)
                {
                    rc.Y += oldHeight;
                    oldHeight = child.DesiredSize.Height;
                    // The offset stays in rc.Y for all later children. With heights 50, 60 and 70
                    // the tops fall at 0, 30 and 90, and the last child ends at 160.
                    if (count % 2 == 0)
                    {
                        rc.Y -= 20;
                    }
                    rc.Height = oldHeight;
                    rc.Width = Math.Max(arrangeSize.Width, child.DesiredSize.Width);
                    child.Arrange(rc);

                }
                // count advances for null entries too, so their positions still decide which
                // children count as even.
                count++;
            }
            return arrangeSize;
        }

   


        protected override Size MeasureOverride(Size constraint)
        {
            Size measureSize = new Size();
            Size ChildConstraint = constraint;
            ChildConstraint.Height = double.PositiveInfinity;


            foreach (UIElement child in Children)
            {
                if (child != null)
                {
                    child.Measure(ChildConstraint);
                    Size ChildsSize = child.DesiredSize;
                    measureSize.Width = Math.Max(measureSize.Width, ChildsSize.Width);
                    measureSize.Height += ChildsSize.Height;
                }
            }
            // Matches the arrange offsets. For the example above, 180 minus 3/2*20 (integer
            // division gives 20) yields 160.
            measureSize.Height -= Children.Count / 2 * 20;
            return measureSize;
        }





    }





}
