/*
 * Builds a machine fingerprint from WMI serial numbers of the baseboard, the first fixed disk and
 * the first processor. The fingerprint is grouped into four-character blocks joined by dashes, and
 * each block is turned into a number through a letter-to-value table. IsProfessionalEdition
 * compares that numeric form, together with a tool name and a post value, against the
 * authorization data from APPInterface. Separate static methods enumerate network adapters to map
 * IPv4 addresses to colon-formatted MAC addresses. The class keeps no state, so every call queries
 * WMI or the network stack again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

/// <summary>
/// 监控注册码
/// </summary>
namespace ScreenMark.Procedure
{
    /// <summary>
    /// Holds no fields. Instances exist only because the serial and decode methods are instance
    /// methods.
    /// </summary>
    class Hardware
    {
        /// <summary>
        /// 判断软件是否为专业版
        /// </summary>
        /// <returns></returns>
        public static bool IsProfessionalEdition()
        {
            // A throwaway instance so the instance methods GetTheSerialNumber and DEdecode can be
            // called from this static method.
            Hardware hardware = new Hardware();


            // 从授权数据获取注册码
        var 授权信息 = APPInterface.授权数据();
            // With as string, an entry that is missing or not a string becomes null, and a null
            // key makes the check below fail.
            string 注册码 = 授权信息["key"] as string;
            // A missing post counts as 0. A value Convert.ToInt32 cannot read throws, and nothing
            // in this method catches it.
            int post = 授权信息["post"] != null ? Convert.ToInt32(授权信息["post"]) : 0;
            // A missing tool name becomes 未知工具, which passes only if APPInterface.软件名称 holds that
            // same text.
            string ToolName = 授权信息["ToolName"] as string ?? "未知工具";
       
            // 获取硬件序列号
            string serialNumber = hardware.DEdecode(hardware.GetTheSerialNumber()) ?? "未知";

            // 检查版权注册
            if (注册码 != null &&
                serialNumber == 注册码 &&
                ToolName == APPInterface.软件名称 &&APPInterface.post == post)
            {
                // All four must hold. The stored key must be non-null and equal, ordinally and
                // case-sensitively, to the DEdecode form of this machine's fingerprint, which
                // contains only digits and dashes. The tool name and post must also match
                // APPInterface.
                return true;
            }

            // Reached on any mismatch, including a missing key.
            return false;
        }

        /// <summary>
        /// eIP和物理地址
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetIpAndMacAddresses()
        {
            // Keys are IPv4 address strings and values are MAC strings. Adapters that are down,
            // loopback or tunnel are excluded below.
            Dictionary<string, string> ipMacMapping = new Dictionary<string, string>();

            // An exception stops the scan partway, and whatever was collected before it is still
            // returned.
            try
            {
                // 获取所有网络接口
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // 只获取活动的网络接口
                    if (adapter.OperationalStatus == OperationalStatus.Up &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        // 获取物理地址
                        string macAddress = adapter.GetPhysicalAddress().ToString();

                        // 格式化MAC地址（添加冒号分隔符）
                        if (!string.IsNullOrEmpty(macAddress))
                        {
                            // Only adapters with a non-empty physical address reach here. Adapters
                            // reporting no MAC contribute no IPs at all.
                            macAddress = FormatMacAddress(macAddress);

                            // 获取IP地址
                            IPInterfaceProperties ipProperties = adapter.GetIPProperties();

                            // 从单播地址获取IPv4地址
                            foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                            {
                                // 只获取IPv4地址
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    string ipAddress = ip.Address.ToString();

                                    // 避免重复添加同一个IP
                                    if (!ipMacMapping.ContainsKey(ipAddress))
                                    {
                                        // The first adapter seen for an address wins. The
                                        // ContainsKey check keeps Dictionary.Add from throwing on
                                        // a duplicate IP.
                                        ipMacMapping.Add(ipAddress, macAddress);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console and are not rethrown.
                Console.WriteLine($"获取网络信息失败: {ex.Message}");
            }

            return ipMacMapping;
        }

        /// <summary>
        /// 格式化MAC地址，添加冒号分隔符
        /// </summary>
        /// <param name="macAddress">原始MAC地址</param>
        /// <returns>格式化后的MAC地址</returns>
        private static string FormatMacAddress(string macAddress)
        {
            // Only 12-character strings are reformatted. Physical addresses of any other length
            // are returned unchanged.
            if (string.IsNullOrEmpty(macAddress) || macAddress.Length != 12)
                return macAddress;

            // 将12位MAC地址转换为标准格式：XX:XX:XX:XX:XX:XX
            StringBuilder formatted = new StringBuilder();
            // Walks two characters at a time. Example: 001A2B3C4D5E becomes 00:1A:2B:3C:4D:5E.
            for (int i = 0; i < macAddress.Length; i += 2)
            {
                formatted.Append(macAddress.Substring(i, 2));
                // At the last pair i is 10 and the length minus 2 is 10, so no trailing colon is
                // added.
                if (i < macAddress.Length - 2)
                    formatted.Append(":");
            }

            return formatted.ToString();
        }

        /// <summary>
        /// IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryIpAddress()
        {
            // With no qualifying adapter, FirstOrDefault gives a default pair, so this returns
            // null.
            var ipMacMapping = GetIpAndMacAddresses();
            // 返回第一个找到的IP地址
            return ipMacMapping.FirstOrDefault().Key;
        }

        /// <summary>
        /// 物理地址
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryMacAddress()
        {
            // Runs its own network scan, separate from GetPrimaryIpAddress, and returns null when
            // nothing was found.
            var ipMacMapping = GetIpAndMacAddresses();
            // 返回第一个找到的MAC地址
            return ipMacMapping.FirstOrDefault().Value;
        }
        /// <summary>
        /// Returns the ProcessorId of the first Win32_Processor instance, or an empty string when
        /// there is none. Only ManagementException is caught here, so a null property value would
        /// throw NullReferenceException from ToString.
        /// </summary>
        public string GetCPUSerialNumber()
        {
            string SN = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    SN = mo["ProcessorId"].ToString();
                    // Only the first instance is used even on multi-processor machines.
                    break;
                }
            }
            catch (ManagementException) { }
            return SN;
        }

        /// <summary>获取BIOS序列号</summary>
        public string GetBIOSSerialNumber()
        {
            string SN = string.Empty;
            try
            {
                // The query reads the serial number of Win32_BaseBoard, the motherboard, not a
                // BIOS class.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    SN = mo["SerialNumber"].ToString();
                    break;
                }
            }
            catch (ManagementException) { }
            return SN;
        }

        /// <summary>获取硬盘序列号</summary>
        public string GetHardDiskSerialNumber()
        {
            string SN = string.Empty;
            try
            {
                // Only drives whose MediaType equals this exact text are considered. When none
                // match, the result stays empty.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive WHERE MediaType='Fixed hard disk media'");
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    SN = mo["SerialNumber"].ToString();
                    break;
                }
            }
            catch (ManagementException) { }
            return SN;
        }

        public string GetTheSerialNumber()
        {
            Hardware h = this;
            // Adding the char ' ' to a string inserts a space, which the next line strips again.
            var allSN = h.GetBIOSSerialNumber() + ' ' + h.GetHardDiskSerialNumber() + ' ' + h.GetCPUSerialNumber();
            // Removes whitespace and the characters + - . _ / so that only the remaining serial
            // characters are chunked. If all three parts are empty, the fingerprint is an empty
            // string.
            allSN = Regex.Replace(allSN, @"[\s+\-\._\/]", "");
            string TheSerialNumber = "";
            for (int i = 0; i < allSN.Length; i++)
            {
                // Caps the fingerprint at 40 source characters, which is ten groups and 49
                // characters with dashes.
                if (i >= 40) break;
                // A dash goes before every fourth character after the first. Example: AB12CD34EF
                // becomes AB12-CD34-EF.
                if (i > 0 && (i % 4) == 0) TheSerialNumber += "-";
                TheSerialNumber += allSN[i];
            }
            // The casing does not affect DEdecode, whose letter table treats upper and lower case
            // alike.
            return TheSerialNumber.ToUpper();
        }

        /// <summary>
        /// 购买 试用版
        /// </summary>
        /// <param name="注册码"></param>
        /// <param name="购买版"></param>
        /// <returns></returns>
        public string decode(string 注册码, bool 购买版)
        {
            // Turns each dash-separated group into one number. Each character's value is added,
            // and for every character except the last, 10 raised to the number of characters after
            // it is also added. Example with 购买版 true, group A1: 8 plus 10 is 18, then plus 1
            // gives 19.
            string[] c = 注册码.Split('-');
            List<int> list = new List<int>();
            for (int i = 0; i < c.Length; i++)
            {
                string s1 = c[i];
                int all = 0;
                for (int j = 0; j < s1.Length; j++)
                {
                    int temp = 0;
                    // The two tables differ only in their letter values. With 购买版 true, A to Z map
                    // to 8 to 33. Otherwise they map to 10 to 35.
                    if (购买版)
                    {
                        switch (s1[j])
                        {
                            case 'A':
                            case 'a': temp = 8; break;
                            case 'B':
                            case 'b': temp = 9; break;
                            case 'C':
                            case 'c': temp = 10; break;
                            case 'D':
                            case 'd': temp = 11; break;
                            case 'E':
                            case 'e': temp = 12; break;
                            case 'F':
                            case 'f': temp = 13; break;
                            case 'G':
                            case 'g': temp = 14; break;
                            case 'H':
                            case 'h': temp = 15; break;
                            case 'I':
                            case 'i': temp = 16; break;
                            case 'J':
                            case 'j': temp = 17; break;
                            case 'K':
                            case 'k': temp = 18; break;
                            case 'L':
                            case 'l': temp = 19; break;
                            case 'M':
                            case 'm': temp = 20; break;
                            case 'N':
                            case 'n': temp = 21; break;
                            case 'O':
                            case 'o': temp = 22; break;
                            case 'P':
                            case 'p': temp = 23; break;
                            case 'Q':
                            case 'q': temp = 24; break;
                            case 'R':
                            case 'r': temp = 25; break;
                            case 'S':
                            case 's': temp = 26; break;
                            case 'T':
                            case 't': temp = 27; break;
                            case 'U':
                            case 'u': temp = 28; break;
                            case 'V':
                            case 'v': temp = 29; break;
                            case 'W':
                            case 'w': temp = 30; break;
                            case 'X':
                            case 'x': temp = 31; break;
                            case 'Y':
                            case 'y': temp = 32; break;
                            case 'Z':
                            case 'z': temp = 33; break;
                            default:
                                // Digits map to 0 to 9. Any other character leaves temp at 0,
                                // because TryParse sets its out value to 0 on failure.
                                int.TryParse(s1[j].ToString(), out temp);
                                break;
                        }
                    }
                    else
                    {
                        switch (s1[j])
                        {
                            case 'A':
                            case 'a': temp = 10; break;
                            case 'B':
                            case 'b': temp = 11; break;
                            case 'C':
                            case 'c': temp = 12; break;
                            case 'D':
                            case 'd': temp = 13; break;
                            case 'E':
                            case 'e': temp = 14; break;
                            case 'F':
                            case 'f': temp = 15; break;
                            case 'G':
                            case 'g': temp = 16; break;
                            case 'H':
                            case 'h': temp = 17; break;
                            case 'I':
                            case 'i': temp = 18; break;
                            case 'J':
                            case 'j': temp = 19; break;
                            case 'K':
                            case 'k': temp = 20; break;
                            case 'L':
                            case 'l': temp = 21; break;
                            case 'M':
                            case 'm': temp = 22; break;
                            case 'N':
                            case 'n': temp = 23; break;
                            case 'O':
                            case 'o': temp = 24; break;
                            case 'P':
                            case 'p': temp = 25; break;
                            case 'Q':
                            case 'q': temp = 26; break;
                            case 'R':
                            case 'r': temp = 27; break;
                            case 'S':
                            case 's': temp = 28; break;
                            case 'T':
                            case 't': temp = 29; break;
                            case 'U':
                            case 'u': temp = 30; break;
                            case 'V':
                            case 'v': temp = 31; break;
                            case 'W':
                            case 'w': temp = 32; break;
                            case 'X':
                            case 'x': temp = 33; break;
                            case 'Y':
                            case 'y': temp = 34; break;
                            case 'Z':
                            case 'z': temp = 35; break;
                            default:
                                int.TryParse(s1[j].ToString(), out temp);
                                break;
                        }
                    }
                    all += temp;
                    // The added powers depend only on position. A four-character group always gets
                    // 1000+100+10, so its total stays small enough for int.
                    if (j + 1 < s1.Length)
                        all += (int)Math.Pow(10, s1.Length - j - 1);
                }
                list.Add(all);
            }
            // Joins the group numbers with dashes. Example: A1-12 becomes 19-13, since 12 gives
            // 1+10+2.
            string str = "";
            foreach (var item in list)
            {
                string result = item.ToString();
                if (str.Length > 0) str += "-";
                str += result;
            }
            return str;
        }
        /// <summary>
        /// The same transform as decode with 购买版 true. IsProfessionalEdition applies it to the
        /// machine fingerprint. An empty input splits into one empty group and yields 0, and a null
        /// input throws.
        /// </summary>
        public string DEdecode(string 注册码)
        {
            string[] c = 注册码.Split('-');
            List<int> list = new List<int>();
            for (int i = 0; i < c.Length; i++)
            {
                string s1 = c[i];
                int all = 0;
                for (int j = 0; j < s1.Length; j++)
                {
                    int temp = 0;

                    // A to Z in either case map to 8 to 33, and digits to their own value.
                    switch (s1[j])
                    {
                        case 'A':
                        case 'a': temp = 8; break;
                        case 'B':
                        case 'b': temp = 9; break;
                        case 'C':
                        case 'c': temp = 10; break;
                        case 'D':
                        case 'd': temp = 11; break;
                        case 'E':
                        case 'e': temp = 12; break;
                        case 'F':
                        case 'f': temp = 13; break;
                        case 'G':
                        case 'g': temp = 14; break;
                        case 'H':
                        case 'h': temp = 15; break;
                        case 'I':
                        case 'i': temp = 16; break;
                        case 'J':
                        case 'j': temp = 17; break;
                        case 'K':
                        case 'k': temp = 18; break;
                        case 'L':
                        case 'l': temp = 19; break;
                        case 'M':
                        case 'm': temp = 20; break;
                        case 'N':
                        case 'n': temp = 21; break;
                        case 'O':
                        case 'o': temp = 22; break;
                        case 'P':
                        case 'p': temp = 23; break;
                        case 'Q':
                        case 'q': temp = 24; break;
                        case 'R':
                        case 'r': temp = 25; break;
                        case 'S':
                        case 's': temp = 26; break;
                        case 'T':
                        case 't': temp = 27; break;
                        case 'U':
                        case 'u': temp = 28; break;
                        case 'V':
                        case 'v': temp = 29; break;
                        case 'W':
                        case 'w': temp = 30; break;
                        case 'X':
                        case 'x': temp = 31; break;
                        case 'Y':
                        case 'y': temp = 32; break;
                        case 'Z':
                        case 'z': temp = 33; break;
                        default:
                            int.TryParse(s1[j].ToString(), out temp);
                            break;
                    }
                    all += temp;
                    // Example for group 1AB2: 1+1000, plus 8+100, plus 9+10, plus 2 gives 1130.
                    if (j + 1 < s1.Length)
                        all += (int)Math.Pow(10, s1.Length - j - 1);
                }
                list.Add(all);
            }
            // The output keeps the input's group count, with the numbers joined by dashes.
            string str = "";
            foreach (var item in list)
            {
                string result = item.ToString();
                if (str.Length > 0) str += "-";
                str += result;
            }
            return str;
        }
    }
}
