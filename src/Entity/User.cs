/*
 * Account logged into the client; an empty Username means nobody has logged in.
 */
namespace dormevik.Entity
{
    /// <summary>
    /// 软件登录用户
    /// </summary>
    public class User
    {
        public string Username { get; set; } = "";
        public string Status { get; set; }
        public string MobileUrl { get; set; }
        public int SendNum { get; set; }
    }
}
