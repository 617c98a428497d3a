/*
 * Checks that DesEncrypt changes JSON containing Chinese text and that DesDecrypt restores it
 * exactly. Input that is not Base64, or Base64 that does not decrypt, must give an empty string.
 */
using dormevik.common;
using Xunit;

namespace dormevik.Tests
{
    public class DesTests
    {
        [Fact]
        public void EncryptedJsonWithChineseComesBackAndBadInputGivesEmpty()
        {
            string json = "{\"name\":\"测试\",\"tkl\":\"买 爽肤水\"}";
            string encrypted = Des.DesEncrypt(json);

            Assert.NotEqual(json, encrypted);
            Assert.Equal(json, Des.DesDecrypt(encrypted));
            Assert.Equal("", Des.DesDecrypt("not base64!"));
            Assert.Equal("", Des.DesDecrypt("AAAAAAAAAAA="));
        }
    }
}
