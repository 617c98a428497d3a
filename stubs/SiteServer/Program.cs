/*
 * Stand-in for the site server at Config.siteUrl (the maker's server can't be had). It answers the
 * actions of shared/site-api.md from data.json beside it: decodes p (DES, ECB, Des.cs's key, Base64),
 * finds the user, matches queries against the products, and keeps each user's bound chat account,
 * offers sent today and groups that get no auto-sent offers in memory while it runs. blank.jpg is
 * served as the ad and as every product's image.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace dormevik.SiteServer
{
    public class Program
    {
        private static readonly string encryptKey = "ChangeMe";
        private static JsonNode data;
        private static string baseUrl;
        private static readonly Dictionary<string, JsonObject> boundWx = new Dictionary<string, JsonObject>();
        private static readonly Dictionary<string, int> sentToday = new Dictionary<string, int>();
        private static readonly Dictionary<string, List<string>> banGroups = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, int> offerTurn = new Dictionary<string, int>();
        private static DateTime today = DateTime.Today;
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8080";
            baseUrl = "http://127.0.0.1:" + port + "/";
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            byte[] image = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "blank.jpg"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("site server stand-in on " + baseUrl);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                if (path.EndsWith(".jpg"))
                {
                    context.Response.ContentType = "image/jpeg";
                    body = image;
                }
                else
                {
                    int at = path.IndexOf("Cliented/Api/");
                    string action = at < 0 ? "" : path.Substring(at + "Cliented/Api/".Length).Trim('/');
                    string p = Decrypt(HttpUtility.ParseQueryString(context.Request.Url.Query)["p"]);
                    JsonNode query = p == "" ? new JsonObject() : JsonNode.Parse(p);
                    Console.WriteLine(action + " " + query.ToJsonString(json));
                    context.Response.ContentType = "application/json;charset=utf-8";
                    body = Encoding.UTF8.GetBytes(Answer(action, query).ToJsonString(json));
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// p 解密，与 Des.DesEncrypt 对应
        /// </summary>
        private static string Decrypt(string p)
        {
            if (string.IsNullOrEmpty(p))
            {
                return "";
            }
            DES des = DES.Create();
            des.Key = Encoding.UTF8.GetBytes(encryptKey);
            return Encoding.UTF8.GetString(des.DecryptEcb(Convert.FromBase64String(p), PaddingMode.PKCS7));
        }

        private static JsonNode Answer(string action, JsonNode p)
        {
            if (today != DateTime.Today)
            {
                today = DateTime.Today;
                sentToday.Clear();
            }
            if (action == "getVersion")
            {
                return Ok(data["version"].DeepClone());
            }
            if (action == "getAd")
            {
                return Ok(new JsonObject { ["adlist"] = new JsonArray(data["ad"].DeepClone()) });
            }
            if (action == "login")
            {
                JsonNode user = FindUser((string)p["username"]);
                if (user == null || (string)user["password"] != (string)p["password"])
                {
                    return new JsonObject { ["status"] = false, ["msg"] = "用户名或密码错误" };
                }
                string name = (string)user["username"];
                return Ok(new JsonObject
                {
                    ["username"] = name,
                    ["status"] = (string)user["status"],
                    ["mobileUrl"] = (string)user["mobileUrl"],
                    ["sendNum"] = sentToday.GetValueOrDefault(name),
                    ["setting"] = new JsonObject
                    {
                        ["sendNum"] = (int)user["sendNum"],
                        ["authGroup"] = string.Join(",", Groups(user)),
                        ["sendRate"] = (int)user["sendRate"]
                    }
                });
            }

            JsonNode current = FindUser((string)(p["name"] ?? p["username"]));
            if (current == null)
            {
                return new JsonObject { ["status"] = false, ["msg"] = "用户不存在" };
            }
            string username = (string)current["username"];
            JsonArray products = data["products"].AsArray();
            switch (action)
            {
                case "checkWx":
                    return Ok(new JsonObject { ["info"] = boundWx.ContainsKey(username) ? boundWx[username].DeepClone() : "" });
                case "saveWx":
                    boundWx[username] = new JsonObject { ["wx_name"] = (string)p["wxName"], ["wx_uin"] = (string)p["wxUin"] };
                    return new JsonObject { ["status"] = true };
                case "distinctWx":
                    if ((bool)current["changeWx"])
                    {
                        return new JsonObject { ["status"] = true };
                    }
                    return new JsonObject { ["status"] = false, ["msg"] = "该帐号已绑定其他微信" };
                case "img":
                    return Img(((string)p["tkl"] ?? "").Trim(), products);
                case "getAutoSendOffer":
                    if (products.Count == 0)
                    {
                        return new JsonObject { ["status"] = false };
                    }
                    int turn = offerTurn.GetValueOrDefault(username);
                    offerTurn[username] = turn + 1;
                    return Ok(Offer(products[turn % products.Count]));
                case "updateSendNum":
                    sentToday[username] = sentToday.GetValueOrDefault(username) + 1;
                    return Ok(new JsonObject { ["sendnum"] = sentToday[username] });
                case "setGroupBanSend":
                    List<string> groups = Groups(current);
                    string groupName = (string)p["groupName"];
                    groups.Remove(groupName);
                    if ((string)p["type"] == "end")
                    {
                        groups.Add(groupName);
                    }
                    return Ok(new JsonObject { ["groups"] = string.Join(",", groups) });
            }
            return new JsonObject { ["status"] = false, ["msg"] = "未知接口" };
        }

        /// <summary>
        /// 查询商品：淘口令或关键词
        /// </summary>
        private static JsonNode Img(string tkl, JsonArray products)
        {
            List<JsonNode> all = products.ToList();
            JsonNode maxProduct = all.OrderByDescending(Coupon).FirstOrDefault();
            Match code = Regex.Match(tkl, "€([^€]+)€|￥([^￥]+)￥");
            JsonObject answer;
            if (code.Success)
            {
                string shareCode = code.Groups[1].Success ? code.Groups[1].Value : code.Groups[2].Value;
                JsonNode product = all.FirstOrDefault(x => (string)x["shareCode"] == shareCode);
                if (product == null)
                {
                    if (maxProduct == null)
                    {
                        return new JsonObject { ["status"] = false };
                    }
                    answer = Product(maxProduct, Keywords(maxProduct).First());
                    answer["selectOk"] = "false";
                    answer["total_results"] = 0;
                }
                else
                {
                    answer = Product(product, Keywords(product).First());
                    answer["selectOk"] = "true";
                    answer["total_results"] = all.Count(x => Keywords(x).Intersect(Keywords(product)).Any());
                }
                answer["is_tkl"] = true;
            }
            else
            {
                List<JsonNode> found = all.Where(x => Score(x, tkl) > 0).OrderByDescending(x => Score(x, tkl)).ThenByDescending(Coupon).ToList();
                if (found.Count == 0)
                {
                    return new JsonObject { ["status"] = false };
                }
                answer = Product(found[0], Keywords(found[0]).FirstOrDefault(x => !tkl.Contains(x)) ?? Keywords(found[0]).First());
                answer["is_tkl"] = false;
                answer["selectOk"] = "true";
                answer["total_results"] = found.Count;
            }
            answer["maxCoupon"] = Coupon(maxProduct).ToString();
            answer["wuzheUrl"] = (string)data["wuzheUrl"];
            return Ok(answer);
        }

        private static JsonObject Offer(JsonNode product)
        {
            string fileName = (string)product["shareCode"] + ".jpg";
            return new JsonObject
            {
                ["imgUrl"] = baseUrl + "images/" + fileName,
                ["fileAttr"] = new JsonObject { ["filename"] = fileName }
            };
        }

        /// <summary>
        /// 商品图片和优惠券
        /// </summary>
        private static JsonObject Product(JsonNode product, string world)
        {
            JsonObject answer = Offer(product);
            answer["coupon"] = (string)product["coupon"];
            answer["qrcodeShortUrl"] = (string)product["shortUrl"];
            answer["world"] = world;
            return answer;
        }

        private static int Score(JsonNode product, string query)
        {
            return Keywords(product).Count(x => query.Contains(x)) + (query != "" && ((string)product["title"]).Contains(query) ? 1 : 0);
        }

        private static IEnumerable<string> Keywords(JsonNode product)
        {
            return product["keywords"].AsArray().Select(x => (string)x);
        }

        private static int Coupon(JsonNode product)
        {
            return int.TryParse((string)product["coupon"], out int coupon) ? coupon : 0;
        }

        private static JsonNode FindUser(string username)
        {
            return data["users"].AsArray().FirstOrDefault(x => (string)x["username"] == username);
        }

        private static List<string> Groups(JsonNode user)
        {
            string name = (string)user["username"];
            if (!banGroups.ContainsKey(name))
            {
                banGroups[name] = ((string)user["authGroup"]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return banGroups[name];
        }

        private static JsonObject Ok(JsonNode answerData)
        {
            return new JsonObject { ["status"] = true, ["data"] = answerData };
        }
    }
}
