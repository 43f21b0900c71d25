using AbpStubs.Speech;
using Microsoft.Extensions.FileProviders;
using QuaviNia.TaldeTia.AIStudy.Host;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<AIStudyHostModule>();
// Starts the stand-in for Baidu's speech cloud when the setting BaiduSpeech:Url is present.
builder.Services.AddHostedService<BaiduSpeechStandIn>();
var app = builder.Build();
application.Initialize(app.Services);
// The file server stand-in hands the uploaded files back at the path of FileServer:Url.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Directory.CreateDirectory(app.Configuration["FileServer:Folder"]).FullName),
    RequestPath = new Uri(app.Configuration["FileServer:Url"]).AbsolutePath.TrimEnd('/')
});
app.MapControllers();
app.Run();

public partial class Program
{
}
