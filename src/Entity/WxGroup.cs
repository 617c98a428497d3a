/*
 * One WeChat group known to the client: its ids, display nickname and avatar.
 */
namespace dormevik.Entity
{
    /// <summary>
    /// 微信群
    /// </summary>
    public class WxGroup
    {
        public string Uin { get; set; }
        public string UserName { get; set; }
        public string NickName { get; set; }
        public string HeadImgUrl { get; set; }
    }
}
