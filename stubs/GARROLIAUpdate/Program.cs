// Stand-in for GARROLIAUpdate.exe, the separate updater that ScreenMark's 立即更新 starts (APPInterface.启动更新).
// Its one argument is the comma-separated list of APPInterface.arguments:
// "", install folder, package address without scheme, download folder, package file name, program to start again, "".
// It waits for that program to end, downloads the package, extracts it over the install folder and starts the program again.
using System.Diagnostics;
using System.IO.Compression;

try
{
    // 路径未加引号，含空格时会被拆成多个参数，这里重新拼接
    string[] 参数 = string.Join(" ", args).Split(',');
    if (参数.Length < 6)
        throw new ArgumentException("参数不完整：\"\",安装目录,下载地址,下载目录,文件名,启动程序,\"\"");
    string 安装目录 = 参数[1], 下载地址 = 参数[2], 下载目录 = 参数[3], 文件名 = 参数[4], 启动程序 = 参数[5];

    // 等待主程序退出
    foreach (Process 进程 in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(启动程序)))
        进程.WaitForExit();

    // 下载更新包
    string 更新包 = Path.Combine(下载目录, 文件名);
    using (HttpClient client = new HttpClient())
    {
        Console.WriteLine("下载 http://" + 下载地址);
        byte[] 数据 = await client.GetByteArrayAsync("http://" + 下载地址);
        await File.WriteAllBytesAsync(更新包, 数据);
    }

    // 解压覆盖安装目录，删除下载文件
    ZipFile.ExtractToDirectory(更新包, 安装目录, overwriteFiles: true);
    File.Delete(更新包);
    Console.WriteLine("已更新到 " + 安装目录);

    // 重新启动主程序
    Process.Start(启动程序);
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine("更新失败: " + ex.Message);
    return 1;
}
