using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Phone.Shell;

namespace ZALDATIA
{
    /// <summary>
    /// PHP-style helpers: session and cookies, JSON, md5, query strings, http, the page counter
    /// and the log.
    /// </summary>
    public static class Utils
    {
        #region session
        private static Dictionary<string, object> session_store = new Dictionary<string, object>();

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public static object session(string key)
        {
            object value;
            session_store.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Storing null removes the key.
        /// </summary>
        public static void session(string key, object value)
        {
            if (value == null)
                session_store.Remove(key);
            else
                session_store[key] = value;
        }

        /// <summary>
        /// Statics are lost when the app is tombstoned, so the session is kept as JSON in the
        /// application State until session_restore reads it back.
        /// </summary>
        public static void session_freeze()
        {
            PhoneApplicationService.Current.State["session"] = json_encode(session_store);
        }

        public static void session_restore()
        {
            var state = PhoneApplicationService.Current.State;
            if (state.ContainsKey("session"))
                session_store = json_decode(state["session"] as string) as Dictionary<string, object>;
        }
        #endregion

        #region cookie
        const string COOKIE_FILE = "cookie";

        /// <summary>
        /// Cookies are kept in isolated storage, so they last across runs. A missing key reads as "".
        /// </summary>
        public static string cookie(string key)
        {
            var cookies = load_cookies();
            return cookies.ContainsKey(key) ? cookies[key] as string : "";
        }

        /// <summary>
        /// Storing null removes the key.
        /// </summary>
        public static void cookie(string key, string value)
        {
            var cookies = load_cookies();
            if (value == null)
                cookies.Remove(key);
            else
                cookies[key] = value;
            var file = IsolatedStorageFile.GetUserStoreForApplication();
            using (var writer = new StreamWriter(file.OpenFile(COOKIE_FILE, FileMode.Create)))
                writer.Write(json_encode(cookies));
        }

        static Dictionary<string, object> load_cookies()
        {
            var text = file_get_contents(COOKIE_FILE);
            if (text == null)
                return new Dictionary<string, object>();
            return json_decode(text) as Dictionary<string, object>;
        }
        #endregion

        #region json
        public static string json_encode(object o)
        {
            return JsonSerializer.Serialize(o);
        }

        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt; and arrays List&lt;object&gt;. The server
        /// sends its scalars as strings, so every scalar comes out as a string: a number keeps its
        /// JSON text, true and false become "1" and "0". Invalid JSON gives null.
        /// </summary>
        public static object json_decode(string text)
        {
            bool success = false;
            return json_decode(text, ref success);
        }

        public static object json_decode(string text, ref bool success)
        {
            try
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    success = true;
                    return json_value(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                success = false;
                return null;
            }
        }

        static object json_value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject())
                        dict[p.Name] = json_value(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        list.Add(json_value(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetRawText();
                case JsonValueKind.True:
                    return "1";
                case JsonValueKind.False:
                    return "0";
                default:
                    return null;
            }
        }
        #endregion

        #region string
        /// <summary>
        /// Lowercase hex digest of the UTF-8 bytes.
        /// </summary>
        public static string md5(string s)
        {
            using (var md5 = MD5.Create())
                return hex(md5.ComputeHash(get_bytes(s)));
        }

        public static string hex(byte[] b)
        {
            var sb = new StringBuilder();
            foreach (var c in b)
                sb.Append(c.ToString("x2"));
            return sb.ToString();
        }

        public static byte[] get_bytes(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// k=v pairs joined by &amp;, keys and values URL-encoded; a null value is sent empty.
        /// </summary>
        public static string build_query_string(Dictionary<string, object> p)
        {
            var pairs = new List<string>();
            foreach (var pair in p)
                pairs.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)));
            return string.Join("&", pairs);
        }

        /// <summary>
        /// Like PHP intval: the leading integer of the text, and 0 for null, empty or non-numeric
        /// input. Example: "12abc" gives 12, "abc" gives 0.
        /// </summary>
        public static int intval(object value)
        {
            if (value == null)
                return 0;
            var m = Regex.Match(value.ToString().Trim(), @"^[+-]?\d+");
            int ret;
            return m.Success && int.TryParse(m.Value, out ret) ? ret : 0;
        }

        /// <summary>
        /// A multi-byte character counts 2 and any other 1, as StrLength does.
        /// </summary>
        public static int get_chinese_string_length(string s)
        {
            return s.StrLength();
        }
        #endregion

        #region time
        static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static int ConvertToUnixTimestamp(DateTime dt)
        {
            return (int)(dt.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// The result is local time, so it compares with DateTime.Now.
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(int ts)
        {
            return UNIX_EPOCH.AddSeconds(ts).ToLocalTime();
        }
        #endregion

        #region http
        public static void do_http_request(string url, string content_type, object post_data, int timeout,
                                Func<string, Dictionary<string, object>> data_proc,
                                Action<int> error_handler, Action<object> succ_handler)
        {
            HttpConnection.exec(url, content_type, post_data, timeout, data_proc, error_handler, succ_handler);
        }

        static int page_counter = 0;

        /// <summary>
        /// Changes on every tab change and navigation, so a reply can tell whether its page is
        /// still the one shown.
        /// </summary>
        public static int get_page_counter()
        {
            return page_counter;
        }

        public static void update_page_counter()
        {
            page_counter++;
        }
        #endregion

        #region file and log
        /// <summary>
        /// Text of an isolated storage file, or null when there is none.
        /// </summary>
        public static string file_get_contents(string path)
        {
            var file = IsolatedStorageFile.GetUserStoreForApplication();
            if (!file.FileExists(path))
                return null;
            using (var reader = new StreamReader(file.OpenFile(path, FileMode.Open, FileAccess.Read)))
                return reader.ReadToEnd();
        }

        public static string log_str = "";

        /// <summary>
        /// This run's log file under log/, named by start time so the names sort by time.
        /// </summary>
        static readonly string log_file = "log/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

        public static void println(object o)
        {
            log_str += o + "\n";
            System.Diagnostics.Debug.WriteLine(o);
        }

        public static void dump(object o)
        {
            println(dump_s(o));
        }

        /// <summary>
        /// JSON text of the value, which json_decode reads back; an exception is written as its
        /// text.
        /// </summary>
        public static string dump_s(object o)
        {
            if (o is Exception)
                return o.ToString();
            return json_encode(o);
        }

        /// <summary>
        /// Writes the log of this run into its file, where LogPage lists it.
        /// </summary>
        public static void save_log()
        {
            var file = IsolatedStorageFile.GetUserStoreForApplication();
            if (!file.DirectoryExists("log"))
                file.CreateDirectory("log");
            using (var writer = new StreamWriter(file.OpenFile(log_file, FileMode.Create)))
                writer.Write(log_str);
        }

        public static void delete_log()
        {
            var file = IsolatedStorageFile.GetUserStoreForApplication();
            if (file.FileExists(log_file))
                file.DeleteFile(log_file);
        }
        #endregion

        #region exit
        /// <summary>
        /// Ends the app by throwing ExitException, which App's crash handler lets through without
        /// a dump. The message, if any, goes to the log first.
        /// </summary>
        public static void app_die(string msg = null)
        {
            if (msg != null)
                println(msg);
            throw new ExitException();
        }

        public static void Exit()
        {
            throw new ExitException();
        }
        #endregion
    }
}
