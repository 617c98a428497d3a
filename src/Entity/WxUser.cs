/*
 * Profile of one WeChat contact: its session UserName, nickname, full pinyin, avatar link,
 * signature and region, plus keyword and status text fields.
 */
namespace dormevik.Entity
{
    /// <summary>
    /// 微信联系人
    /// </summary>
    public class WxUser
    {
        public string UserName { get; set; }
        public string NickName { get; set; }
        public string PYQuanPin { get; set; }
        public string HeadImgUrl { get; set; }
        public string Signature { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string KeyWord { get; set; }
        public string Status { get; set; }
        public string StatuesDesc { get; set; }
    }
}
