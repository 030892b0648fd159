/*
 * Validates one user-entered value, chosen by a type code, and returns a Result with a numeric
 * code, a message, an optional broken limit and the accepted value. Each branch checks emptiness
 * first, then the lower and upper length bounds, and for email a regex pattern last, so the first
 * failing check decides the code. Only email and nickname are trimmed before checking; password
 * and the two user-name types are measured and returned exactly as given. Any type code without a
 * branch goes to Utils.app_die.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace ZALDATIA
{
    public static class Checker
    {
        /// <summary>
        /// Type codes pick the branch in check; callers pass one of these as its first argument.
        /// </summary>
        public const int TYPE_EMAIL = 1;
        public const int TYPE_PASSWORD = 2;
        public const int TYPE_NICKNAME = 3;
        public const int TYPE_SEX = 4;
        public const int TYPE_SndaUserName = 5;
        public const int TYPE_SinaUserName = 6;

        /// <summary>
        /// RET_OK is 200, so it is distinct from every error code, which run from 1 to 5.
        /// </summary>
        public const int RET_OK = 200;
        public const int RET_NOT_NULL = 1;
        public const int RET_LENGTH_MIN = 2;
        public const int RET_LENGTH_MAX = 3;
        public const int RET_FORMAT_ERROR = 4;
        public const int RET_CHARSET_ERROR = 5;

        /// <summary>
        /// val is cast to string, so a non-string value throws InvalidCastException, and a null
        /// value throws NullReferenceException at its first Trim or Length call.
        /// </summary>
        public static Result check(int type, Object val, Object val2 = null, Object val3 = null)
        {
            // Fields left unset by a branch keep their defaults: 0 for the ints and null for the
            // strings, so VAL is null on every failure.
            Result ret = new Result();

            if (type == TYPE_EMAIL)
            {
                string val_s = (string)val;
                val_s = val_s.Trim();
                if (val_s.Length == 0)
                {
                    ret.ERR_CODE = RET_NOT_NULL;
                    ret.ERR_STR = "不能为空";
                }
                else if (val_s.Length < 6)
                {
                    ret.ERR_CODE = RET_LENGTH_MIN;
                    ret.ERR_STR = "长度至少为6";
                    // ERR_PARAM carries the bound that was broken, and it is set only for the two
                    // length errors.
                    ret.ERR_PARAM = 6;
                }
                else if (val_s.Length > 60)
                {
                    ret.ERR_CODE = RET_LENGTH_MAX;
                    ret.ERR_STR = "长度至多为60";
                    ret.ERR_PARAM = 60;
                }
                else if (!System.Text.RegularExpressions.Regex.IsMatch(val_s, @"^([a-z0-9_]|\-|\.)+@(([a-z0-9_]|\-)+\.)+[a-z]{2,4}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    ret.ERR_CODE = RET_FORMAT_ERROR;
                    ret.ERR_STR = "请输入常用邮箱！";
                }
                else
                {
                    ret.ERR_CODE = RET_OK;
                    // VAL is the trimmed text, not the raw input.
                    ret.VAL = val_s;
                }
            }
            else if (type == TYPE_NICKNAME)
            {
                string val_s = (string)val;
                val_s = val_s.Trim();

                // Both bounds use get_chinese_string_length, so a Chinese character counts two.
                int l = Utils.get_chinese_string_length(val_s);
                // Emptiness is tested on the plain trimmed Length, while both bounds use the
                // weighted length l. For example, "张" gives l = 2 and fails with RET_LENGTH_MIN,
                // "张三" gives 4 and passes, and 15 letters give 15 and fail with RET_LENGTH_MAX.
                if (val_s.Length == 0)
                {
                    ret.ERR_CODE = RET_NOT_NULL;
                    ret.ERR_STR = "不能为空";
                }
                else if (l < 4)
                {
                    ret.ERR_CODE = RET_LENGTH_MIN;
                    ret.ERR_STR = "名字长度为2-7个汉字或4-14个字母、数字！";
                    ret.ERR_PARAM = 4;
                }
                else if (l > 14)
                {
                    ret.ERR_CODE = RET_LENGTH_MAX;
                    ret.ERR_STR = "名字长度为2-7个汉字或4-14个字母、数字！";
                    ret.ERR_PARAM = 14;
                }
                else
                {
                    ret.ERR_CODE = RET_OK;
                    ret.VAL = val_s;
                }
            }
            else if (type == TYPE_PASSWORD)
            {
                // The password is not trimmed, so surrounding spaces count toward the 4 to 16
                // range and stay in VAL.
                string val_s = (string)val;

                if (val_s.Length == 0)
                {
                    ret.ERR_CODE = RET_NOT_NULL;
                    ret.ERR_STR = "不能为空";
                }
                else if (val_s.Length < 4)
                {
                    ret.ERR_CODE = RET_LENGTH_MIN;
                    ret.ERR_STR = "密码由4-16位字母和数字组成！";
                    ret.ERR_PARAM = 4;
                }
                else if (val_s.Length > 16)
                {
                    ret.ERR_CODE = RET_LENGTH_MAX;
                    ret.ERR_STR = "密码由4-16位字母和数字组成！";
                    ret.ERR_PARAM = 16;
                }
                else
                {
                    ret.ERR_CODE = RET_OK;
                    ret.VAL = val_s;
                }
            }
            else if (type == TYPE_SndaUserName)
            {
                // Untrimmed, and it accepts 4 to 60 characters.
                string val_s = (string)val;

                if (val_s.Length == 0)
                {
                    ret.ERR_CODE = RET_NOT_NULL;
                    ret.ERR_STR = "不能为空";
                }
                else if (val_s.Length < 4)
                {
                    ret.ERR_CODE = RET_LENGTH_MIN;
                    ret.ERR_STR = "长度至少为4";
                    ret.ERR_PARAM = 4;
                }
                else if (val_s.Length > 60)
                {
                    ret.ERR_CODE = RET_LENGTH_MAX;
                    ret.ERR_STR = "长度至多为60";
                    ret.ERR_PARAM = 60;
                }
                else
                {
                    ret.ERR_CODE = RET_OK;
                    ret.VAL = val_s;
                }
            }
            else if (type == TYPE_SinaUserName)
            {
                // Untrimmed, and it accepts 6 to 60 characters, the same range as email but
                // without a format check.
                string val_s = (string)val;

                if (val_s.Length == 0)
                {
                    ret.ERR_CODE = RET_NOT_NULL;
                    ret.ERR_STR = "不能为空";
                }
                else if (val_s.Length < 6)
                {
                    ret.ERR_CODE = RET_LENGTH_MIN;
                    ret.ERR_STR = "长度至少为6";
                    ret.ERR_PARAM = 6;
                }
                else if (val_s.Length > 60)
                {
                    ret.ERR_CODE = RET_LENGTH_MAX;
                    ret.ERR_STR = "长度至多为60";
                    ret.ERR_PARAM = 60;
                }
                else
                {
                    ret.ERR_CODE = RET_OK;
                    ret.VAL = val_s;
                }
            }
            else
            {
                Utils.app_die("unknown checker type");
            }

            return ret;
        }

        /// <summary>
        /// On success, ERR_CODE is RET_OK and VAL holds the value. Otherwise ERR_CODE is one of
        /// RET_NOT_NULL, RET_LENGTH_MIN, RET_LENGTH_MAX or RET_FORMAT_ERROR, and ERR_STR holds the
        /// message to show.
        /// </summary>
        public class Result
        {
            public int ERR_CODE { get; set; }
            public string ERR_STR { get; set; }
            public int ERR_PARAM { get; set; }
            public string VAL { get; set; }
        }
    }

}
