using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ScreenMark.Tests;

// 用户登录经过 stubs/Hub（在测试内于回环地址的空闲端口以 HTTPS 启动，证书为 127.0.0.1 自签）
public class HubLoginTests
{
    private static readonly X509Certificate2 证书 = 自签证书();

    private static X509Certificate2 自签证书()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    }

    private static readonly Lazy<string> Hub = new(() =>
    {
        int port = FreePort();
        string pfx = Path.Combine(AppContext.BaseDirectory, "hub.pfx");
        File.WriteAllBytes(pfx, 证书.Export(X509ContentType.Pfx, "hub"));
        var entry = Assembly.Load("Hub").EntryPoint!;
        Task.Run(() => entry.Invoke(null, new object[] { new[] { "--urls", $"https://127.0.0.1:{port}",
            "--Kestrel:Certificates:Default:Path", pfx, "--Kestrel:Certificates:Default:Password", "hub" } }));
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
        // 只在本测试期间信任这张证书
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        var 公钥证书 = X509CertificateLoader.LoadCertificate(证书.RawData);
        store.Add(公钥证书);
        string versions;
        try
        {
            versions = await APPInterface.用户登录("GARROLIA", "机密");
        }
        finally
        {
            store.Remove(公钥证书);
        }
        Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "update_documents.json")), versions);
        Assert.Contains("GARROLIA\t机密\t3.1.3", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "reports.log")));

        APPInterface.官方_API接口 = $"127.0.0.1:{FreePort()}";
        Assert.Equal("", await APPInterface.用户登录("GARROLIA", "机密"));
    }
}
