namespace dormevik.common
{
    /// <summary>
    /// 配置
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// 网站地址，以 / 结尾
        /// </summary>
        public static string siteUrl = "http://127.0.0.1:8080/";
        /// <summary>
        /// 手机站地址，不以 / 结尾
        /// </summary>
        public static string mobileUrl = "http://127.0.0.1:8080";
        /// <summary>
        /// 群消息内容前的 "@发送人:<br/>"
        /// </summary>
        public static string regx = "^@\\w+:<br/>";
        /// <summary>
        /// 检测网络时 ping 的地址
        /// </summary>
        public static string pingHost = "127.0.0.1";
    }
}
