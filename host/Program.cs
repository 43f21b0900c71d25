using AbpStubs.Speech;
using QuaviNia.TaldeTia.AIStudy.Host;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<AIStudyHostModule>();
// Starts the stand-in for Baidu's speech cloud when the setting BaiduSpeech:Url is present.
builder.Services.AddHostedService<BaiduSpeechStandIn>();
var app = builder.Build();
application.Initialize(app.Services);
app.MapControllers();
app.Run();

public partial class Program
{
}
