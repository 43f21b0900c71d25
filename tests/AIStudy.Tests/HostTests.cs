/*
 * Checks the host as a whole. One test round-trips a test show through insert and select and shows
 * that an unknown id answers 404 Site:DataNotExists. The other resolves every concrete application
 * service class from the application module's assembly within one scope.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.TaldeTia.AIStudy;
using Volo.Abp.Application.Services;

namespace AIStudy.Tests;

[Collection("host")]
public class HostTests(HostFixture host)
{
    [Fact]
    public async Task A_test_show_is_stored_and_read_back_and_a_missing_id_answers_DataNotExists()
    {
        var created = await host.OkAsync(HttpMethod.Post, "api/app/test-shows-admin/insert",
            new { channelId = Guid.NewGuid(), title = "Show", code = "S1", config = new { color = "red" }, status = 1, sort = 2 });

        var read = await host.OkAsync(HttpMethod.Post, $"api/app/test-shows-admin/select/{created.GetProperty("id")}");

        Assert.Equal("Show", read.GetProperty("title").GetString());
        Assert.Equal("red", read.GetProperty("config").GetProperty("color").GetString());
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, $"api/app/test-shows-admin/select/{Guid.NewGuid()}");
    }

    [Fact]
    public void Every_application_service_resolves_with_its_dependencies()
    {
        using var scope = host.Services.CreateScope();
        foreach (var type in typeof(AIStudyApplicationModule).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IApplicationService).IsAssignableFrom(t)))
        {
            // GetRequiredService throws when the class or any constructor dependency is
            // unregistered. The cast assumes each such class derives from ApplicationService, and
            // the assertion checks that its LazyServiceProvider was set.
            Assert.NotNull(((ApplicationService)scope.ServiceProvider.GetRequiredService(type)).LazyServiceProvider);
        }
    }
}
