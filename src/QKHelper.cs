/*
 * Small helpers for loading an image from an application resource, reading typed values out of
 * string-keyed dictionaries of nested data, and building Bindings with chained setup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace ZALDATIA
{
    public static class CommonHelp
    {   
        /// <summary>
        /// 根据一个URI来生成一个ImageSource
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static ImageSource CreateIamgeSourceByUrl(Uri uri)
        {
            Stream src = Application.GetResourceStream(uri).Stream;

            BitmapImage bmi = new BitmapImage();
            bmi.SetSource(src);
            src.Close();
            return bmi;
        }
        public static T GetChild<T>(this System.Collections.Generic.Dictionary<String, Object> map, String key)
        {
            // A missing key gives default(T), which is null for the dictionary and list helpers
            // below; a value of another type makes the cast throw InvalidCastException.
            if (map.ContainsKey(key))
            {
                return (T)(map[key]);
            }
            return default(T);
        }

        public static bool TryGetValue<T>(this System.Collections.Generic.IDictionary<String, Object> map, String key, out T target)
        {
            Object ret;
            // map is typed as IDictionary here, so this resolves to the interface's own
            // TryGetValue with an object out parameter rather than recursing into this extension.
            if (map.TryGetValue(key, out ret))
            {
                target = (T)ret;
                return true;
            }
            else
            {
                target = default(T);
                return false;
            }
        }

        public static System.Collections.Generic.Dictionary<String, Object> GetDictionary(this System.Collections.Generic.Dictionary<String, Object> map, String key)
        {
            return GetChild<System.Collections.Generic.Dictionary<String, Object>>(map, key);
        }

        public static System.Collections.Generic.List<Object> GetList(this System.Collections.Generic.Dictionary<String, Object> map, String key)
        {
            return GetChild<System.Collections.Generic.List<Object>>(map, key);
        }
    }
    public static class BindingHelp
    {

        /// 快速产生一个Binding的方法
        /// 产生一个Binding
        public static Binding Create()
        {
            return new Binding();
        }

        /// 创建一个绑定对象
        /// 返回一个绑定对象
        public static Binding Create(string path, object source)
        {
            // Only Path and Source are set from the arguments; everything else keeps Binding
            // defaults.
            return new Binding
            {

                Path = new PropertyPath(path),
                Source = source,


            };

        }

        /// 设置转换器
        public static Binding SetConvert(this Binding binding, IValueConverter convert)
        {
            // Returns the same Binding so calls chain, as in BindingHelp.Create(path,
            // source).SetConvert(converter).
            binding.Converter = convert;
            return binding;

        }
    }
}
