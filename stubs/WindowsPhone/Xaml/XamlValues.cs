// Stand-in for Silverlight's XAML type converters and the phone's theme resources.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static partial class XamlLoader
    {
        /// <summary>A value for a property of the type, as XAML and bindings convert: text through FromString, anything to text, numbers between types.</summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string) return FromString((string)value, type, null, null);
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static object FromString(string s, Type type, XElement at, Scope scope)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(object) || type == typeof(string)) return s;
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (type.IsPrimitive) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                var v = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Color)) return ColorFrom(s);
            if (type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ColorFrom(s));
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(Uri)) return new Uri(s, s.Contains("://") ? UriKind.Absolute : UriKind.Relative);
            if (type.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage((Uri)FromString(s, typeof(Uri), at, scope));
            if (type == typeof(Type)) return TypeFromString(s, at, scope);
            if (type == typeof(InputScope))
            {
                var inputScope = new InputScope();
                inputScope.Names.Add(new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), s) });
                return inputScope;
            }
            if (at == null) throw new FormatException("cannot convert \"" + s + "\" to " + type.Name);
            throw Fail(at, scope, "cannot convert \"" + s + "\" to " + type.Name);
        }

        /// <summary>"#AARRGGBB", "#RRGGBB" or a colour name.</summary>
        static Color ColorFrom(string s)
        {
            if (s.StartsWith("#"))
            {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
                if (s.Length == 7) v |= 0xFF000000;
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var c = System.Drawing.Color.FromName(s);
            if (!c.IsKnownColor) throw new FormatException("unknown colour " + s);
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        static ResourceDictionary theme;

        /// <summary>The phone theme's resources that the app's XAML names (dark theme, the phone's sizes), made on first use.</summary>
        static ResourceDictionary Theme
        {
            get
            {
                if (theme != null) return theme;
                var t = new ResourceDictionary();
                t.Add("PhoneFontFamilyNormal", new FontFamily("Segoe WP"));
                t.Add("PhoneFontSizeSmall", 18.667);
                t.Add("PhoneFontSizeNormal", 20.0);
                t.Add("PhoneFontSizeMedium", 22.667);
                t.Add("PhoneForegroundBrush", new SolidColorBrush(ColorFrom("#FFFFFFFF")));
                t.Add("PhoneBackgroundBrush", new SolidColorBrush(ColorFrom("#FF000000")));
                t.Add("PhoneSubtleBrush", new SolidColorBrush(ColorFrom("#99FFFFFF")));
                t.Add("PhoneChromeBrush", new SolidColorBrush(ColorFrom("#FF1F1F1F")));
                t.Add("PhoneAccentBrush", new SolidColorBrush(ColorFrom("#FF1BA1E2")));
                t.Add("PhoneTextSubtleStyle", TextStyle(20.0, t["PhoneSubtleBrush"]));
                t.Add("PhoneTextLargeStyle", TextStyle(32.0, t["PhoneForegroundBrush"]));
                return theme = t;
            }
        }

        static Style TextStyle(double fontSize, object foreground)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter { Property = TextBlock.FontSizeProperty, Value = fontSize });
            style.Setters.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = foreground });
            style.Setters.Add(new Setter { Property = FrameworkElement.MarginProperty, Value = new Thickness(12, 0, 12, 0) });
            return style;
        }
    }
}
