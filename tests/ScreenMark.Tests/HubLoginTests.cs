using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace ScreenMark.Tests;

// 用户登录经过 stubs/Hub（在测试内于回环地址的空闲端口启动）
public class HubLoginTests
{
    private static readonly Lazy<string> Hub = new(() =>
    {
        int port = FreePort();
        var entry = Assembly.Load("Hub").EntryPoint!;
        Task.Run(() => entry.Invoke(null, new object[] { new[] { "--urls", $"http://127.0.0.1:{port}" } }));
        for (int i = 0; i < 300; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        return $"127.0.0.1:{port}";
    });

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task LoginReturnsVersionHistoryOrEmpty()
    {
        APPInterface.官方_API接口 = Hub.Value;
        string versions = await APPInterface.用户登录("GARROLIA", "机密");
        Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "update_documents.json")), versions);
        Assert.Contains("GARROLIA\t机密\t3.1.3", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "reports.log")));

        APPInterface.官方_API接口 = $"127.0.0.1:{FreePort()}";
        Assert.Equal("", await APPInterface.用户登录("GARROLIA", "机密"));
    }
}
