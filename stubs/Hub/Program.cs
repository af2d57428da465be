// Stand-in for the hub web API that ScreenMark talks to (官方_API接口), which cannot be had here.
// POST /wp-json/hub/api/set_WatermarkTool: logs the report and answers with the version history of update_documents.json.
// POST /wp-json/hub/api/WatermarkToolFeedback: keeps the feedback.
// GET of any other path: the file under www/ (the update package ScreenMark/UpdateScreenMark/ScreenMark.zip), else 404.
// Listens on the address given with --urls, by default http://127.0.0.1:8080.
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:8080");
var app = builder.Build();

string 目录 = AppContext.BaseDirectory;
string www = Directory.CreateDirectory(Path.Combine(目录, "www")).FullName;
object 文件锁 = new();

// 用户登录：记录上报，返回版本历史
app.MapPost("/wp-json/hub/api/set_WatermarkTool", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    lock (文件锁)
        File.AppendAllText(Path.Combine(目录, "reports.log"),
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{form["username"]}\t{form["watermark_name"]}\t{form["app_version"]}\n");
    string versions = File.ReadAllText(Path.Combine(目录, "update_documents.json"));
    return Results.Json(new { status = true, success = true, versions });
});

// 用户反馈
app.MapPost("/wp-json/hub/api/WatermarkToolFeedback", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string content = form["content"].ToString();
    if (string.IsNullOrWhiteSpace(content))
        return Results.Json(new { success = false, message = "反馈内容不能为空" });
    lock (文件锁)
        File.AppendAllText(Path.Combine(目录, "feedback.txt"),
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{form["author_name"]}\t{content.ReplaceLineEndings(" ")}\n");
    return Results.Json(new { success = true });
});

// 其它路径：www 下的文件（更新包）
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(www), ServeUnknownFileTypes = true });

app.Run();
