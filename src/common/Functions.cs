/*
 * Collects static helpers used across the application: launching the browser from the registry,
 * building timestamps, turning cookie strings into a CookieContainer and reading cookies back out,
 * checking connectivity with ping, loading a Base64 image, reading photo EXIF data with display
 * labels, hashing files with MD5, testing and rewriting text with regular expressions, and
 * round-tripping a string through UTF-8. The methods are independent of each other except that
 * GetExifByMe relies on EngToChs, and both GetFileMD5Hash overloads end in the FileInfo one. State
 * lives outside the class: Config.pingHost and an avatar.jpg file in the current directory.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Microsoft.Win32;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;
using System.Drawing;
using MetadataExtractor;
using System.Security.Cryptography;
using System.Reflection;

namespace dormevik.common
{
    /// <summary>
    /// 公共方法类Functions
    /// </summary>    
    internal static class Functions
    {
        /// <summary>
        /// 浏览器打开链接
        /// </summary>
        /// <param name="url"></param>
        public static void OpenUrl(string url)
        {
            // Reads the command registered for the http protocol; if the key is missing retVal is
            // null and the next line throws.
            RegistryKey retVal = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command\");
            var defaultBrowserPath = retVal.GetValue("").ToString();

            // Takes the first double-quoted part of the command, e.g. "C:\b\x.exe" -- "%1" gives
            // C:\b\x.exe, and starts it with the url as argument; a command with no quotes does
            // nothing.
            Regex reg = new Regex("\"([^\"]+)\"");
            var matches = reg.Matches(defaultBrowserPath);
            string res = "";
            if (matches.Count > 0)
            {
                res = matches[0].Groups[1].Value;
                Process.Start(res, url);
            }
        }

        /// <summary>
        /// 获取Unix时间戳
        /// </summary>
        /// <returns>时间戳--秒</returns>
        public static string GetTimeStamp(int length = 10)
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Only 10 selects seconds; any other length gives milliseconds. Convert.ToInt64
            // rounds, so 1.6 seconds becomes 2.
            if (length == 10)
            {
                return Convert.ToInt64(ts.TotalSeconds).ToString();
            }
            else
            {
                return Convert.ToInt64(ts.TotalMilliseconds).ToString();
            }
        }

        /// <summary>
        /// 获取时间
        /// </summary>
        /// <returns></returns>
        public static string GetTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");    //精确到秒
        }

        /// <summary>
        /// 当前时间转成Unix时间戳
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch is converted to local time so that subtracting a local DateTime gives
            // seconds since the epoch; the int cast limits the result to Int32 range.
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            int val = (int)(time - dt).TotalSeconds;
            return val;
        }

        /// <summary>
        /// 字符串转CookieContainer
        /// </summary>
        /// <returns></returns>
        public static CookieContainer SetCookie(string cookie = "")
        {
            CookieContainer cookieRet = new CookieContainer();

            if (cookie != "")
            {
                // One trailing semicolon is dropped so Split does not yield a trailing empty part.
                // A null cookie passes the != "" test and throws on Length.
                if (cookie.Substring(cookie.Length - 1, 1) == ";")
                {
                    cookie = cookie.Substring(0, cookie.Length - 1);
                }
                string[] ss2 = cookie.Split(';');
                if (ss2 != null)
                {
                    foreach (string a in ss2)
                    {
                        // Splitting at the first '=' only keeps values that contain '=', so "a=1;
                        // b=x=y" gives a=1 and b=x=y; parts with no '=' are skipped.
                        string[] ss3 = a.Split(new char[] { '=' }, 2);
                        if (ss3.Length < 2)
                        {
                            continue;
                        }
                        // Every cookie gets path "/" and the same fixed domain, whatever site the
                        // string came from.
                        Cookie acookie = new Cookie(ss3[0].Trim().ToString(), ss3[1].Trim().ToString(), "/", "alimama.com"); //指定cookie生成的域及子域名

                        cookieRet.Add(acookie);
                    }
                }
            }

            return cookieRet;
        }

        #region 判断是否上网
        public static bool IsNet()
        {
            // Any exception from Send, such as an unreachable network, is reported as false, and
            // the Ping is disposed in every case.
            Ping pingSender = new Ping();
            try
            {
                PingReply reply = pingSender.Send("119.75.218.45");
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                pingSender.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 输出信息
        /// </summary>
        /// <param name="msg"></param>
        public static void Alert(string msg)
        {
            // Shows a modal box that blocks the calling thread until it is closed.
            System.Windows.MessageBox.Show(msg);
        }

        /// <summary>
        /// 聚水滴参数
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string EncryptParam(Dictionary<string, string> dic)
        {
            #region 返回
            return "";
            #endregion
        }

        public static Dictionary<string, string> DecryptParam(string crptyStr)
        {
            #region 返回
            return null;
            #endregion
        }

        public static bool IsNotNull(string str)
        {
            // Null, empty and whitespace-only strings all give false, so "  " is not counted as a
            // value.
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }
            if (str.Length == 0)
            {
                return false;
            }
            else if (str == "")
            {
                return false;
            }
            else if (String.Empty == str)
            {
                return false;
            }
            else if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将base64转为bitmapimage
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static BitmapImage Base64ToImage(string base64)
        {
            // Only these four data-URI prefixes are stripped; any other prefix stays and makes
            // FromBase64String throw FormatException.
            base64 = base64.Replace("data:image/png;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "").Replace("data:img/jpg;base64,", "");

            // Decoding happens before the file check, so invalid Base64 throws even when the
            // cached file exists.
            byte[] bytes = Convert.FromBase64String(base64);
            try
            {

                string pathStr = Environment.CurrentDirectory + "/avatar.jpg";
                // When avatar.jpg already exists it is returned and the new bytes are ignored, so
                // a different image never replaces the cached one.
                if (File.Exists(pathStr))
                {
                    BitmapImage bimage = new BitmapImage(new Uri(pathStr));
                    return bimage;
                }
                else
                {
                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        using (Bitmap bp = new Bitmap(ms))
                        {
                            // The bytes are re-saved as JPEG to the cache path and the BitmapImage
                            // is loaded from that file, not from the stream.
                            bp.Save(pathStr, System.Drawing.Imaging.ImageFormat.Jpeg);
                            ms.Close();
                            BitmapImage bimage = new BitmapImage(new Uri(pathStr));
                            return bimage;       //显示图片
                        }
                    }
                }
            }
            finally
            {
            }

        }

        public static StringBuilder GetAllCookies(CookieContainer cc)
        {
            StringBuilder sb = new StringBuilder();

            if (cc == null) return sb;

            List<Cookie> lstCookies = new List<Cookie>();

            // CookieContainer offers no way to list cookies across all domains, so its private
            // domain table is read by reflection; if the runtime's CookieContainer lacks the
            // m_domainTable or m_list fields, InvokeMember throws.
            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cc, new object[] { });

            foreach (object pathList in table.Values)
            {
                SortedList lst = (SortedList)pathList.GetType().InvokeMember("m_list", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, pathList, new object[] { });
                foreach (CookieCollection colCookies in lst.Values)
                    foreach (Cookie c in colCookies) lstCookies.Add(c);
            }

            foreach (Cookie c in lstCookies)
            {
                // Each cookie is written as name=value followed by a semicolon, e.g. "a=1;b=2;",
                // in the order the table yields them.
                sb.AppendFormat("{0}={1};", c.Name, c.Value);
            }

            return sb;
        }


        public static string GetCookieBykey(CookieContainer cc, string key)
        {
            string value = "";

            // Unlike GetAllCookies there is no null check, so a null container throws here.
            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cc, new object[] { });

            List<Cookie> lstCookies = new List<Cookie>();

            foreach (object pathList in table.Values)
            {
                SortedList lst = (SortedList)pathList.GetType().InvokeMember("m_list", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, pathList, new object[] { });
                foreach (CookieCollection colCookies in lst.Values)
                    foreach (Cookie c in colCookies) lstCookies.Add(c);
            }

            foreach (Cookie c in lstCookies)
            {
                // The loop does not stop at a match, so when several domains or paths hold the
                // same name the last one enumerated wins; no match gives "".
                if (c.Name == key)
                {
                    value = c.Value;
                }
            }

            return value;
        }

        public static string ReplaceWxNickEmoji(string nickName)
        {
            // The lazy match removes each span from its opening tag to the nearest closing tag, so
            // "A<span class=x></span>B" gives "AB"; without Singleline a span that crosses a line
            // break is not matched.
            Regex nickNameReg = new Regex("<span.*?</span>");
            return nickNameReg.Replace(nickName, "");
        }

        public static string GetRandom(int n = 15)
        {
            //字符串字典
            char[] dictionary = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            StringBuilder sb = new StringBuilder();
            //以新的 Guid 为种子生成随机数，同一毫秒内的调用也不相同
            Random r = new Random(Guid.NewGuid().GetHashCode());

            for (int i = 0; i < n; i++)
            {
                //返回从 minValue 到 maxValue 以内的随机数
                sb.Append(dictionary[r.Next(0, dictionary.Length)].ToString());
            }
            // Only the default length of 15 gets the "e" prefix, giving 16 characters; any other n
            // gives exactly n digits, and n of 0 or less gives "".
            return n == 15 ? "e" + sb.ToString() : sb.ToString();
        }

        /// <summary>
        /// 获取exif及照片信息
        /// </summary>
        /// <param name="imgPath">图片本地路径</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetExifByMe(string imgPath)
        {
            var directories = ImageMetadataReader.ReadMetadata(imgPath);
            Dictionary<string, string> exifDic = new Dictionary<string, string>();
            foreach (MetadataExtractor.Directory tagg in directories)
            {
                foreach (MetadataExtractor.Tag tag in tagg.Tags)
                {
                    // Tags with no entry in EngToChs come back as the default label and are
                    // skipped.
                    string desc = EngToChs(tag.Name);
                    if (desc == "其他")
                    {
                        continue;
                    }
                    // Several directories can carry the same tag name, such as image width in more
                    // than one block; only the first one read is kept, since Add would throw on a
                    // duplicate key.
                    if (!exifDic.ContainsKey(desc))
                    {
                        exifDic.Add(desc, tag.Description);
                    }
                }
            }
            return exifDic;
        }

        /// <summary>
        /// 英文转换中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string EngToChs(string str)
        {
            // This default is the marker GetExifByMe uses to skip tags not listed below; names
            // must match the library's tag names exactly, including case.
            string res = "其他";
            switch (str)
            {
                case "Exif Version":
                    res = "Exif版本";
                    break;
                case "Model":
                    res = "相机型号";
                    break;
                case "Lens Model":
                    res = "镜头类型";
                    break;
                case "File Name":
                    res = "文件名";
                    break;
                case "File Size":
                    res = "文件大小";
                    break;
                case "Date/Time":
                    res = "拍摄时间";
                    break;
                case "File Modified Date":
                    res = "修改时间";
                    break;
                case "Image Height":
                    res = "照片高度";
                    break;
                case "Image Width":
                    res = "照片宽度";
                    break;
                case "X Resolution":
                    res = "水平分辨率";
                    break;
                case "Y Resolution":
                    res = "垂直分辨率";
                    break;
                case "Color Space":
                    res = "色彩空间";
                    break;
                case "Shutter Speed Value":
                    res = "快门速度";
                    break;
                case "F-Number":
                    res = "光圈";
                    break;
                case "ISO Speed Ratings":
                    res = "ISO";
                    break;
                case "Exposure Bias Value":
                    res = "曝光补偿";
                    break;
                case "Focal Length":
                    res = "焦距";
                    break;
                case "Exposure Program":
                    res = "曝光程序";
                    break;
                case "Metering Mode":
                    res = "测光模式";
                    break;
                case "Flash Mode":
                    res = "闪光灯";
                    break;
                case "White Balance Mode":
                    res = "白平衡";
                    break;
                case "Exposure Mode":
                    res = "曝光模式";
                    break;
                case "Continuous Drive Mode":
                    res = "驱动模式";
                    break;
                case "Focus Mode":
                    res = "对焦模式";
                    break;
            }
            return res;
        }

        /// <summary>
        /// 取得文件MD5 Hash码
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileMD5Hash(string fileName)
        {

            FileInfo fInfo = new System.IO.FileInfo(fileName);

            // A missing file is not checked here; OpenRead throws inside the other overload and is
            // rethrown there.
            return GetFileMD5Hash(fInfo);

        }

        /// <summary>
		/// 取得文件MD5 Hash码，并将包含 Hash码的一段16进制字符串返回
		/// </summary>
		/// <param name="fileInfo">要取得MD5的文件</param>
		/// <returns>包含Hash码的一段16进制字符串</returns>
        public static string GetFileMD5Hash(FileInfo fileInfo)
        {

            try
            {
                System.IO.FileStream file = fileInfo.OpenRead();

                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();


                StringBuilder sb = new StringBuilder();
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 gives a
                // 32-character string.
                for (int i = 0; i < retVal.Length; i++)
                {
                    //不足两位的左侧补零，目的是输出的位数能保持偶数，例如123 和 f456
                    sb.Append(retVal[i].ToString("x2"));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message,
                // so callers cannot tell a missing file from a read error by type.
                throw new Exception("GetMD5Hash() fail,error:" + ex.Message);
            }

        }

        /// <summary>
        /// 判断是否是淘口令
        /// </summary>
        /// <param name="tklStr"></param>
        /// <returns></returns>
        public static bool GetTkl(string tklStr)
        {
            bool flag = true;
            Regex regTkl = new Regex("(€.*€)");
            Match amtTkl = regTkl.Match(tklStr);
            var tklKey = amtTkl.ToString();

            Regex regTex = new Regex("【.*】");
            Match amtTex = regTex.Match(tklStr);


            Regex regUrl = new Regex("s.click.taobao.com|m.tb.cn|item.taobao.com|detail.tmall.com");
            Match amtUrl = regUrl.Match(tklStr);
            // The result is false when the text has a €…€ segment or one of the listed host
            // patterns and has no 【…】 segment; "€abc€" gives false, "【x】€abc€" and "hello" give
            // true.
            if (!string.IsNullOrEmpty(tklKey) && !string.IsNullOrEmpty(amtUrl.ToString()) && string.IsNullOrEmpty(amtTex.ToString()))
            {
                flag = false;
            }

            if (!string.IsNullOrEmpty(tklKey) && string.IsNullOrEmpty(amtTex.ToString()))
            {
                flag = false;
            }

            if (!string.IsNullOrEmpty(amtUrl.ToString()) && string.IsNullOrEmpty(amtTex.ToString()))
            {
                flag = false;
            }
            return flag;
        }

        public static string GetStringReplace(string text, string val, string rex, int textIndex = 0, int once = 0, bool flag = true)
        {
            Regex r = new Regex(rex, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection mc = r.Matches(text);

            // With flag true (the default), or with exactly one match and once set to 1, every
            // match is replaced; here val is a replacement pattern, so "$1" refers to a group.
            if (flag == true || (mc.Count == 1 && once == 1))
            {
                return r.Replace(text, val);
            }
            else
            {
                // Otherwise only the textIndex-th match, counted from 1, is replaced, and only
                // when there are at least two matches; text "a1b2c3", rex "\d", val "X", textIndex
                // 2 gives "a1bXc3", while textIndex 0 or beyond the count returns text unchanged.
                if (mc.Count > 1 && textIndex <= mc.Count)
                {
                    int ii = 0;
                    string tt = string.Empty;
                    string ft = string.Empty;
                    foreach (Match m in mc)
                    {
                        int index = m.Index;
                        tt = text.Substring(0, index);
                        string ss = m.Value;
                        ft = text.Substring(index + ss.Length);

                        ii++;
                        if (ii == textIndex)
                        {
                            // On this path val is inserted literally, so "$1" stays as written.
                            return tt + val + ft;
                        }
                    }
                }
                return text;
            }
        }

        public static bool Isinternet()
        {
            Ping pingSender = new Ping();
            try
            {
                // Works like IsNet but pings the host configured in Config.pingHost.
                PingReply reply = pingSender.Send(Config.pingHost);
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                pingSender.Dispose();
            }
        }

        public static string get_uft8(string unicodeString)

        {

            UTF8Encoding utf8 = new UTF8Encoding();

            Byte[] encodedBytes = utf8.GetBytes(unicodeString);

            // Encoding and decoding with the default UTF8Encoding returns the same text, except
            // that lone surrogates become U+FFFD; a null argument throws.
            String decodedString = utf8.GetString(encodedBytes);

            return decodedString;

        }
    }
}
