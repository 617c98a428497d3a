/*
 * A login window that shows a QR code and waits for it to be scanned. On load it creates a
 * WxService tied to this window and the main window, fetches a first code, and requests a
 * refreshed code every three minutes through a DispatcherTimer. WxService.Wxlogin runs on its own
 * thread alongside. The refresh button restores the image and requests a new code, so it depends
 * on wxService having been created in Window_Loaded.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using dormevik.Controller;

namespace dormevik
{
    /// <summary>
    /// WeixinLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WeixinLogin : Window
    {
        public DispatcherTimer timer;
        public Thread thread;
        private MainWindow mainWin;
        private WxService wxService;

        public WeixinLogin(MainWindow mw)
        {
            InitializeComponent();
            mainWin = mw;
        }

        /// <summary>
        /// 打开时获取二维码，定时刷新，并开始等待扫码
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            wxService = new WxService(this, mainWin);
            wxService.GetQrcode();

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMinutes(3);
            // Timer ticks and the refresh button both pass true to GetQrcode, while the first
            // fetch on load passes no argument.
            timer.Tick += (object s, EventArgs args) => wxService.GetQrcode(true);
            timer.Start();

            thread = new Thread(wxService.Wxlogin);
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive once the windows close.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 刷新二维码
        /// </summary>
        private void RefreshQrcode_Click(object sender, RoutedEventArgs e)
        {
            wxQrcodeImage.Visibility = Visibility.Visible;
            qrcodeErrMsg.Visibility = Visibility.Hidden;
            RefreshQrcode.Visibility = Visibility.Hidden;
            wxService.GetQrcode(true);
        }
    }
}
