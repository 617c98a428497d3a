/*
 * Checks that an ordinary key keeps returning the same WxSetting with its changes, while "null"
 * gives a new one with an empty AuthGroup that is shared afterwards.
 */
using dormevik.common;
using dormevik.Entity;
using Xunit;

namespace dormevik.Tests
{
    public class SingletonTests
    {
        [Fact]
        public void SharesOneInstanceUntilNullReplacesIt()
        {
            WxSetting first = Singleton<WxSetting>.getInstance("");
            first.AuthGroup = "群A";
            Assert.Same(first, Singleton<WxSetting>.getInstance(""));

            WxSetting fresh = Singleton<WxSetting>.getInstance("null");
            Assert.NotSame(first, fresh);
            Assert.Equal("", fresh.AuthGroup);
            Assert.Same(fresh, Singleton<WxSetting>.getInstance(""));
        }
    }
}
