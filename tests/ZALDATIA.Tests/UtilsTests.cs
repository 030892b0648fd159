/*
 * Unit tests for the static Utils helpers: JSON, query strings, MD5, PHP-style integer parsing,
 * Unix timestamps, Chinese-aware length, text cutting and cookies kept in storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZALDATIA;

namespace ZALDATIA.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Json_decodes_to_dictionaries_lists_and_strings_and_round_trips()
        {
            var d = Utils.json_decode("{\"a\":\"x\",\"n\":12,\"b\":true,\"l\":[1.5,{\"k\":null}]}") as Dictionary<string, object>;
            Assert.Equal("x", d["a"]);
            // Numbers decode to their text, and true decodes to "1" rather than to a bool.
            Assert.Equal("12", d["n"]);
            Assert.Equal("1", d["b"]);
            var l = d["l"] as List<object>;
            Assert.Equal("1.5", l[0]);
            Assert.Null((l[1] as Dictionary<string, object>)["k"]);
            // Encoding, decoding and encoding again gives the same text.
            Assert.Equal(Utils.json_encode(d), Utils.json_encode(Utils.json_decode(Utils.json_encode(d))));

            bool success = true;
            // The ref overload returns null on bad JSON and sets success to false instead of
            // throwing.
            Assert.Null(Utils.json_decode("{oops", ref success));
            Assert.False(success);
        }

        [Fact]
        public void Query_string_is_url_encoded()
        {
            var p = new Dictionary<string, object> { { "do", "a b&c" }, { "name", "张" }, { "lat", 31.5 }, { "x", null } };
            // Spaces become %20 rather than +, and non-ASCII text becomes percent-encoded UTF-8
            // bytes. A null value gives an empty value, and the insertion order is kept.
            Assert.Equal("do=a%20b%26c&name=%E5%BC%A0&lat=31.5&x=", Utils.build_query_string(p));
        }

        [Fact]
        public void Md5_is_lowercase_hex()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.md5("abc"));
        }

        [Theory]
        [InlineData("12", 12)]
        [InlineData(" -3 ", -3)]
        [InlineData("12abc", 12)]
        [InlineData("abc", 0)]
        [InlineData("", 0)]
        [InlineData(null, 0)]
        public void Intval_is_php_like(string s, int expected)
        {
            // Surrounding whitespace is ignored and leading digits are parsed. Text with no
            // leading number, an empty string and null all give 0.
            Assert.Equal(expected, Utils.intval(s));
        }

        [Fact]
        public void Timestamps_are_unix_seconds_in_local_time()
        {
            // The conversion takes a local DateTime, so the local time for 1300000000 must map
            // back to it.
            Assert.Equal(1300000000, Utils.ConvertToUnixTimestamp(DateTimeOffset.FromUnixTimeSeconds(1300000000).LocalDateTime));
            var t = new DateTime(2011, 5, 1, 12, 30, 15, DateTimeKind.Local);
            Assert.Equal(t, Utils.ConvertFromUnixTimestamp(Utils.ConvertToUnixTimestamp(t)));
        }

        [Fact]
        public void Chinese_characters_count_two()
        {
            // Two ASCII letters count 1 each and the Chinese character counts 2, so 1 + 1 + 2 = 4.
            Assert.Equal(4, Utils.get_chinese_string_length("ab张"));
        }

        [Fact]
        public void StringCut_shortens_a_single_long_part()
        {
            var tb = new System.Windows.Controls.TextBlock();
            tb.StringCut("abcdefghijklmnopqrstuvwxyz0123");
            // The 30-character text becomes its first 21 characters plus an ellipsis, in one Run.
            Assert.Equal("abcdefghijklmnopqrstu…", ((System.Windows.Documents.Run)tb.Inlines.Single()).Text);
        }

        [Fact]
        public void Cookies_are_kept_in_storage_and_null_clears()
        {
            // Utils keeps no cookie cache: each read comes from isolated storage, as after a restart.
            Utils.cookie("test_cookie", "v1");
            Assert.Equal("v1", Utils.cookie("test_cookie"));
            Utils.cookie("test_cookie", null);
            // After clearing, reading the cookie gives an empty string, not null.
            Assert.Equal("", Utils.cookie("test_cookie"));
        }
    }
}
