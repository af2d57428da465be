using Newtonsoft.Json;
using Xunit;

namespace ScreenMark.Tests;

// 设置文件与授权文件：都在程序目录下
public class LocalFileTests
{
    [Fact]
    public void SettingsSavedEncryptedReadBack()
    {
        var config = new WatermarkConfig
        {
            WatermarkText = "机密_192.168.1.2",
            FontSize = 24,
            PositionX = 120.5,
            Opacity = 0.35,
            SelectedFont = "Arial",
            FullScreenMode = true,
            TextColor = "#FFFF0000",
            ShowIP = true,
            UseBackground = true,
            BackgroundOption = 1,
            BackgroundColor = "#FF0000FF"
        };
        string json = JsonConvert.SerializeObject(config, Formatting.Indented);
        APPInterface.加密保存(json, APPInterface.本地配置路径);

        string stored = File.ReadAllText(APPInterface.本地配置路径);
        Assert.DoesNotContain("机密", stored);
        Assert.DoesNotContain("WatermarkText", stored);

        var read = JsonConvert.DeserializeObject<WatermarkConfig>(APPInterface.解密读取());
        Assert.Equivalent(config, read);

        // 损坏的文件（截断）与缺失的文件都读不出设置
        File.WriteAllText(APPInterface.本地配置路径, stored.Substring(0, stored.Length / 2));
        Assert.True(string.IsNullOrEmpty(APPInterface.解密读取()));
        File.Delete(APPInterface.本地配置路径);
        Assert.True(string.IsNullOrEmpty(APPInterface.解密读取()));
    }

    [Fact]
    public void NoValidLicenceGivesFreeEdition()
    {
        string[] names = { "key", "user_id", "post", "ToolName", "device_name", "current_date" };
        File.Delete(APPInterface.密钥路径);
        var data = APPInterface.授权数据();
        Assert.Equal(names.OrderBy(n => n), data.Keys.OrderBy(n => n));
        Assert.All(data.Values, Assert.Null);

        File.WriteAllText(APPInterface.密钥路径, Convert.ToBase64String(new byte[64]));
        try
        {
            data = APPInterface.授权数据();
            Assert.Equal(names.Length, data.Count);
            Assert.All(data.Values, Assert.Null);
        }
        finally
        {
            File.Delete(APPInterface.密钥路径);
        }
    }
}
