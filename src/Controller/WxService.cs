/*
 * Drives one chat account from QR login to coupon replies, keeping all session state in the static
 * wx object that every method reads and updates. GetQrcode fetches a uuid and shows its QR image,
 * which lets the Wxlogin loop poll loginThread every two seconds. On a scan, the poll result is
 * either an avatar shown in place of the QR code or a redirect URL. The redirect URL yields
 * session keys, then the fixed sequence WxInit, WebwxStatusnotify, GetContact and Batchgetcontact
 * runs. After that, WebwxUploadmedia asks the site server for a coupon image and text, uploads the
 * image, and sends the image and then the text.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using dormevik.Entity;
using dormevik.common;
using File = System.IO.File;

namespace dormevik.Controller
{
    public class WxService
    {
        /// <summary>
        /// Static, so every WxService instance shares the same session: a value set by one
        /// instance, such as the keys stored by GetWxsid, is seen by all later calls.
        /// </summary>
        public static Wx wx;
        Http http = new Http();
        public WeixinLogin wxlogin;
        public static WxSetting wxSetting;
        User user;
        /// <summary>
        /// Gate for the Wxlogin polling loop; only GetQrcode sets it to true, once a uuid has been
        /// obtained.
        /// </summary>
        bool IsShowqrcode = false;
        MainWindow mainWin = null;

        public WxService(WeixinLogin wxl, MainWindow mw)
        {
            wx = Singleton<Wx>.getInstance("");
            mainWin = mw;
            wxlogin = wxl;
            user = Singleton<User>.getInstance("");
        }

        /// <summary>
        /// Leaves wxlogin and mainWin unset; GetQrcode and loginThread use wxlogin, so they need
        /// the two-argument constructor.
        /// </summary>
        public WxService()
        {
            wx = Singleton<Wx>.getInstance("");
            user = Singleton<User>.getInstance("");
        }

        /// <summary>
        /// Returns the cached uuid unless Isnew is true or none is cached. If the response has no
        /// `uuid = "..."` match, the unmatched group gives an empty string, which is stored and
        /// returned. An empty response returns "" and leaves wx.Uuid unchanged.
        /// </summary>
        public string Getuuid(bool Isnew=false)
        {
            if (Functions.IsNotNull(wx.Uuid) && !Isnew) { return  wx.Uuid; }
            Http http = new Http();
            string resp = http.GetHttp(wx.initLoginUrl, "");
            Logs.WriteFile($"正在获取微信uuid..." + resp);

            if (resp != "")
            {
                Regex reg = new Regex(@"uuid = ""(.+)"";");
                Match m = reg.Match(resp);
                string uuid = m.Groups[1].Value.Trim();
                wx.Uuid = uuid;
                return wx.Uuid;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// On success the QR image is loaded from qrcodeUrl plus the uuid and the polling gate
        /// opens. On failure, the image is hidden and the error text and refresh button are shown,
        /// so the user can call again with Isnew true.
        /// </summary>
        public void GetQrcode(bool Isnew = false)
        {
            string uuid = Getuuid(Isnew);
            if (Functions.IsNotNull(uuid))
            {
                BitmapImage image = new BitmapImage(new Uri(wx.qrcodeUrl + uuid, UriKind.Absolute));
                wxlogin.wxQrcodeImage.Source = image;
                IsShowqrcode = true;
            }
            else
            {                
                wxlogin.wxQrcodeImage.Visibility = Visibility.Hidden;
                wxlogin.qrcodeErrMsg.Visibility = Visibility.Visible;
                wxlogin.RefreshQrcode.Visibility = Visibility.Visible;
            }
        }

        public void Wxlogin()
        {
            // Joining the current thread with a 2000 ms timeout waits two seconds each pass.
            // loginThread only runs once a QR code is on screen.
            while (true)
            {
                if (IsShowqrcode == true)
                {
                    loginThread();
                }
                Thread.CurrentThread.Join(2000);
            }
        }

        /// <summary>
        /// Branches on what WxLoginPoll returned. A string containing "base64" is the scanned
        /// user's avatar; a string containing "https" is the redirect URL issued after
        /// confirmation; an empty string falls through and the loop polls again.
        /// </summary>
        public void loginThread()
        {
            string resp = WxLoginPoll();
            Console.WriteLine("--===--" + resp);

            if (resp.IndexOf("base64") >= 0)
            {
                new Logs(mainWin).WriteLog($"已扫码，获取微信头像..."); Logs.WriteFile($"已扫码，获取微信头像...");
                // The avatar replaces the QR code in the same image control, and the login
                // window's timer is stopped. All UI changes go through dispatchers because this
                // runs on the polling thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        wxlogin.wxQrcodeImage.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BitmapImage image = Functions.Base64ToImage(resp);
                            wxlogin.wxQrcodeImage.Source = image;
                        }));
                    }));
                wxlogin.Dispatcher.BeginInvoke(new Action(() =>
                {
                    wxlogin.timer.Stop();
                }));
            }
            else if (resp.IndexOf("https") >= 0)
            {
                // GetWxsid returns the server's ret code; only "0" means the session keys were
                // stored and the rest of the login can run.
                string wxsid = GetWxsid(resp);
                if (wxsid == "0")
                {
                    // Order matters: WxInit fills wx.Name, wx.SyncKey and wx.ChatSet.
                    // WebwxStatusnotify then uses wx.Name as sender and receiver, and
                    // Batchgetcontact called without arguments builds its group list from
                    // wx.ChatSet.
                    WxInit();
                    wxlogin.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        wxlogin.Close();
                    }));
                    WebwxStatusnotify();
                    GetContact();
                    Batchgetcontact();
                }
                Thread.CurrentThread.Join();
                Thread.CurrentThread.Abort(); //结束线程
            }
        }
        /// <summary>
        /// 开始微信登录
        /// </summary>
        /// <returns></returns>
        public string WxLoginPoll()
        {
            // Long-poll request carrying the uuid and a 13-digit timestamp. loginicon=true asks
            // for the avatar to be included once the code is scanned.
            string timeStamp = Functions.GetTimeStamp(13);
            StringBuilder param = new StringBuilder();
            param.Append(wx.longLoginUrl);
            param.Append("?loginicon=true");//显示微信头像开启
            param.Append("&uuid=" + wx.Uuid);
            param.Append("&tip=0");
            param.Append("&t=" + timeStamp);
            string resp = new Http().GetHttp(param.ToString(), "");
            // The avatar is also kept in wx.Avatar. The greedy capture runs to the last single
            // quote on the line.
            if (resp.IndexOf("userAvatar") >= 0)
            {
                Regex reg = new Regex(@"userAvatar = '(.+)'");
                Match m = reg.Match(resp);
                string Avatar = m.Groups[1].Value.Trim();
                wx.Avatar = Avatar;

                return Avatar;
            }
            else if (resp.IndexOf("redirect_uri") >= 0)
            {
                Regex reg = new Regex(@"redirect_uri=""(.+)""");
                Match m = reg.Match(resp);
                string url = m.Groups[1].Value.Trim();

                return url;
            }

            return "";
        }
        /// <summary>
        /// 获取微信参数 
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetWxsid(string url)
        {
            // The redirect URL returns an XML document whose ret element is read first. Every
            // other element is read by index 0, so each is expected once.
            string result = new Http().RequestWebHttp(url, "GET", false, "", "");

            //解析xml
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(result);
            XmlNodeList ret = xml.GetElementsByTagName("ret");

            if (ret[0].InnerText == "0")
            {
                XmlNodeList skey = xml.GetElementsByTagName("skey");
                XmlNodeList wxsid = xml.GetElementsByTagName("wxsid");
                XmlNodeList wxuin = xml.GetElementsByTagName("wxuin");
                XmlNodeList pass_ticket = xml.GetElementsByTagName("pass_ticket");

                // These four values sign every later request: Skeys, Wxsid and Wxuin go into each
                // BaseRequest, and PassTicket goes into most URLs.
                wx.Skeys = skey[0].InnerText;
                wx.Wxsid = wxsid[0].InnerText;
                wx.Wxuin = wxuin[0].InnerText;
                wx.PassTicket = pass_ticket[0].InnerText;
            }
            else
            {
                XmlNodeList Errmsg = xml.GetElementsByTagName("message");
                new Logs(mainWin).WriteLog(Errmsg[0].InnerText);
            }
            return ret[0].InnerText;
        }

        /// <summary>
        /// 微信登录初始化
        /// </summary>
        public void WxInit()
        {
            //初始化
            StringBuilder param = new StringBuilder();
            // The BaseRequest JSON is built with string.Format, so doubled braces become literal
            // braces. Cookies come from wx.Cookie.
            param.Append("https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxinit?");
            param.Append("r=" + Functions.GetTimeStamp(13));
            param.Append("&lang=zh_CN");
            param.Append("&pass_ticket=" + wx.PassTicket);

            string Params_1 = @"{{""BaseRequest"":{{""Uin"":""{0}"",""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""e626185719744384""}}}}";
            Params_1 = string.Format(Params_1, wx.Wxuin.ToString(), wx.Wxsid.ToString(), wx.Skeys.ToString());
            string Cookies = Functions.GetAllCookies(wx.Cookie).ToString();
            string result = new Http().RequestWebHttp(param.ToString(), "POST", true, Cookies, Params_1);
            new Logs(mainWin).WriteLog("初始化微信");
            JObject jobj = JObject.Parse(result);
            // The account must pass checkWx before its profile, SyncKey list and ChatSet are
            // copied into wx. If it fails, wx is replaced with a fresh object and the Login dialog
            // is shown modally.
            if (jobj["BaseResponse"]["Ret"].ToString() == "0")
            {

                if (checkWx(jobj["User"]["UserName"].ToString(), jobj["User"]["NickName"].ToString()))
                {
                    wx.Name = jobj["User"]["UserName"].ToString();
                    wx.NickName = jobj["User"]["NickName"].ToString();
                    wx.City = "";
                    wx.Province = "";
                    wx.PYQuanPin = jobj["User"]["PYQuanPin"].ToString();
                    wx.Signature = jobj["User"]["Signature"].ToString();
                    wx.Sex = jobj["User"]["Sex"].ToString();
                    wx.RemarkName = jobj["User"]["RemarkName"].ToString();
                    wx.RemarkPYQuanPin = jobj["User"]["RemarkPYQuanPin"].ToString();
                    // SyncKey keeps the raw JSON list of Key/Val pairs; SyncCheck and WebwxSync
                    // serialise it back into their requests.
                    wx.SyncKey = jobj["SyncKey"]["List"];
                    wx.ChatSet = jobj["ChatSet"].ToString();
                }
                else
                {
                    wx = new Wx();
                    Login lw = new Login();
                    lw.mainWin = mainWin;
                    lw.ShowDialog();
                    return;
                }
                WebwxSync();
            }
            else
            {
                new Logs(mainWin).WriteLog("微信初始化失败："+jobj["BaseResponse"]["ErrMsg"]);
                // A failed init also replaces wx, dropping the keys GetWxsid stored.
                wx = new Wx();
            }
        }
        /// <summary>
        /// 开启微信通知
        /// </summary>
        public void WebwxStatusnotify()
        {
            StringBuilder param = new StringBuilder();
            // Code 3 with the account's own name as both FromUserName and ToUserName. ClientMsgId
            // is a 13-digit timestamp. On success the returned MsgID is kept in wx.MsgID,
            // otherwise it is cleared.
            param.Append("https://wx2.qq.com/cgi-bin/mmwebwx-bin/webwxstatusnotify?lang=zh_CN");
            param.Append("&pass_ticket=" + wx.PassTicket);

            string Params_1 = @"{{""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""e373900513760623""}},""Code"":3,""FromUserName"":""{3}"",""ToUserName"":""{4}"",""ClientMsgId"":""{5}""}}";
            Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, wx.Name, wx.Name, Functions.GetTimeStamp(13));
            string Cookies = Functions.GetAllCookies(wx.Cookie).ToString();

            string result = new Http().RequestWebHttp(param.ToString(), "POST", true, Cookies, Params_1);
            JObject jobj = JObject.Parse(result);
            if (jobj["BaseResponse"]["Ret"].ToString() == "0")
            {
                Logs.WriteFile("开启微信状态通知");
                wx.MsgID = jobj["MsgID"].ToString();
            }
            else
            {
                wx.MsgID = "";
            }
        }

        /// <summary>
        /// Returns true only when the site server accepts this chat account for the logged-in user.
        /// Each request sends DES-encrypted JSON in the URL-encoded p parameter. Any status of
        /// false, or a missing Wxuin and Name, gives false.
        /// </summary>
        public bool checkWx(string wxName,string wxNick)
        {
            if(wx.Wxuin=="" && wx.Name == "")
            {
                return false;
            }
            User user = Singleton<User>.getInstance("");
            //判断是否是新的微信，如果是新的微信，添加此微信号；如果不是，则对比用户名是否相同，如果用户名不同，那么提示用户绑定的微信号不是当前微信。
            
            //检测是否有wx信息，如果有则保存之
                JObject _param = new JObject();
                _param.Add("name", user.Username);
                string param = Des.DesEncrypt(_param.ToString());
                string url = Config.siteUrl + "/index.php/Cliented/Api/checkWx?p=" + System.Web.HttpUtility.UrlEncode(param);
                string result = new Http().GetHttp(url, "");
                JObject jobj = JObject.Parse(result);
            
                // When status is true, data.info holds the account already bound to this user. An
                // empty info means none is bound yet, so the current one is saved with saveWx.
                if ((bool)jobj["status"])
                {
                    //检查是否有值，如果有值
                    if (!string.IsNullOrEmpty(jobj["data"]["info"].ToString()))
                    {
                        //判断微信号是否相同，不同的提示
                        if (wx.Name != jobj["data"]["info"]["wx_name"].ToString() && wx.Wxuin != jobj["data"]["info"]["wx_uin"].ToString())
                        {
                            JObject _param2 = new JObject();
                            _param2.Add("name", user.Username);
                            string param2 = Des.DesEncrypt(_param2.ToString());
                            string url2 = Config.siteUrl + "/index.php/Cliented/Api/distinctWx?p=" + System.Web.HttpUtility.UrlEncode(param2);
                            string result2 = new Http().GetHttp(url2, "");
                            JObject jobj2 = JObject.Parse(result2);
                            if (!(bool)jobj2["status"])
                            {
                                return false;
                            }
                        }
                        
                    }
                    else
                    {
                        //如果没有值就保存
                        JObject _param3 = new JObject();
                        _param3.Add("name", user.Username);
                        _param3.Add("wxName", wxName);
                        _param3.Add("wxUin", wx.Wxuin);
                        _param3.Add("wxNick", wxNick);
                        string param3 = Des.DesEncrypt(_param3.ToString());
                        string url3 = Config.siteUrl + "/index.php/Cliented/Api/saveWx?p=" + System.Web.HttpUtility.UrlEncode(param3);
                        string result3 = new Http().GetHttp(url3, "");
                        JObject jobj3 = JObject.Parse(result3);
                        if (!(bool)jobj3["status"])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            
            //如果领取微信信息失败，那么新德微信不可用，则返回false。
            return false;
            
        }
        /// <summary>
        /// 批量获取群聊资料
        /// </summary>
        public Newtonsoft.Json.Linq.JToken Batchgetcontact(string[] users=null,string group="")
        {
            StringBuilder url = new StringBuilder();
            url.Append("https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxbatchgetcontact?");
            url.Append("type=ex");
            url.Append("&r=" + Functions.GetTimeStamp(13));
            url.Append("&lang=zh_CN");
            url.Append("&pass_ticket=" + wx.PassTicket);

            string users_Str = "";
            int count = 0;
            if (users == null)
            {
                if (!String.IsNullOrEmpty(wx.ChatSet))
                {
                    string[] WxGroup = wx.ChatSet.Split(',');
                    foreach (string user in WxGroup)
                    {
                        // For example, a ChatSet of "filehelper,@@a1,@@b2" gives count 2 and two
                        // list entries.
                        if (!string.IsNullOrEmpty(user) && user.Trim().Substring(0, 2) == "@@")
                        {
                            count++;
                            // The quadruple braces survive this Format as double braces, which the
                            // second Format below turns into single ones. For example, @@a1 first
                            // becomes {{"UserName":"@@a1","ChatRoomId":""}}, and then
                            // {"UserName":"@@a1","ChatRoomId":""}.
                            users_Str += string.Format(@"{{{{""UserName"":""{0}"",""ChatRoomId"":""""}}}},", user);
                        }
                    }
                }
            }
            else
            {
                foreach (string user in users)
                {
                    count++;
                    users_Str += string.Format(@"{{{{""UserName"":""{0}"",""EncryChatRoomId"":""{1}""}}}},", user, group);
                }
            }

            // TrimEnd drops the comma left after the last entry; Count must equal the number of
            // entries in List.
            string Params_1 = @"{{""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""{3}""}},""Count"":{4},""List"":[" + users_Str.TrimEnd(',') + "]}}";
            Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, Functions.GetRandom(15), count);
            Logs.WriteFile($"正在获取群信息...");

            string Cookies = Functions.GetAllCookies(wx.Cookie).ToString();

            string result = new Http().RequestWebHttp(url.ToString(), "POST", false, Cookies, Params_1);
            try
            {
                JObject jobj = JObject.Parse(result);
                if (jobj["BaseResponse"]["Ret"].ToString() == "0")
                {
                    foreach (JToken item in jobj["ContactList"])
                    {
                        // Only "@@" names are stored as groups. Duplicates are skipped by
                        // comparing UserName, so repeated calls don't grow wx.WxGroup.
                        if (item["UserName"].ToString().Substring(0, 2) == "@@")
                        {
                            WxGroup wxGroup = new WxGroup
                            {
                                Uin = item["Uin"].ToString(),
                                UserName = item["UserName"].ToString(),
                                NickName = item["NickName"].ToString(),
                                HeadImgUrl = item["HeadImgUrl"].ToString()
                            };

                            if (!wx.WxGroup.Exists(x => x.UserName == wxGroup.UserName))
                            {
                                wx.WxGroup.Add(wxGroup);
                            }
                        }
                    }

                    return jobj["ContactList"];
                }
            }catch(Exception ex)
            {
                Logs.WriteFile(ex.Message);
                return null;
            }
            return null;
        }
        /// <summary>
        /// 获取微信好友
        /// </summary>
        public void GetContact()
        {
            StringBuilder param = new StringBuilder();
            param.Append("https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxgetcontact");
            param.Append("?lang=zh_CN");
            param.Append("&pass_ticket=" + wx.PassTicket);
            param.Append("&r=" + Functions.GetTimeStamp(13));
            param.Append("&seq=0");
            param.Append("&skey=" + wx.Skeys);
            string cookies = Functions.GetAllCookies(wx.Cookie).ToString();

            string result = new Http().RequestWebHttp(param.ToString(), "POST", false, "", "");

            Logs.WriteFile("正在获取联系人信息...");
            JObject jobj = JObject.Parse(result);

            if (jobj["BaseResponse"]["Ret"].ToString() == "0")
            {
                wx.WeUser = new List<WxUser>();
                foreach (JToken item in jobj["MemberList"])
                {
                    if ((int)item["VerifyFlag"] > 0)
                        continue;

                    string nickName = Functions.ReplaceWxNickEmoji(item["NickName"].ToString());
                    WxUser wxUser = new WxUser()
                    {
                        UserName = item["UserName"].ToString(),
                        NickName = nickName,
                        PYQuanPin = item["PYQuanPin"].ToString(),
                        HeadImgUrl = item["HeadImgUrl"].ToString(),
                        Signature = item["Signature"].ToString(),
                        Province = item["Province"].ToString(),
                        City = item["City"].ToString(),
                        KeyWord = item["KeyWord"].ToString(),
                        Status = item["Statues"].ToString(),
                        StatuesDesc = item["Statues"].ToString() == "0" ? "联系人" : "群聊"
                    };
                    //如果是群，则加入群名称
                    if (item["Statues"].ToString() != "0")
                    {
                        WxGroup wxGroup = new WxGroup
                        {
                            Uin = item["Uin"].ToString(),
                            UserName = item["UserName"].ToString(),
                            NickName = item["NickName"].ToString(),
                            HeadImgUrl = item["HeadImgUrl"].ToString()
                        };

                        if (!wx.WxGroup.Contains(wxGroup))
                        {
                            wx.WxGroup.Add(wxGroup);
                        }
                    }
                    wx.WeUser.Add(wxUser);
                }
            }
        }

        #region 消息体
        /// <summary>
        /// 检测是否有新消息
        /// </summary>
        /// <returns></returns>
        public string SyncCheck()
        {
            string syncUrl = "https://webpush.weixin.qq.com/cgi-bin/mmwebwx-bin/synccheck?sid={0}&uin={1}&synckey={2}&r={3}&skey={4}&deviceid={5}";
                     
            string key = "";
            if(wx.SyncKey != null)
            {
                foreach (JToken item in wx.SyncKey)
                {
                    // The pairs are joined with the URL-encoded "|" separator. For example, Key
                    // 1/Val 100 and Key 2/Val 200 give "1_100%7C2_200%7C", and the Replace below
                    // cuts the last separator, giving "1_100%7C2_200".
                    key += item["Key"] + "_" + item["Val"] + "%7C";
                }
            }
            syncUrl = string.Format(syncUrl, wx.Wxsid, wx.Wxuin, Regex.Replace(key, "%7C$", ""),
                Functions.GetTimeStamp(13), wx.Skeys, Functions.GetRandom(15)) + "&_=" + DateTime.Now.Ticks;
            string result = new Http().RequestWebHttp(syncUrl, "GET", false, "", "");
            if (result.IndexOf("synccheck=") > -1)
            {
                string retcode = result.Substring(result.IndexOf("synccheck=") + 10);

                return retcode;
            }

            return "";
        }
        /// <summary>
        /// 获取消息
        /// </summary>
        /// <returns></returns>
        public JObject WebwxSync()
        {
            StringBuilder param = new StringBuilder();
            param.Append("https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxsync");
            param.Append("?sid=" + wx.Wxsid);
            param.Append("&skey=" + wx.Skeys);
            param.Append("&lang=zh_CN");
            param.Append("&pass_ticket=" + wx.PassTicket);

            string Params_1 = @"{{""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""{3}""}},""SyncKey"":{{""Count"":{4},""List"":[{5}]}},""rr"":{6}}}";
            string SyncKey_List = "";
            foreach (JToken item in wx.SyncKey)
            {
                // With the same two pairs, List becomes {"Key":1,"Val":100},{"Key":2,"Val":200}
                // and Count is 2; rr is a 10-digit timestamp.
                SyncKey_List += "{\"Key\":" + item["Key"] + ",\"Val\":" + item["Val"] + "},";
            }
            Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, Functions.GetRandom(15), wx.SyncKey.Count(), SyncKey_List.TrimEnd(','), Functions.GetTimeStamp(10));

            string result = new Http().RequestWebHttp(param.ToString(), "POST", false, "", Params_1);

            JObject jobj = JObject.Parse(result);

            return jobj;
        }
        #endregion

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fromUser"></param>
        /// <param name="toUser"></param>
        /// <param name="sendContent"></param>
        public void SendMsg(
           string content = "",
           string fromUser = "",
           string toUser = "",
           string sendContent = "")

        {
            // Nothing is sent when content or sendContent is empty, or when content equals the
            // account's own name. Type 1 is a text message.
            if (content != "" && content != wx.Name && sendContent != "")
            {                
                StringBuilder param = new StringBuilder();
                param.Append("https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxsendmsg?lang=zh_CN");
                param.Append("&pass_ticket=" + wx.PassTicket);

                string Params_1 = @"{{""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""{3}""}},""Msg"":{{""Type"":1,""Content"":""{4}"",""FromUserName"":""{5}"",""ToUserName"":""{6}"",""LocalID"":""{7}"",""ClientMsgId"":""{8}""}},""Scene"":0}}";
                // A 13-digit timestamp, a literal "0" and a GetRandom(3) value are joined. The
                // same string fills both LocalID and ClientMsgId.
                string timeStamp = Functions.GetTimeStamp(13) + "0" + Functions.GetRandom(3);
                Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, Functions.GetRandom(15), HttpUtility.JavaScriptStringEncode(sendContent), fromUser, toUser, timeStamp, timeStamp);
                
                string result = new Http().RequestWebHttp(param.ToString(), "POST", false, "", Params_1);

                JObject jobj = JObject.Parse(result);
                
            }
        }
                
        /// <summary>
        /// 淘口令消息也发图片
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fromUser"></param>
        /// <param name="toUser"></param>
        /// <param name="isGroup"></param>
        public void WebwxUploadmedia(
            string content = "",
            string fromUser = "",
            string toUser = "",
            bool isGroup = false)
        {
            // Queries that are empty or addressed to the account itself get the "err" text. With
            // an empty content, SendMsg then drops it, so nothing is sent.
            if (content != "" && toUser != wx.Name)
            {
                //获取优惠券信息
                JObject _param = new JObject();
                _param.Add("name", user.Username);
                _param.Add("tkl", content);
                _param.Add("is_group", isGroup);
                string param = Des.DesEncrypt(_param.ToString());
                string url = Config.siteUrl + "index.php/Cliented/Api/img?p=" + System.Web.HttpUtility.UrlEncode(param);
                string result = new Http().GetHttp(url, "");
                JObject jobj = JObject.Parse(result);
                if ((bool)jobj["status"])
                {
                    // DownFile returns the local path of the image named by fileAttr.filename;
                    // that path is uploaded and, after a successful upload, deleted.
                    string fileName = new Http().DownFile(jobj["data"]["imgUrl"].ToString(), jobj["data"]["fileAttr"]["filename"].ToString());
                    
                    string result2 = wxUploadImage(fileName, fromUser, toUser);
                    JObject jobj2 = JObject.Parse(result2);
                    string sendContent = "";
                    // is_tkl separates pasted share codes from keyword searches. For share codes,
                    // selectOk "false" gives "nofind". Otherwise total_results and coupon choose
                    // the template; for example, 5 results and coupon "10" give "tkl_coupon_more".
                    if ((bool)jobj["data"]["is_tkl"])
                    {
                        if (jobj["data"]["selectOk"].ToString() == "false")
                        {
                            //如果没找到，则推荐搜索关键词
                            sendContent = this.sendContent("nofind", 0, "", jobj["data"]["qrcodeShortUrl"].ToString());
                        }
                        else
                        {
                            if (int.Parse(jobj["data"]["total_results"].ToString()) == 1)
                            {
                                if (jobj["data"]["coupon"].ToString() == "")
                                {
                                    sendContent = this.sendContent("tkl_nocoupon_one", 0, "", jobj["data"]["qrcodeShortUrl"].ToString());
                                }
                                else
                                {
                                    sendContent = this.sendContent("tkl_coupon_one", int.Parse(jobj["data"]["total_results"].ToString()), jobj["data"]["coupon"].ToString(), jobj["data"]["qrcodeShortUrl"].ToString());
                                }
                            }
                            else
                            {
                                if (jobj["data"]["coupon"].ToString() == "")
                                {
                                    sendContent = this.sendContent("tkl_nocoupon_more", int.Parse(jobj["data"]["total_results"].ToString()), "", jobj["data"]["qrcodeShortUrl"].ToString());
                                }
                                else
                                {
                                    sendContent = this.sendContent("tkl_coupon_more", int.Parse(jobj["data"]["total_results"].ToString()), jobj["data"]["coupon"].ToString(), jobj["data"]["qrcodeShortUrl"].ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        sendContent = this.sendContent("key_ok", int.Parse(jobj["data"]["total_results"].ToString()), jobj["data"]["coupon"].ToString(), jobj["data"]["qrcodeShortUrl"].ToString(), jobj["data"]["maxCoupon"].ToString(), jobj["data"]["world"].ToString(), jobj["data"]["wuzheUrl"].ToString());
                    }
                    // Only an upload that returned a MediaId leads to sending. Then the file is
                    // deleted, UploadNum is incremented, and the image goes out before the text.
                    if (jobj2["MediaId"].ToString() != "")
                    {
                        File.Delete(fileName); //删除文件 
                        wx.UploadNum += 1;
                        sendImage(jobj2["MediaId"].ToString(), fromUser, toUser);
                        SendMsg(content, fromUser, toUser, sendContent);
                    }
                }
                else
                {
                    // A false status from the site server is answered with the "err" text instead
                    // of an image.
                    string sendContent = this.sendContent("err");
                    SendMsg(content, fromUser, toUser, sendContent);
                }                
            }
            else
            {
                string sendContent = this.sendContent("err");
                SendMsg(content, fromUser, toUser, sendContent);
            }
        }
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fromUser"></param>
        /// <param name="toUser"></param>
        /// <returns></returns>
        public string wxUploadImage(
            string filename,
            string fromUser,
            string toUser)
        {
            // The stream is read once to compute both the MD5 and the length. The digest is
            // written as lowercase two-digit hex, so 16 bytes give a 32-character FileMd5.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hashBytes = md5.ComputeHash(stream);
            long fileSize = stream.Length;
            stream.Close();

            StringBuilder md5str = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                md5str.Append(hashBytes[i].ToString("x2"));
            }

            //开始上传图片获取mediaID
            string uploadUrl = "https://file.wx.qq.com/cgi-bin/mmwebwx-bin/webwxuploadmedia?f=json";

            // An OPTIONS request is sent to the upload URL before the upload itself; its response
            // is kept in check.
            string check = new Http().SendOptionsRequest(uploadUrl);

            // Placeholder {6} fills both TotalLen and DataLen, and StartPos is 0, so the whole
            // file is declared as a single chunk. The raw response is returned for the caller to
            // read MediaId.
            string Params_1 = @"{{""UploadType"":2,""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""{3}""}},""ClientMediaId"":{4},""TotalLen"":{6},""StartPos"":0,""DataLen"":{6},""MediaType"":4,""FromUserName"":""{5}"",""ToUserName"":""{7}"",""FileMd5"":""{8}""}}";
            Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, Functions.GetRandom(15), Functions.GetTimeStamp(13), fromUser, fileSize, toUser, md5str);

            string result = new Http().UploadWXImage(filename, wx.Name, toUser, Params_1, "wx.qq.com");

            return result;
        }
        /// <summary>
        /// 发送图片
        /// </summary>
        /// <param name="MediaId"></param>
        /// <param name="fromUser"></param>
        /// <param name="toUser"></param>
        public string sendImage(
           string MediaId,
           string fromUser,
           string toUser)
        {
            // Type 3 is an image message that refers to an uploaded MediaId. Placeholder {7} fills
            // both LocalID and ClientMsgId with one 13-digit timestamp.
            string weixinurl = "https://wx.qq.com/cgi-bin/mmwebwx-bin/webwxsendmsgimg?fun=async&f=json&lang=zh_CN&pass_ticket=" + wx.PassTicket;


            string Params_1 = @"{{""BaseRequest"":{{""Uin"":{0},""Sid"":""{1}"",""Skey"":""{2}"",""DeviceID"":""{3}""}},""Msg"":{{""Type"":3,""MediaId"":""{4}"",""Content"":"""",""FromUserName"":""{5}"",""ToUserName"":""{6}"",""LocalID"":""{7}"",""ClientMsgId"":""{7}""}},""Scene"":0}}";
            Params_1 = string.Format(Params_1, wx.Wxuin, wx.Wxsid, wx.Skeys, Functions.GetRandom(15), MediaId, fromUser, toUser, Functions.GetTimeStamp(13));

            string result = new Http().RequestWebHttp(weixinurl, "POST", false, "", Params_1);

            return result;
        }
        
        /// <summary>
        /// 获取对应的消息文案
        /// </summary>
        /// <param name="type"></param>
        /// <param name="num"></param>
        /// <param name="coupon"></param>
        /// <param name="qrcodeUrl"></param>
        /// <returns></returns>
        public string sendContent(
            string type,
            int num = 0,
            string coupon = "",
            string qrcodeUrl = "",
            string maxCoupon="",
            string world="",
            string wuzhe="")
        {
            string sendContent = "";
            switch (type)
            {
                case "login":
                    // The "login" text puts qrcodeUrl in both link slots.
                    sendContent = "智能叮当，开启网购省钱之旅，上亿隐藏优惠券，购物不光是省钱，代理更能赚钱，省完再赚，0元代理，永久免费。在群里 @我，发关键词或者商品标题就可以，也可以加我好友，发平台+商品哦，比如“买 爽肤水”\n----------------\n更多尽在："+ qrcodeUrl+"\n----------------\n想赚钱点这里："+ qrcodeUrl+"\n----------------";
                    break;
                case "nofind":
                    sendContent = "抱歉哦，未找到这个商品的优惠券，已为您推荐其他宝贝\n----------------\n" + qrcodeUrl + "\n----------------";
                    break;
                case "tkl_nocoupon_one":
                    sendContent = "亲，该商品没有优惠券，您可以识别二维码继续购买，也可以点击下边链接，查看其他有券的宝贝\n----------------\n" + qrcodeUrl + "\n----------------";
                    break;
                case "tkl_nocoupon_more":
                    sendContent = "亲，这个商品没有优惠券，但是给你找到了【" + num + "个】带优惠券的同类商品，识别二维码或点击下边链接可以看到哦\n----------------\n" + qrcodeUrl + "\n----------------";
                    break;
                case "tkl_coupon_more":
                    sendContent = "恭喜，该商品有【" + coupon + "元】优惠券，还为您找到【" + num + "件】同类商品，识别二维码查看更多";
                    break;
                case "tkl_coupon_one":
                    sendContent = "恭喜，该商品有【" + coupon + "元】优惠券，还为您推荐了更多宝贝，识别二维码查看";
                    break;
                case "key_ok":
                    // "key_ok" is the only template that uses maxCoupon and world. It also repeats
                    // qrcodeUrl.
                    sendContent = "恭喜，找到【" + coupon + "元】优惠券！还有【" + num + "件】同类宝贝！点击查看" + qrcodeUrl + "\n----------------\n推荐搜索："+ world + "\n----------------\n今日大额券【" + maxCoupon + "元】，点击领取击领取" + qrcodeUrl;
                    break;
                case "err":
                    // "err" takes no arguments and builds its help link from Config.mobileUrl.
                    sendContent = "亲，无法为您查询哦，请使用关键词或商品标题来搜索。\n----------------\n使用帮助："+Config.mobileUrl+"/Mobile/Index/help \n----------------";
                    break;
            }
            return sendContent;
        }      
            
    }

}
