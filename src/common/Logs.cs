/*
 * Writes time-stamped log lines to two places. WriteLog queues the append and scroll onto the main
 * window's dispatcher with BeginInvoke, so worker threads can call it and it returns before the
 * text appears. WriteFile appends to log.txt in the current directory. It is static, and one
 * static lock is shared by all callers, so concurrent lines never interleave.
 */
using System;
using System.IO;

namespace dormevik.common
{
    /// <summary>
    /// 日志：窗口日志框和日志文件
    /// </summary>
    public class Logs
    {
        private static readonly object fileLock = new object();
        private MainWindow mainWin;

        public Logs(MainWindow mw)
        {
            mainWin = mw;
        }

        /// <summary>
        /// 写到窗口日志框
        /// </summary>
        public void WriteLog(string msg)
        {
            mainWin.Dispatcher.BeginInvoke(new Action(() =>
            {
                mainWin.logTextbox.AppendText(Functions.GetTime() + " " + msg + Environment.NewLine);
                mainWin.logTextbox.ScrollToEnd();
            }));
        }

        /// <summary>
        /// 写到日志文件
        /// </summary>
        public static void WriteFile(string msg)
        {
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "log.txt"), Functions.GetTime() + " " + msg + Environment.NewLine);
            }
        }
    }
}
