/*
 * Holds the state of one WeChat web login session. It keeps the three login endpoint strings, the
 * session keys and pass ticket, and the cookie container. It also keeps the logged-in account's
 * profile, the current SyncKey list and the known groups and contacts. MainWindow reads these
 * through WxService.wx.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using dormevik.Entity;

namespace dormevik.Controller
{
    /// <summary>
    /// 微信网页登录会话
    /// </summary>
    public class Wx
    {
        public string initLoginUrl = "https://login.wx.qq.com/jslogin?appid=wx782c26e4c19acffb&fun=new&lang=zh_CN";
        public string qrcodeUrl = "https://login.weixin.qq.com/qrcode/";
        public string longLoginUrl = "https://login.wx.qq.com/cgi-bin/mmwebwx-bin/login";

        public string Uuid { get; set; }
        public string Avatar { get; set; }
        public string Skeys { get; set; }
        public string Wxsid { get; set; }
        public string Wxuin { get; set; }
        public string PassTicket { get; set; }
        public CookieContainer Cookie { get; set; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PYQuanPin { get; set; }
        public string Signature { get; set; }
        public string Sex { get; set; }
        public string RemarkName { get; set; }
        public string RemarkPYQuanPin { get; set; }
        /// <summary>
        /// MainWindow.WxSync replaces this on WxService.wx with the List array of a WebwxSync
        /// reply, and only when that reply's Count is above zero.
        /// </summary>
        public JToken SyncKey { get; set; }
        public string ChatSet { get; set; }
        public string MsgID { get; set; }
        /// <summary>
        /// Starts as an empty list, so loops over the groups run zero times before any are loaded.
        /// </summary>
        public List<WxGroup> WxGroup { get; set; } = new List<WxGroup>();
        public List<WxUser> WeUser { get; set; }
        public int UploadNum { get; set; }
    }
}
