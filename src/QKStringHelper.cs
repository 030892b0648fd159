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
            string tempString = str;
            int tempLength = 0;
            byte[] code;
            for (int i = 0; i < tempString.Length; i++)
            {
                code = System.Text.Encoding.UTF8.GetBytes(tempString.Substring(i, 1));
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

                string temp1 = strs[0];
                string temp2 = strs.Length > 2 ? strs[2] : string.Empty;
               
                int res1 = temp1.StrLength();
                int res2 = temp2.StrLength();
                int len = 0;
                int max = 0;
                switch (strs.Length)
                {
                    case 2:
                        strs[0] = strs[0].TruncationString(16);
                        SetTextBlock(t, strs);
                        return;
                    case 3:
                        len = strs[1].StrLength();
                        break;
                        
                    case 4:
                        len = strs[1].StrLength()+strs[3].StrLength();
                        break;
                    default:

                        break;
                }
                max = 24 - len;
                for (int k = res1; ; k--)
                {
                    int res11 = max - res1;
                    res1 = k;
                    if (k <= 10)
                    {
                        res2 = res11; break;
                    }
                    
                    if (res1 + res2 <= max)
                    {
                        if (res2 <= res11)
                        {
                            res2 = res11;
                            break;
                        }
                    }                       
                }
                strs[0] = strs[0].TruncationString(res1);
                if (strs.Length > 2)
                    strs[2] = strs[2].TruncationString(res2);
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
            double intValue = ts.TotalSeconds;
            if (intValue <= 0)
            {
                intValue = 1;
            }
            if (intValue <= 1)
            {
                return "刚刚";
            }
            if (intValue < 60)
            {
                return (int)intValue + "秒前";
            }
            if (intValue < 3600)
            {
                return (int)(intValue / 60) + "分钟前";
            }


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
            throw new NotImplementedException();
        }
    }
    #endregion
}
