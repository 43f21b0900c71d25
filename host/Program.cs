using QuaviNia.TaldeTia.AIStudy.Host;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<AIStudyHostModule>();
var app = builder.Build();
application.Initialize(app.Services);
app.MapControllers();
app.Run();

public partial class Program
{
}
