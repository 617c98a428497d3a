/*
 * Main window of the client. At construction it deletes a leftover avatar.jpg and runs the update
 * check, which may start an updater and exit. It then opens Login if no site user exists, and
 * exits when there is no network. Once loaded it shows a tray icon and an ad banner and starts two
 * background threads. WxSync polls WeChat and answers group mentions, "买" messages and the owner's
 * start/stop commands; AutoWxSend periodically fetches an offer image and posts it to each group
 * not listed in AuthGroup. Both loops read IsStart, which the startSend button toggles, and share
 * User, WxService.wx and WxService.wxSetting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using dormevik.common;
using dormevik.Controller;
using dormevik.Entity;


namespace dormevik
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        // 状态区变量开始
        private bool IsStart=false;
        // 是否已经发送上级二维码
        private int isHi = 0;
        /// <summary>
        /// Taken in the constructor with Singleton&lt;T&gt;.getInstance(""), the same call Login
        /// uses to fill them.
        /// </summary>
        private User user;
        private Wx wx;
        private WxSetting wxSetting;
        public System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Started in Window_Loaded as background threads, so they do not keep the process alive
        /// after exit.
        /// </summary>
        private Thread tongbuThread;
        private Thread zhudongThread;
        // 状态区变量结束

        public MainWindow()
        {
            InitializeComponent();


            user = Singleton<User>.getInstance("");
            wx = Singleton<Wx>.getInstance("");
            wxSetting = Singleton<WxSetting>.getInstance("");
            // A failed delete of the old avatar.jpg is only logged, so startup continues.
            try
            {
                string dir = System.Environment.CurrentDirectory + "/avatar.jpg";
                if (File.Exists(dir))
                {
                    //存在
                    File.Delete(dir);
                }

            }
            catch(Exception e)
            {
                Logs.WriteFile(e.Message);
            }


            // CheckUpdater runs before login, so a version mismatch starts the updater and exits
            // before any login window appears.
            if (Functions.Isinternet())
            {
                CheckUpdater();

                // Login is modal, so construction waits here until that window closes.
                if (user.Username == "")
                {
                    Login loginWin = new Login();
                    loginWin.mainWin = this;
                    loginWin.ShowDialog();
                }
            }
            else
            {
                Functions.Alert("请确认网络连接是否正常！");
                // Environment.Exit ends the process at once with the current exit code.
                Environment.Exit(Environment.ExitCode);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Label_MouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts on the Name of the clicked element; names that are not listed, such as
            // updateOffer, do nothing, and the event is marked handled in every case.
            FrameworkElement clickElem = e.Source as FrameworkElement;

            switch (clickElem.Name)
            {
                case "login":
                    new Logs(this).WriteLog("正在登录程序...");
                    Login loginWin = new Login();
                    loginWin.mainWin = this;
                    loginWin.ShowDialog();
                    break;
                case "register":
                    Functions.OpenUrl(Config.siteUrl + "?s=Home/Index/index");
                    break;
                case "updateOffer":
                    break;

                case "adBottom":
                    System.Diagnostics.Process.Start(Config.siteUrl);
                    break;
                case "help":
                    System.Diagnostics.Process.Start(Config.siteUrl + "/Index/Index/help.html");
                    break;
            }
            e.Handled = true;
        }


      
        
        /// <summary>
        /// Button_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Every button action needs a site user with a non-empty Username whose Status is not
            // "0"; only then is the element name switched on.
            var clickElem = e.Source as FrameworkElement;
            if (user == null || user.Username == "")
            {
                Functions.Alert("请登录");
            }
            else if (user.Status == "0")
            {
                Functions.Alert("您的帐号还没有审核通过，请耐心等待");
            }
            else
            {
                switch (clickElem.Name)
                {
                    case "loginQQ":
                        break;
                        
                    case "loginWeixin":
                        if (user.Username == "")
                        {
                            Functions.Alert("请先登录软件");
                            break;
                        }
                        // WeixinLogin receives this window and is shown modally, so the click
                        // handler waits until it closes.
                        WeixinLogin weixinLogin = new WeixinLogin(this);
                        weixinLogin.ShowDialog();

                        break;
                        
                    case "sendSetting":
                        
                        break;

                    case "loginManage":
                        Process.Start(Config.siteUrl);

                        break;

                    // 开始发送开始
                    case "startSend":

                        // Sending needs a WxService.wxSetting with a non-zero SendNum; Login
                        // supplies it.
                        if (WxService.wxSetting == null || WxService.wxSetting.SendNum == 0)
                        {
                            Functions.Alert("请先设置微信消息发送设置");
                        }
                        else
                        {
                            // The button caption holds the toggle state. "开始发送" turns IsStart on
                            // and the button red; any other caption turns it off and back to blue.
                            // Both loop threads read IsStart, so they see the change on their next
                            // pass.
                            if (startSend.Content.ToString() == "开始发送")
                            {
                                IsStart = true;
                                startSend.Content = "停止发送";
                                startSend.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(247, 76, 76));
                                new Logs(this).WriteLog("开始发送：已开始自动发送商品");

                                // isHi makes this greeting run only on the first start while the
                                // window exists; later starts skip it.
                                if (isHi == 0)
                                {
                                    Logs.WriteFile("开始发送：已开始自动发送商品");

                                    // sendContent receives the user's MobileUrl, and the string it
                                    // returns is later sent as the text of the greeting.
                                    string imgUrl = new WxService().sendContent("login", 0, "", user.MobileUrl, "", "", "");

                                    // When no WeChat session object exists yet,
                                    // Batchgetcontact(null, "") is called before
                                    // WxService.wx.WxGroup is walked.
                                    if (WxService.wx ==null)
                                    {
                                        new WxService().Batchgetcontact(null, "");
                                    }
                                    string[] authGroups= {};

                                    // AuthGroup is a comma-separated list of group nicknames. For
                                    // example, "A,B" gives {"A","B"}. An empty string leaves the
                                    // array empty, so no group is excluded.
                                    if (WxService.wxSetting.AuthGroup != "")
                                    {
                                        authGroups = WxService.wxSetting.AuthGroup.Split(',');
                                    }
                                    
                                    foreach (WxGroup mVal in WxService.wx.WxGroup)
                                    {
                                        // The greeting goes only to groups that are not in
                                        // authGroups and whose nickname is exactly "示例渠道群".
                                        if (!authGroups.Contains(mVal.NickName))
                                            if(mVal.NickName=="示例渠道群")
                                            new WxService().SendMsg("1", WxService.wx.Name, mVal.UserName, imgUrl);
                                    }
                    
                                    isHi = 1;
                                }
                                
                            }
                            else
                            {
                                IsStart = false;
                                startSend.Content = "开始发送";
                                startSend.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(7, 76, 192));
                                new Logs(this).WriteLog("停止发送：自动发送已停止");
                            }
                        
                        }
                        break;

                    // Builds one "UserName:…,NickName:…" line per known group and shows them in
                    // one alert, or says there are no groups.
                    case "seeGroup":
                        string groupText = "";
                        foreach (WxGroup mVal in WxService.wx.WxGroup)
                        {
                            groupText += "UserName:" + mVal.UserName + ",NickName:" + mVal.NickName + "\n";
                        }
                        if (groupText == "")
                        {
                            Functions.Alert("没有渠道群组");
                        }
                        else
                        {
                            Functions.Alert(groupText);
                        }
                        break;
                }

            }
            
            e.Handled = true;
        }
        /// <summary>
        /// 微信状态区开始
        /// </summary>
        private void WxSync()
        {
            // Runs forever on tongbuThread. Each pass first checks that WxService.wx has a Name
            // and NickName, then calls SyncCheck. A retcode other than "0" reopens WeixinLogin,
            // and a selector of 2 or more fetches new messages with WebwxSync. Each pass ends with
            // a two-second wait.
            WxService wis = new WxService(null,this);

            while (true)
            {
                if (WxService.wx != null && WxService.wx.Name != null && WxService.wx.NickName != null)
                {

                    // An empty SyncCheck reply skips the rest of the pass.
                    string sync = wis.SyncCheck();
                    if (sync != "")
                    {
                        System.Console.WriteLine(sync);
                        JObject syncJson = JObject.Parse(sync);
                        if (syncJson["retcode"].ToString() != "0")
                        {
                            Logs.WriteFile("登录失效，请重新登录微信");
                            Functions.Alert("登录失效，请重新登录微信");
                            // WeixinLogin is shown modally on this thread, so the polling loop
                            // stops until that window closes; after that the pass continues with
                            // the same reply.
                            wx = Singleton<Wx>.getInstance("null");
                            wxSetting = Singleton<WxSetting>.getInstance("null");
                            WeixinLogin weixinLogin = new WeixinLogin(this);
                            weixinLogin.thread = null;
                            weixinLogin.ShowDialog();
                        }
                        new Logs(this).WriteLog("登录状态：正常...");
                        // Only a selector of 2 or more leads to WebwxSync; lower values end the
                        // pass after the status log.
                        if ((int)syncJson["selector"] >= 2)
                        {
                            JObject webwxsyncJson = wis.WebwxSync();
                            // A reply without SyncKey is retried once; if the key is still
                            // missing, the null-conditional read leaves the Count check false.
                            if (webwxsyncJson["SyncKey"] == null)
                            {
                                webwxsyncJson = wis.WebwxSync();
                            }
                            if ((int?)webwxsyncJson["SyncKey"]?["Count"] > 0)
                            {
                                // The stored key list is replaced only when the reply's Count is
                                // above zero.
                                WxService.wx.SyncKey = webwxsyncJson["SyncKey"]["List"];

                            }
                            if ((int?)webwxsyncJson["AddMsgCount"] > 0)
                            {
                                JToken AddMsgListJson = webwxsyncJson["AddMsgList"];
                                // 微信状态区开始
                                if (IsStart)
                                {
                                    foreach (var item in AddMsgListJson)
                                    {
                                        // Only items with MsgType "1" are handled, and each
                                        // handled item is followed by a one-second pause.
                                        if (item["MsgType"].ToString() == "1")
                                        {
                                            string fromUserName = item["FromUserName"].ToString();
                                            string toUserName = item["ToUserName"].ToString();
                                            // Text matching Config.regx is replaced with an empty
                                            // string before any matching.
                                            string content = Functions.GetStringReplace(item["Content"].ToString(), "", Config.regx);
                                            // A "@@" prefix on either side marks a group chat.
                                            // Substring(0, 2) needs both names to be at least two
                                            // characters long.
                                            if (fromUserName.Substring(0,2) == "@@" || toUserName.Substring(0, 2) == "@@")
                                            { 
                                                        string displayName = "";
                                                        string[] userNames = { WxService.wx.Name };
                                                        // Looks up this account inside the sending group, so
                                                        // its group display name can be used to match
                                                        // mentions.
                                                        JToken getJson = wis.Batchgetcontact(userNames, fromUserName);
                                                        if (getJson != null)
                                                        {
                                                            foreach (JToken mVal in getJson)
                                                            {
                                                                if (mVal["UserName"].ToString() == WxService.wx.Name)
                                                                {
                                                                    displayName = mVal["DisplayName"].ToString();
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                Logs.WriteFile("接收消息：微信群");
                                                new Logs(this).WriteLog("接收消息：微信群");
                                                // The mention is "@" plus the group display name, or
                                                // the nickname when none was found. For example,
                                                // display name "Bot" gives "@Bot".
                                                string searchString = "@" + (displayName != "" ? displayName : WxService.wx.NickName);
                                                // Only a mention in a message addressed to this
                                                // account gets a reply. The text after the first
                                                // mention is trimmed, so "@Bot shoes" leaves
                                                // "shoes". Functions.GetTkl then checks it before
                                                // WebwxUploadmedia answers into the group.
                                                if (content.IndexOf(searchString) != -1 && toUserName == WxService.wx.Name)
                                                {
                                                            content = content.Substring(content.IndexOf(searchString) + searchString.Length).Trim();
                                                            if (Functions.GetTkl(content))
                                                            {
                                                                wis.WebwxUploadmedia(content, toUserName , fromUserName, true);
                                                                new Logs(this).WriteLog("发送商品：被动发送");
                                                                Logs.WriteFile("发送商品：被动发送");
                                                            }
                                                        

                                                    }

                                                // Messages sent by this account act as commands.
                                                // Exactly "结束叮当" or "开始叮当" in a known group calls
                                                // setGroupBanSend with that group's nickname.
                                                if (fromUserName == WxService.wx.Name)
                                                {
                                                    if (content == "结束叮当")
                                                    {
                                                        foreach (WxGroup mVal in WxService.wx.WxGroup)
                                                        {
                                                            if (mVal.UserName == toUserName)
                                                            {
                                                                setGroupBanSend(mVal.NickName, "end", toUserName);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (content == "开始叮当")
                                                    {
                                                        foreach (WxGroup mVal in WxService.wx.WxGroup)
                                                        {
                                                            if (mVal.UserName == toUserName)
                                                            {
                                                                setGroupBanSend(mVal.NickName, "start", toUserName);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                new Logs(this).WriteLog("接收消息：个人消息");
                                                // A private message is answered only when it
                                                // contains a space and its first word is "买". The
                                                // regex match starts at the first whitespace, so "买
                                                // shoes" yields " shoes" with the leading space
                                                // kept.
                                                if (!(content.IndexOf(' ') == -1))
                                                {
                                                    string[] cnts = content.Split(' ');
                                                    if (cnts[0] == "买")
                                                    {
                                                        string pattern = "\\s(.*)";
                                                        Regex rgx = new Regex(pattern);
                                                        Match match = rgx.Match(content);
                                                        Console.WriteLine("分割后的内容：" + match);
                                                        content = match.ToString();
                                                        // The false flag marks a private reply, unlike the
                                                        // true passed for group mentions.
                                                        wis.WebwxUploadmedia(content, toUserName, fromUserName, false);                                                
                                                        new Logs(this).WriteLog("发送商品：回复商品信息");
                                                    }
                                                }

                                                
                                            }

                                            Thread.Sleep(1000);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                // Join with a timeout on the current thread works as a two-second sleep between
                // polls.
                System.Threading.Thread.CurrentThread.Join(2000);
            }
        }


        /// <summary>
        /// 自动发送商品
        /// </summary>
        private void AutoWxSend()
        {
            // Runs forever on zhudongThread. While IsStart is set and the user's SendNum is below
            // the setting's SendNum, it asks the site for an offer and downloads its image. For
            // each group not excluded by AuthGroup it uploads and sends the image, then reports
            // the send so the server returns the new count. When the cap is reached it alerts and
            // waits until the next local midnight. Each pass ends with a wait of SendRate minutes.
            WxService wis = new WxService(null, this);

            while (true)
            {
                if (IsStart)
                {

                    // The cap compares the server-kept user.SendNum with the setting's SendNum; a
                    // cap of 0 or a missing setting sends nothing and skips the midnight wait.
                    if (WxService.wxSetting != null && WxService.wxSetting.SendNum > 0 && user.SendNum < WxService.wxSetting.SendNum)
                    {
                        JObject jo = new JObject();
                        jo.Add("username", user.Username);
                        string pdata = Des.DesEncrypt(jo.ToString());

                        string url = Config.siteUrl + "index.php/Cliented/Api/getAutoSendOffer?p=" + HttpUtility.UrlEncode(pdata);
                        string callString = new Http().GetHttp(url, "");
                        try
                        {
                            JObject jText = JObject.Parse(callString);
                            if ((bool)jText["status"])
                            {
                                // The image is downloaded once per round, under the filename from
                                // fileAttr, and the same path is used for every group.
                                var path = new Http().DownFile(jText["data"]["imgUrl"].ToString(), jText["data"]["fileAttr"]["filename"].ToString());

                                foreach (WxGroup mVal in WxService.wx.WxGroup)
                                {
                                    // The exclusion list comes from this window's wxSetting field
                                    // and is rebuilt for each group.
                                    string[] authGroups = { };
                                    if (wxSetting.AuthGroup != "")
                                    {
                                        authGroups = wxSetting.AuthGroup.Split(',');
                                    }

                                    if (!authGroups.Contains(mVal.NickName))
                                    {
                                        string resultStr = wis.wxUploadImage(path, WxService.wx.Name, mVal.UserName);

                                        
                                        new Logs(this).WriteLog("发送商品：主动发送");
                                        JObject uplaodJo = JObject.Parse(resultStr);

                                        // A non-empty MediaId from the upload is needed before the
                                        // image can be sent; a BaseResponse.Ret of "0" counts as a
                                        // successful send.
                                        if (uplaodJo["MediaId"].ToString() != "")
                                        {
                                            string resultSentImage = wis.sendImage(uplaodJo["MediaId"].ToString(), WxService.wx.Name, mVal.UserName);


                                            JObject sendJo = JObject.Parse(resultSentImage);
                                            if (sendJo["BaseResponse"]["Ret"].ToString() == "0")
                                            {
                                                //增加发送数量
                                                JObject jo2 = new JObject();
                                                jo2.Add("username", user.Username);
                                                string pdata2 = Des.DesEncrypt(jo2.ToString());

                                                string url2 = Config.siteUrl + "index.php/Cliented/Api/updateSendNum?p=" + HttpUtility.UrlEncode(pdata2);
                                                string callString2 = new Http().GetHttp(url2, "");

                                                JObject jText2 = JObject.Parse(callString2);
                                                // The server's sendnum replaces the local count, so
                                                // the cap check at the top of the loop follows the
                                                // server.
                                                if ((bool)jText2["status"])
                                                {
                                                    user.SendNum = int.Parse(jText2["data"]["sendnum"].ToString());
                                                }
                                            }

                                        }

                                    }
                                    // A five-second pause follows every group, excluded ones
                                    // included.
                                    Thread.Sleep(5000);
                                }

                            }
                        }
                        catch(Exception e)
                        {
                            // Any parse or network error in the round is only logged; the loop
                            // goes on to its wait.
                            Logs.WriteFile(e.Message);
                        }

                }
                else
                    {
                        // The alert is raised from this background thread; then the thread waits
                        // until midnight.
                        Functions.Alert("消息发送数量达到上限");

                        int still_seconds;
                        DateTime today = System.DateTime.Now;
                        // tom is tomorrow's date at 00:00, rebuilt from its short date string. For
                        // example, at 23:59:30 the wait is 30 seconds, rounded up to whole
                        // seconds.
                        DateTime tom = System.DateTime.Parse(System.DateTime.Now.AddDays(1).ToShortDateString());
                        still_seconds = (int)Math.Ceiling(tom.Subtract(today).TotalSeconds);
                        System.Threading.Thread.CurrentThread.Join(still_seconds*1000);
                        

                    }
                }
                
                // SendRate is in minutes: 3 gives a wait of 180000 ms, and a null setting falls
                // back to 5 minutes.
                int num = WxService.wxSetting == null ? 5 : WxService.wxSetting.SendRate;
                System.Threading.Thread.CurrentThread.Join(num*1000*60);
            }
        }


        /// <summary>
        /// Fetches the ad list and sets the banner to each image ad in turn, so the last image ad
        /// in the list is the one shown. Image paths are appended to Config.siteUrl.
        /// </summary>
        private void GetAd()
        {
            string callString = new Http().GetHttp(Config.siteUrl+"index.php/Cliented/Api/getAd","");

            JObject jo = JObject.Parse(callString);

            if (jo["data"] != null && jo["data"]["adlist"] != null)
            {
                foreach (var item in jo["data"]["adlist"])
                {

                    if (item["ad_type"].ToString()=="image")
                    {
                        BitmapImage bgimg = new BitmapImage(new Uri(Config.siteUrl + item["ad_content"].ToString(), UriKind.Absolute));
                        this.bannerImage.Source = bgimg;
                    }

                }


              
            }
        }


        /// <summary>
        /// Reports a start or end command for one group to the site. On success it posts a
        /// confirmation text into that group and replaces WxService.wxSetting.AuthGroup with the
        /// server's group list. An empty groupName does nothing.
        /// </summary>
        private void setGroupBanSend(string groupName="", string type = "start", string UserName="")
        {
            if (groupName != "")
            {
                JObject jo = new JObject();
                jo.Add("name", user.Username);
                jo.Add("groupName", groupName);
                jo.Add("type", type);
                
                string pdata = Des.DesEncrypt(jo.ToString());

                string url = Config.siteUrl + "/index.php/Cliented/Api/setGroupBanSend?p=" + HttpUtility.UrlEncode(pdata);
                string callString = new Http().GetHttp(url, "");
                JObject jText = JObject.Parse(callString);
                Console.WriteLine(jText);
                if ((bool)jText["status"])
                {
                    // "end" posts the stop notice; any other type posts the start notice.
                    if (type=="end")
                    {
                        new Logs(this).WriteLog("已限制发送消息，群名：" + groupName);
                        new WxService().SendMsg("1", WxService.wx.Name, UserName, "已经取消对本群的发送，@我+关键词 仍然可以找商品");
                    }
                    else
                    {
                        new Logs(this).WriteLog("发送消息限制已取消，群名：" + groupName);
                        new WxService().SendMsg("1", WxService.wx.Name, UserName, "开启对本群的发送，我会给大家推荐优惠的商品，@我+关键词 仍然可以找商品");
                    }

                    WxService.wxSetting.AuthGroup = jText["data"]["groups"].ToString();
                }

            }
        }
        /// <summary>
        /// 把窗体折叠到状态栏
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled, so the window close button only hides the window to the tray;
            // the process ends through the tray menu's exit item.
            e.Cancel = true;
            this.Hide();
            this.ShowInTaskbar = false;
            notifyIcon.BalloonTipText = "程序在此运行";
            notifyIcon.ShowBalloonTip(3000);//显示托盘气泡提示消息：提示消息，停留时间
        }

        /// <summary>
        /// 托盘图标开始
        /// </summary>
        private void WinIcon()
        {
            // 托盘图标开始
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            // The tray uses the icon associated with the running executable.
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);//设置托盘图标
            notifyIcon.Visible = true;//显示托盘图标
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(
                new System.Windows.Forms.MenuItem[]
                {
                                                        new System.Windows.Forms.MenuItem("隐藏窗体",
                    (object sender,EventArgs args)=>
                    {
                        this.Visibility=Visibility.Hidden;
                        this.ShowInTaskbar = false;
                    }
                    ),
                                                        new System.Windows.Forms.MenuItem("打开窗体",
                    (object sender,EventArgs args)=>
                    {
                        this.Visibility=Visibility.Visible;
                        this.ShowInTaskbar = true;
                        this.Activate();
                    }
                    ),
                                                        new System.Windows.Forms.MenuItem("退出程序",
                    (object sender,EventArgs args)=>
                       {
                                // The tray icon is disposed before the process exits, so it does
                                // not remain in the notification area.
                                notifyIcon.Dispose();
                                Environment.Exit(Environment.ExitCode);
                                System.Windows.Application.Current.Shutdown();           
                           }
                    )
                }
            );

            // Double-clicking the tray icon restores the window, the same as the "打开窗体" menu item.
            notifyIcon.MouseDoubleClick += (object sender, System.Windows.Forms.MouseEventArgs args) =>
            {
                this.Visibility = Visibility.Visible;
                this.ShowInTaskbar = true;
                this.Activate();
            };
        }


        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // WinIcon must run before the window can be closed, because Window_Closing uses
            // notifyIcon.
            new Logs(this).WriteLog("启动程序");
            // 托盘图标
            WinIcon();
            //获取广告图
            GetAd();


            tongbuThread = new Thread(WxSync);
            // STA lets WxSync open WeixinLogin, a WPF window, from this thread.
            tongbuThread.SetApartmentState(ApartmentState.STA);
            tongbuThread.IsBackground = true;
            tongbuThread.Start();

            zhudongThread = new Thread(AutoWxSend);
            zhudongThread.SetApartmentState(ApartmentState.STA);
            zhudongThread.IsBackground = true;
            zhudongThread.Start();
        }

        

        /// <summary>
        /// Compares the text of version.txt in the working directory with the server's version; a
        /// missing file counts as an empty version. Any difference, not only a newer server
        /// version, copies AutoUpdater.exe into an update subfolder, starts it with quoted
        /// arguments and exits. It returns true when no update is started.
        /// </summary>
        bool CheckUpdater()
        {
            string currentVersion = "";
            string currentPath = System.Environment.CurrentDirectory + "/version.txt";
            if (System.IO.File.Exists(currentPath))
            {
                
                currentVersion = System.IO.File.ReadAllText(currentPath);
            }

            string callString = new Http().GetHttp(Config.siteUrl+"Cliented/Api/getVersion","");

            JObject jo = JObject.Parse(callString);
            if ((bool)jo["status"])
            {
                //版本号不一致
                if (currentVersion != jo["data"]["version"].ToString())
                {
                    //先复制更新程序

                    string exePath = System.Reflection.Assembly.GetEntryAssembly().Location.Substring(0, System.Reflection.Assembly.GetEntryAssembly().Location.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    // exePath is the entry assembly's folder, cut at the last directory separator.
                    string updatePath = Path.Combine(exePath, "update");

                    //检查更新程序目录是否存在
                    if (!Directory.Exists(updatePath))
                    {
                        Directory.CreateDirectory(updatePath);
                    }

                    string updateAutoPath= Path.Combine(updatePath, "AutoUpdater.exe");
                    // The copy overwrites any earlier AutoUpdater.exe in the update folder.
                    System.IO.File.Copy(Path.Combine(exePath,"AutoUpdater.exe"),updateAutoPath,true);

                    //打开更新程序,传参(旧的版本号，当前版本号,下载链接，更新文件，软件安装位置，安装包的md5值)
                    string param = QuoteArgument(currentVersion) +" "+ QuoteArgument(jo["data"]["version"].ToString()) + "  https://downloads.example " + QuoteArgument(jo["data"]["uploadFile"].ToString()) + " " +  QuoteArgument(exePath) + " " + QuoteArgument(jo["data"]["fileMd5"].ToString()) + " ";
                    Console.WriteLine(param);
                    // The arguments are the old version, the new version, a download base, the
                    // update file, the install folder and the package MD5. All are quoted except
                    // the download base.
                    Process.Start(updateAutoPath , param);

                    Environment.Exit(Environment.ExitCode);
                    Application.Current.Shutdown();

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps a value in double quotes under the Windows command-line rules: backslashes are
        /// doubled only before a quote or the closing quote, and each quote is escaped. For
        /// example, C:\dir\ becomes "C:\dir\\", and a"b becomes "a\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty input returns an empty string with no surrounding quotes.
                return value ?? "";
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are only counted here; they are written once the next character
                // shows whether they need doubling.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1: n escaped pairs plus one
                    // that escapes the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the last one does not escape the closing quote.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
