/*
 * Pins down Functions helpers used on chat text: which messages GetTkl accepts, how
 * GetStringReplace strips the group sender prefix or replaces one chosen match, emoji spans
 * dropped from nicknames, GetRandom's digit strings, and reading cookies back.
 */
using System.Net;
using System.Text.RegularExpressions;
using dormevik.common;
using Xunit;

namespace dormevik.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void GetTklRefusesBareShareCodesAndLinks()
        {
            // A share code alone, a link alone, or both together are refused; with a bracketed
            // title in front, or as plain keywords, the text is accepted.
            Assert.False(Functions.GetTkl("€Ab1Cd2Ef3Gh€"));
            Assert.False(Functions.GetTkl("https://m.tb.cn/h.abc"));
            Assert.False(Functions.GetTkl("€Ab1Cd2Ef3Gh€ https://m.tb.cn/h.abc"));
            Assert.True(Functions.GetTkl("【补水保湿爽肤水】€Ab1Cd2Ef3Gh€ https://m.tb.cn/h.abc"));
            Assert.True(Functions.GetTkl("爽肤水"));
        }

        [Fact]
        public void GetStringReplaceStripsTheGroupSenderPrefix()
        {
            Assert.Equal("结束叮当", Functions.GetStringReplace("@0f3a9b7c2d:<br/>结束叮当", "", Config.regx));
            Assert.Equal("@小明\u2005爽肤水", Functions.GetStringReplace("@a1b2c3:<br/>@小明\u2005爽肤水", "", Config.regx));
            Assert.Equal("买 爽肤水", Functions.GetStringReplace("买 爽肤水", "", Config.regx));
        }

        [Fact]
        public void GetStringReplaceReplacesOnlyTheChosenMatch()
        {
            // Worked cases: in "a1b1c1" index 2 replaces the second "1", giving "a1bXc1"; "a1b1"
            // has only two matches, so index 3 leaves it unchanged.
            Assert.Equal("a1bXc1", Functions.GetStringReplace("a1b1c1", "X", "1", 2, 0, false));
            Assert.Equal("aXb", Functions.GetStringReplace("a1b", "X", "1", 1, 1, false));
            Assert.Equal("a1b1", Functions.GetStringReplace("a1b1", "X", "1", 3, 0, false));
        }

        [Fact]
        public void ReplaceWxNickEmojiDropsEmojiSpans()
        {
            Assert.Equal("小明", Functions.ReplaceWxNickEmoji("小明<span class=\"emoji emoji1f600\"></span>"));
        }

        [Fact]
        public void GetRandomPrefixesOnlyTheFifteenDigitDeviceId()
        {
            // Only length 15 gets an "e" prefix, making 16 characters; length 3 gives bare digits.
            // Two 15-digit calls are expected to differ.
            Assert.Matches(new Regex("^e[0-9]{15}$"), Functions.GetRandom(15));
            Assert.Matches(new Regex("^[0-9]{3}$"), Functions.GetRandom(3));
            Assert.NotEqual(Functions.GetRandom(15), Functions.GetRandom(15));
        }

        [Fact]
        public void CookiesFromSetCookieAreReadBack()
        {
            CookieContainer cookies = Functions.SetCookie("a=1; webwx_data_ticket=T1;");

            Assert.Equal("T1", Functions.GetCookieBykey(cookies, "webwx_data_ticket"));
            // A missing cookie gives "" rather than null, and GetAllCookies(null) also gives an
            // empty string.
            Assert.Equal("", Functions.GetCookieBykey(cookies, "none"));
            string all = Functions.GetAllCookies(cookies).ToString();
            Assert.Contains("a=1;", all);
            Assert.Contains("webwx_data_ticket=T1;", all);
            Assert.Equal("", Functions.GetAllCookies(null).ToString());
        }
    }
}
