/*
 * Measures and shortens strings by display width, counting a character as 2 units when its UTF-8
 * form takes more than one byte and 1 otherwise. StringCut uses those widths to fit up to four
 * pieces into 24 units by shortening the first and third. It then writes them into a TextBlock as
 * Runs alternating between default and gray color. DateTimeConvert turns a Unix timestamp string
 * into relative time text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZALDATIA
{
    public static class StringExtention
    {
        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string TruncationString(this string str, int length)
        {
            int tempLength = 0;
            bool isViewMore = false;
            // A string that already fits comes back unchanged with no ellipsis; otherwise 2 units
            // are kept for the ellipsis. Example: "abcdef" with length 4 has width 6, so the limit
            // becomes 2 and the result is "ab…".
            if (str.StrLength() > length)
            {
                length -= 2;
                isViewMore = true;
            }
            else{
                return str; 
            }
            byte[] code;
            StringBuilder sbResult = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                code = System.Text.Encoding.UTF8.GetBytes(str.Substring(i, 1));
                if (code.Length > 1)
                    tempLength += 2;
                else
                    tempLength += 1;
                // Stops at the first character that would pass the limit, so a 2-unit character is
                // dropped whole rather than split.
                if (tempLength > length)
                    break;
                sbResult.Append(str[i]);
            }
            if (isViewMore)
                sbResult.Append("…");
            return sbResult.ToString();
        }

        /// <summary>
        /// 计算字符串的显示长度，多字节字符按2计算
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int StrLength(this string str)
        {
            int tempLength = 0;
            byte[] code;
            for (int i = 0; i < str.Length; i++)
            {
                // Each UTF-16 unit is encoded alone; example: "ab中" counts 1 + 1 + 2 = 4.
                code = System.Text.Encoding.UTF8.GetBytes(str.Substring(i, 1));
                if (code.Length > 1)
                    tempLength += 2;
                else
                    tempLength += 1;
            }
            return tempLength;
        }
        /// <summary>
        /// 用于给文本添加要字符串
        /// </summary>
        /// <param name="t"></param>
        /// <param name="strs"></param>
        public static void StringCut(this TextBlock t, params string[] strs)
        {
            string s = string.Join("", strs);
            if (s.StrLength() > 24)
            {

                int firstLength = strs[0].StrLength();
                int thirdLength = (strs.Length > 2 ? strs[2] : string.Empty).StrLength();
                int grayLength = 0;
                int maxLength = 0;
                switch (strs.Length)
                {
                    // With two pieces only the first is shortened, to 16 units, whatever the
                    // second's width.
                    case 2:
                        strs[0] = strs[0].TruncationString(16);
                        SetTextBlock(t, strs);
                        return;
                    case 3:
                        grayLength = strs[1].StrLength();
                        break;
                        
                    case 4:
                        grayLength = strs[1].StrLength()+strs[3].StrLength();
                        break;
                    default:

                        break;
                }
                // The gray pieces at odd indexes are never shortened, so their width comes off the
                // budget first.
                maxLength = 24 - grayLength;
                for (int k = firstLength; ; k--)
                {
                    // restLength is taken from firstLength before it becomes k, so it lags one
                    // step behind k. The first piece shrinks until it reaches 10 units, or until
                    // both fit with the third no wider than the remainder, which the third then
                    // gets. Example: widths 16, 2, 10 give maxLength 22; at k 11 restLength is 10,
                    // 11 + 10 fits, and the first becomes nine single-unit characters plus the
                    // ellipsis.
                    int restLength = maxLength - firstLength;
                    firstLength = k;
                    if (k <= 10)
                    {
                        thirdLength = restLength; break;
                    }
                    
                    if (firstLength + thirdLength <= maxLength)
                    {
                        if (thirdLength <= restLength)
                        {
                            thirdLength = restLength;
                            break;
                        }
                    }                       
                }
                strs[0] = strs[0].TruncationString(firstLength);
                if (strs.Length > 2)
                    strs[2] = strs[2].TruncationString(thirdLength);
                SetTextBlock(t, strs);
            }
            else
            {
                SetTextBlock(t, strs);
            }
        }
        private static void SetTextBlock(this TextBlock t, string[] strs)
        {
            for (int i = 0; i < strs.Length; i++)
            {

                // Appends to whatever Inlines already holds; even indexes use the default
                // foreground and odd indexes gray.
                if (i % 2 == 0) { t.Inlines.Add(new Run { Text = strs[i] }); }
                else { t.Inlines.Add(new Run { Text = strs[i], Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray) }); }
            }
        }
    }

    #region DateTimeConvert
    public class DateTimeConvert : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            DateTime dt = Utils.ConvertFromUnixTimestamp(int.Parse(value as string));

            TimeSpan ts = DateTime.Now - dt;
            double seconds = ts.TotalSeconds;
            // A time after now gives a non-positive span, which is treated as one second and so
            // shown as the just-now text.
            if (seconds <= 0)
            {
                seconds = 1;
            }
            if (seconds <= 1)
            {
                return "刚刚";
            }
            if (seconds < 60)
            {
                return (int)seconds + "秒前";
            }
            // Under an hour shows whole minutes; example: 150 seconds gives 2 with the minutes
            // suffix.
            if (seconds < 3600)
            {
                return (int)(seconds / 60) + "分钟前";
            }


            // From an hour on, times since midnight today show hour and minute, other times this
            // year month and day, and older ones add the year.
            if (dt >= DateTime.Today)
            {

                return string.Format("今天{0:HH}:{1:mm}", dt, dt);
            }
            else if (dt.Year == DateTime.Today.Year)
            {
                return dt.ToString("MM月dd日");
            }
            else
            {
                return dt.ToString("yyyy年MM月dd日");
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only conversion from source to target is supported.
            throw new NotImplementedException();
        }
    }
    #endregion
}
