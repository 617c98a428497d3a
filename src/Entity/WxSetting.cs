/*
 * Sending limits from the site: send cap, excluded group names, minutes between rounds.
 */
namespace dormevik.Entity
{
    /// <summary>
    /// 微信消息发送设置
    /// </summary>
    public class WxSetting
    {
        public int SendNum { get; set; }
        public string AuthGroup { get; set; } = "";
        public int SendRate { get; set; }
    }
}
