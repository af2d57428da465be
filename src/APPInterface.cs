/*
 * Holds the app's shared settings and the routines built on them: a reachability probe, DES
 * encryption of text to and from a Base64 file, reading licence values from the key file, a
 * form-POST login, and update checking. The update path goes from LoadNewVersion to
 * GetLatestVersion, which picks the highest entry in the release-notes JSON, and then to
 * IsNewVersion, which compares it with 版本; the result is to continue, report maintenance, or open
 * the update window. 启动更新 starts the updater and exits the app. Encode and Decode share KEY_64 and
 * IV_64, so files written by 加密保存 can be read by 解密读取 only while those fields stay the same. Most
 * methods catch their own failures and return null, "" or false instead of throwing.
 */
using Newtonsoft.Json;
using ScreenMark.Procedure;
using ScreenMark.Update;
using ScreenMark.Helpers;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using static ScreenMark.Procedure.Parse;
namespace ScreenMark
{
    /// <summary>
    /// Every member is static except LoadNewVersion, so an instance is needed only to run the
    /// update check.
    /// </summary>
    internal class APPInterface
    {
        /// <summary>
        /// 软件名称
        /// </summary>
        public static string 软件名称 = "ScreenMark";
        /// <summary>
        /// 本地安全口令名称
        /// </summary>
        public static string 安全口令名称 = "securitypassword";
        /// <summary>
        /// 本地配置文件路径
        /// </summary>
        public static string 本地配置路径 = AppDomain.CurrentDomain.BaseDirectory + "ScreenMark.garrolia";
        /// <summary>
        /// 授权密钥路径
        /// </summary>
        public static string 密钥路径 = AppDomain.CurrentDomain.BaseDirectory + "ScreenMark.cgk";
        /// <summary>
        /// 授权接口端口号
        /// </summary>
        public static int post = 636;
        /// <summary>
        /// 当前应用程序版本
        /// </summary>
        public static string 版本 = "3.1.3";
        /// <summary>
        /// 更新器路径
        /// </summary>
        public static string 更新器 = AppDomain.CurrentDomain.BaseDirectory + "GARROLIAUpdate.exe";
        /// <summary>
        /// 更新参数
        /// </summary>
        public static string arguments = $",{AppDomain.CurrentDomain.BaseDirectory}," +
            $"updates.example/ScreenMark/UpdateScreenMark/ScreenMark.zip," +
            $"{AppDomain.CurrentDomain.BaseDirectory}," +
            $"ScreenMark.zip," +
            $"{AppDomain.CurrentDomain.BaseDirectory}ScreenMark.exe,";
        /// <summary>
        /// 官方登录接口路径
        /// </summary>
        public static string 登录接口 = "/wp-json/hub/api/set_WatermarkTool?";

        /// <summary>
        /// DES needs an 8-byte key and an 8-byte IV. If these ASCII strings encode to any other
        /// length, Encode and Decode hit an exception, catch it and return null.
        /// </summary>
        private static readonly byte[] KEY_64 = System.Text.Encoding.ASCII.GetBytes("KEY_HERE");
        private static readonly byte[] IV_64 = System.Text.Encoding.ASCII.GetBytes("IV_HERE_");
        /// <summary>
        /// 官方登录接口id
        /// </summary>
        public static string 官方_Token = "YOUR_API_TOKEN";
        /// <summary>
        /// 官方登录接口地址
        /// </summary>
        public static string 官方_API接口 = "hub.example";
        /// <summary>
        /// 反馈接口路径
        /// </summary>
        public static string 反馈接口 = "/wp-json/hub/api/WatermarkToolFeedback";
        /// <summary>
        /// Newtonsoft fills update_documents only when the JSON key has exactly that name. If the
        /// key is absent, the list stays null and GetLatestVersion falls into its catch.
        /// </summary>
        public class UpdateHistoryRoot
        {
            public List<UpdateInfo> update_documents { get; set; }
        }
        public class UpdateInfo
        {
            /// <summary>
            /// GetLatestVersion parses this with System.Version, appending ".0" when there is no
            /// dot. A value of "0" is what LoadNewVersion treats as maintenance.
            /// </summary>
            public string Version { get; set; }
            public string UpdateTitle { get; set; }
            public string UpdateDescription { get; set; }
            public DateTime UpdateTime { get; set; }
        }
        /// <summary>
        /// Pings the API host with a 1-second timeout. It returns true only for an IPStatus.Success
        /// reply; any exception, such as an unresolvable host, leaves info null and the result
        /// false.
        /// </summary>
        public static bool 网络()
        {
            bool isNetwork = false;

            using Ping ping = new Ping();
            PingReply info = null;
            try
            {
                //超时1秒
                info = ping.Send(官方_API接口, 1000);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The first two branches do nothing, so the flag is set only on success.
                if (info == null)
                {
                }
                else if (info?.Status != IPStatus.Success)
                {
                }
                else if (info?.Status == IPStatus.Success)
                {
                    isNetwork = true;
                }
            }
            return isNetwork;
        }
        /// <summary>
        /// 加密并保存
        /// </summary>
        /// <param name="text">内容</param>
        /// <param name="路径">路径</param>
        public static void 加密保存(string text, string 路径)
        {
            //加密字符串
            string 加密后字符串 = Encode(text);

            StreamWriter itcgfile;
            FileInfo file = new FileInfo(路径);
            // CreateText creates the file at 路径, or overwrites it if it exists.
            itcgfile = file.CreateText();


            // Base64 output has no CR/LF, and Convert.FromBase64String skips whitespace, so the
            // trailing newline added by WriteLine does not disturb Decode.
            itcgfile.WriteLine(加密后字符串.Replace("\r\n", string.Empty));
            itcgfile.Close();
            itcgfile.Dispose();
        }
        /// <summary>
        /// 读取并解密
        /// </summary>
        /// <returns>解密后的内容</returns>
        public static string 解密读取()
        {
            // Always reads 本地配置路径, so it round-trips with 加密保存 only when that method was given the
            // same path. A missing file returns "", while a Decode failure returns null, so
            // callers can receive either.
            try
            {
                //获取字符串
                string 字符串 = File.ReadAllText(本地配置路径);

                //解密字符串
                string 解密后的字符串 = Decode(字符串);

                return 解密后的字符串;
            }
            catch
            {
                return "";
            }
        }
        public static Dictionary<string, object> 授权数据()
        {
            try
            {

                // Requests six named keys from the key file and returns the helper's dictionary as
                // is. Any exception gives null.
                var values = CgkParserHelper.
                            GetMultipleValuesFromCgkFile(密钥路径,
                            [
                                "key",
                                "user_id",
                                "post",
                                "ToolName",
                                "device_name",
                                "current_date"
                            ]);
                return values;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Returns true only when no update is needed. It returns false for maintenance, for a
        /// newer version (after showing the window) and on error. Example: notes holding "3.1.2"
        /// and "3.2.0" give latest "3.2.0", which beats "3.1.3", so the window opens.
        /// </summary>
        public async Task<bool> LoadNewVersion(string releaseNotes)
        {
            string 最新版本 = "";
            try
            {
                // If GetLatestVersion returns null, .Version throws and the general catch reports
                // it. Empty notes give a null Version; IsNewVersion then returns false, so this
                // method returns true.
                最新版本 = APPInterface.GetLatestVersion(releaseNotes).Version;
                if (最新版本 == "0")
                {
                    System.Windows.MessageBox.Show("软件维护！", "维护");
                    return false;
                }
                else if (!IsNewVersion(最新版本, 版本))
                {
                    return true;
                }
                else
                {
                    UpdateHistoryWindow updateWindow = new UpdateHistoryWindow();
                    updateWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    // Set before Show and CheckUpdates so the window has the notes when it starts.
                    updateWindow._jsonData = releaseNotes;
                    updateWindow.Topmost = true;

                    updateWindow.Show();
                    updateWindow.CheckUpdates(最新版本);
                    return false;
                }
            }
            catch (HttpRequestException ex)
            {
                System.Windows.MessageBox.Show($"无法检查更新: {ex.Message}", "网络错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"更新检查失败: {ex.Message}", "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="用户名">用户名</param>
        /// <param name="水内容">水内容</param>
        /// <returns>版本号</returns>
        public static async Task<string> 用户登录(string 用户名, string 水内容)
        {
            // Returns the server's versions field rather than a login result. A non-2xx status, a
            // network failure, or a null deserialisation (for example a "null" body) all end in
            // "".
            解析返回 official = new 解析返回();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // 构造表单数据
                    var formData = new Dictionary<string, string>
                    {
                        { "username", 用户名 },
                        { "watermark_name", 水内容 },
                        { "app_version", APPInterface.版本 },
                        { "token", 官方_Token }
                    };

                    // 转换为 URL 编码格式
                    var formContent = new FormUrlEncodedContent(formData);

                    // 发送 POST 请求
                    HttpResponseMessage response = await client.PostAsync("https://" + 官方_API接口 + 登录接口, formContent);
                    // Turns 4xx/5xx responses into HttpRequestException, which the first catch
                    // turns into "".
                    response.EnsureSuccessStatusCode(); // 状态码不是 2xx 时抛异常

                    // 获取响应内容
                    string content = await response.Content.ReadAsStringAsync();
                    official = JsonConvert.DeserializeObject<解析返回>(content);
                    return official.versions;
                }

            }
            catch (HttpRequestException httpEx)
            {
                /*
                  网络请求失败：URL 错误、服务器未响应
                  状态码错误：如 404 Not Found、500 Internal Server Error
                  DNS 解析失败、网络中断等
                */
                return "";
            }
            catch (Exception ex)
            {
                // 其他异常

                return "";
            }
        }
        /// <summary>
        /// 加密字符串
        /// </summary>
        public static string Encode(string data)
        {
            // Null or empty input returns null rather than an empty ciphertext.
            if (string.IsNullOrEmpty(data)) return null;

            try
            {
                using (DES des = DES.Create())
                {

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Key and IV must be set before CreateEncryptor, which captures them.
                        des.Key = KEY_64;
                        des.IV = IV_64;

                        using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            // StreamWriter writes UTF-8. Disposing it and the CryptoStream flushes
                            // the final padded block, so ms must be read only after both blocks
                            // close.
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                sw.Write(data);
                            }
                        }
                        // ToArray still works after the CryptoStream has closed ms. With CBC and
                        // PKCS7, the 5-byte input "hello" pads to one 8-byte block, which gives 12
                        // Base64 characters.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine($"Encryption failed: {ex.Message}");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error: {ex.Message}");
                return null;
            }

        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        public static string Decode(string data)
        {
            // Null or empty input returns null. Invalid Base64 raises FormatException, which
            // returns null without logging.
            if (string.IsNullOrEmpty(data)) return null;

            try
            {
                byte[] encryptedData = Convert.FromBase64String(data);

                using (DES des = DES.Create())
                {

                    using (MemoryStream ms = new MemoryStream(encryptedData))
                    {
                        // Passes the same key and IV that Encode uses. Ciphertext made with a
                        // different key usually fails the padding check and raises
                        // CryptographicException.
                        using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(KEY_64, IV_64), CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                            {
                                // StreamReader reads UTF-8 by default, which matches the writer in
                                // Encode.
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                return null;
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine($"Decryption failed: {ex.Message}");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error: {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Passes the whole comma-separated arguments string to the updater as one raw argument
        /// line.
        /// </summary>
        public static void 启动更新()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = 更新器,
                Arguments = arguments
            };
            // If the updater can't be started, this throws before Shutdown, so the app keeps
            // running.
            Process.Start(startInfo);
            System.Windows.Application.Current.Shutdown();

        }
        // 解析 JSON 获取最新版本信息
        public static UpdateInfo GetLatestVersion(string json)
        {
            // Empty input yields an UpdateInfo whose Version is null, not a null result. A parse
            // failure, by contrast, returns null.
            if (string.IsNullOrEmpty(json)) return new UpdateInfo();
            try
            {
                var root = JsonConvert.DeserializeObject<UpdateHistoryRoot>(json);
                // Sorting is numeric per part, so "3.10.0" ranks above "3.9.1", and "0" becomes
                // "0.0". A non-numeric Version makes the Version constructor throw, which reaches
                // the catch. An empty list gives null through FirstOrDefault.
                return root.update_documents
                    .OrderByDescending(u => new Version(u.Version.Contains('.') ? u.Version : u.Version + ".0")) // 语义化版本排序（单个数字如维护标记 "0" 补为 "0.0"）
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("获取最新版本失败", "版本提示");
                return null;
            }

        }
        // 版本比较函数
        public static bool IsNewVersion(string newVersion, string currentVersion)
        {
            // Compares versions part by part and treats missing parts as 0. Examples: "3.1.10"
            // against "3.1.3" is true because 10 > 3, and "3.2" against "3.2.0" is false. A null
            // argument throws inside the try and yields false.
            try
            {
                // 去掉非数字和小数点
                newVersion = Regex.Replace(newVersion, @"[^\d.]", "");
                // Strips everything except digits and dots, so "v3.2.0-beta" becomes "3.2.0".
                currentVersion = Regex.Replace(currentVersion, @"[^\d.]", "");

                // An empty segment, as in "3..1", or a number too large for int parses to 0.
                var newParts = newVersion.Split('.')
                    .Select(p => int.TryParse(p, out var n) ? n : 0)
                    .ToArray();
                var currentParts = currentVersion.Split('.')
                    .Select(p => int.TryParse(p, out var n) ? n : 0)
                    .ToArray();

                int maxLen = Math.Max(newParts.Length, currentParts.Length);
                for (int i = 0; i < maxLen; i++)
                {
                    int n = i < newParts.Length ? newParts[i] : 0;
                    int c = i < currentParts.Length ? currentParts[i] : 0;
                    if (n > c) return true;
                    if (n < c) return false;
                }
                return false; // 完全相同版本
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"版本比较出错: {ex.Message}");
                return false; // 没有版本号（如空的版本历史）时不提示更新
            }
        }

      }
}
