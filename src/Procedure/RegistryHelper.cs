using Microsoft.Win32; // 引入注册表操作空间

namespace ScreenMark.Procedure
{
    public static class RegistryHelper
    {
        // 注册表路径
        private const string RegistryPath = "Software\\GARROLIA\\ScreenMark";

        // 保存数据到注册表
        public static void SaveToRegistry(string key, string value)
        {
            // CreateSubKey opens the key for writing and creates the path if it does not exist
            // yet, so saving works on first run.
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                if (regKey != null)
                {
                    regKey.SetValue(key, value);
                }
            }
        }

        // 从注册表读取数据
        public static string ReadFromRegistry(string key)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                if (regKey != null)
                {
                    // If the key exists but the value is missing, this returns null.
                    return regKey.GetValue(key)?.ToString();
                }
            }
            // Null here means the whole key is absent, the same result as a missing value under an
            // existing key.
            return null;
        }

        // 删除注册表项
        public static void DeleteFromRegistry(string key)
        {
            // The key must be opened writable, because a read-only handle cannot delete values.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath, true))
            {
                if (regKey != null)
                {
                    // Passing false makes deleting a value that does not exist a no-op instead of
                    // an exception.
                    regKey.DeleteValue(key, false);
                }
            }
        }
    }
}
