/*
 * Passes each InlineData row's type code and string to Checker.check and compares the ERR_CODE of
 * the result, so each row pins one boundary or rule of one field type; an unknown type code is
 * expected to throw ExitException.
 */
using Xunit;
using ZALDATIA;

namespace ZALDATIA.Tests
{
    public class CheckerTests
    {
        [Theory]
        [InlineData("  ", Checker.RET_NOT_NULL)]
        [InlineData("a@b.c", Checker.RET_LENGTH_MIN)]
        [InlineData("not-an-email", Checker.RET_FORMAT_ERROR)]
        [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa@b.com", Checker.RET_LENGTH_MAX)]
        [InlineData(" Li.Lei@Mail.com ", Checker.RET_OK)]
        public void Email_is_trimmed_and_checked_for_length_and_format(string val, int code)
        {
            Assert.Equal(code, Checker.check(Checker.TYPE_EMAIL, val).ERR_CODE);
        }

        /// <summary>
        /// Chinese counts double: "abc" (3) is too short while "张三" (2×2=4) passes, so the minimum
        /// is 4; seven Chinese (14) pass and eight (16) fail, as do 15 letters.
        /// </summary>
        [Theory]
        [InlineData("abc", Checker.RET_LENGTH_MIN)]
        [InlineData("张三", Checker.RET_OK)]
        [InlineData("abcd", Checker.RET_OK)]
        [InlineData("abcdefghijklmno", Checker.RET_LENGTH_MAX)]
        [InlineData("一二三四五六七", Checker.RET_OK)]
        [InlineData("一二三四五六七八", Checker.RET_LENGTH_MAX)]
        public void Nickname_counts_chinese_as_two(string val, int code)
        {
            Assert.Equal(code, Checker.check(Checker.TYPE_NICKNAME, val).ERR_CODE);
        }

        /// <summary>
        /// " ab " passes though trimmed it would be two characters; the 3/4 and 5/6 pairs mark each
        /// account name's minimum, and 17 letters exceed the password's maximum.
        /// </summary>
        [Theory]
        [InlineData(Checker.TYPE_PASSWORD, "", Checker.RET_NOT_NULL)]
        [InlineData(Checker.TYPE_PASSWORD, " ab ", Checker.RET_OK)]
        [InlineData(Checker.TYPE_PASSWORD, "abcdefghijklmnopq", Checker.RET_LENGTH_MAX)]
        [InlineData(Checker.TYPE_SndaUserName, "abc", Checker.RET_LENGTH_MIN)]
        [InlineData(Checker.TYPE_SndaUserName, "abcd", Checker.RET_OK)]
        [InlineData(Checker.TYPE_SinaUserName, "abcde", Checker.RET_LENGTH_MIN)]
        [InlineData(Checker.TYPE_SinaUserName, "abcdef", Checker.RET_OK)]
        public void Password_and_account_names_are_checked_untrimmed(int type, string val, int code)
        {
            Assert.Equal(code, Checker.check(type, val).ERR_CODE);
        }

        [Fact]
        public void Unknown_type_ends_the_app()
        {
            Assert.Throws<ExitException>(() => Checker.check(99, "x"));
        }
    }
}
