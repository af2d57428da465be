using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ScreenMark.Procedure;
using Xunit;

namespace ScreenMark.Tests;

public class RuleTests
{
    [Theory]
    [InlineData("3.2.0", "3.1.3", true)]
    [InlineData("3.1.2", "3.1.3", false)]
    [InlineData("3.1.3", "3.1.3", false)]
    [InlineData("3.1", "3.1.0", false)]
    [InlineData("v3.2", "3.1.3", true)]
    [InlineData(null, "3.1.3", false)]
    public void VersionRule(string newVersion, string current, bool expected)
    {
        Assert.Equal(expected, APPInterface.IsNewVersion(newVersion, current));
    }

    [Fact]
    public void MachineCodeSumsEachGroup()
    {
        // "1234" -> 1+1000 + 2+100 + 3+10 + 4；"AB" -> 8+10 + 9
        Assert.Equal("1120-27-33", new Hardware().DEdecode("1234-AB-z"));
    }

    [Fact]
    public void AddressesAreIPv4WithColonMacs()
    {
        var addresses = Hardware.GetIpAndMacAddresses();
        Assert.NotEmpty(addresses);
        foreach (var (ip, mac) in addresses)
        {
            Assert.True(IPAddress.TryParse(ip, out var address) && address.AddressFamily == AddressFamily.InterNetwork, ip);
            Assert.Matches(new Regex("^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"), mac);
        }
    }
}
