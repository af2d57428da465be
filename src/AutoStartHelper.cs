using System.Windows;
using Microsoft.Win32;

namespace ScreenMark
{
    /// <summary>
    /// 开机启动（当前用户的 Run 注册表项）与专业版提示
    /// </summary>
    public static class AutoStartHelper
    {
        private const string RunPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        // 设置或取消开机启动
        public static void SetAutoStart(bool enable)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RunPath))
            {
                if (enable)
                {
                    regKey.SetValue(APPInterface.软件名称, "\"" + Environment.ProcessPath + "\"");
                }
                else
                {
                    regKey.DeleteValue(APPInterface.软件名称, false);
                }
            }
        }

        // 是否已设置开机启动
        public static bool IsAutoStartEnabled()
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RunPath))
            {
                return regKey?.GetValue(APPInterface.软件名称) != null;
            }
        }

        // 专业版功能提示
        public static void 专业版提示()
        {
            MessageBox.Show("该功能为专业版功能，请获取专业版授权后使用！", "专业版提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
