/*
 * Logs the user into the site account. The username and password are put in a JSON object, passed
 * through Des.DesEncrypt and URL-encoded into the p query parameter of the login request. On a
 * true status the reply fills the shared User and WxSetting singletons, hands the setting to
 * WxService, updates the owning MainWindow's labels and closes this window. Otherwise the server's
 * msg text is shown. mainWin must be set before the window is shown, because the success path
 * calls its Dispatcher.
 */
using System;
using System.Web;
using System.Windows;
using Newtonsoft.Json.Linq;
using dormevik.common;
using dormevik.Controller;
using dormevik.Entity;

namespace dormevik
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        /// <summary>
        /// Owning main window, assigned by MainWindow before ShowDialog; its labels are updated on
        /// success.
        /// </summary>
        public MainWindow mainWin;

        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 登录网站帐号
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            JObject jo = new JObject();
            jo.Add("username", username.Text);
            jo.Add("password", password.Password);
            string pdata = Des.DesEncrypt(jo.ToString());

            string url = Config.siteUrl + "index.php/Cliented/Api/login?p=" + HttpUtility.UrlEncode(pdata);
            string callString = new Http().GetHttp(url, "");
            // The reply must be a JSON object with a boolean status, plus data on success or msg
            // on failure.
            JObject jText = JObject.Parse(callString);
            if ((bool)jText["status"])
            {
                JToken data = jText["data"];
                // The same getInstance("") call MainWindow uses, so MainWindow sees these values
                // through its own User and WxSetting fields.
                User user = Singleton<User>.getInstance("");
                user.Username = data["username"].ToString();
                user.Status = data["status"].ToString();
                user.MobileUrl = data["mobileUrl"].ToString();
                user.SendNum = (int)data["sendNum"];

                WxSetting wxSetting = Singleton<WxSetting>.getInstance("");
                // The nested setting object gives the send cap, the comma-separated excluded group
                // names and the minutes between rounds.
                wxSetting.SendNum = (int)data["setting"]["sendNum"];
                wxSetting.AuthGroup = data["setting"]["authGroup"].ToString();
                wxSetting.SendRate = (int)data["setting"]["sendRate"];
                // The send loops and the startSend check read WxService.wxSetting, so sending is
                // enabled from this point on.
                WxService.wxSetting = wxSetting;

                // BeginInvoke queues the label update on the main window's UI thread; Close runs
                // right after without waiting for it.
                mainWin.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mainWin.UserName.Content = "用户名：" + user.Username;
                    mainWin.UserAccount.Content = "账号：" + user.Username;
                    new Logs(mainWin).WriteLog("登录成功：" + user.Username);
                }));
                Close();
            }
            else
            {
                Functions.Alert(jText["msg"].ToString());
            }
        }
    }
}
