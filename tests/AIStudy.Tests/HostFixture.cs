using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.TaldeTia.AIStudy.EntityFrameworkCore;

namespace AIStudy.Tests;

/// <summary>
/// The host, started in-process on a temporary SQLite file and upload folder.
/// </summary>
public class HostFixture : WebApplicationFactory<Program>
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("aistudy-tests").FullName;

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(Folder, "test.db")}");
        builder.UseSetting("FileServer:Folder", Path.Combine(Folder, "uploads"));
        // The stand-in for Baidu's speech cloud, on any free port.
        builder.UseSetting("BaiduSpeech:Url", "http://127.0.0.1:0");
    }

    /// <summary>
    /// Inserts rows that other parts of the platform write.
    /// </summary>
    public void Seed(params object[] rows)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AIStudyDbContext>();
        db.AddRange(rows);
        db.SaveChanges();
    }

    public T Query<T>(Func<AIStudyDbContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<AIStudyDbContext>());
    }

    /// <summary>
    /// Sends a request as the given user and answers the status and the JSON body.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonElement Body)> SendAsync(HttpMethod method, string url, object body = null, Guid? userId = null)
    {
        var client = CreateClient();
        var request = new HttpRequestMessage(method, url);
        if (body != null)
        {
            request.Content = JsonContent.Create(body);
        }
        if (userId != null)
        {
            request.Headers.Add("X-User-Id", userId.ToString());
        }
        var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }

    public async Task<JsonElement> OkAsync(HttpMethod method, string url, object body = null, Guid? userId = null)
    {
        var (status, json) = await SendAsync(method, url, body, userId);
        Assert.True(status == HttpStatusCode.OK, $"{method} {url}: {(int)status} {json}");
        return json;
    }

    /// <summary>
    /// Asserts that the request answers the business error with the code and status.
    /// </summary>
    public async Task ErrorAsync(HttpStatusCode expectedStatus, string code, HttpMethod method, string url, object body = null, Guid? userId = null)
    {
        var (status, json) = await SendAsync(method, url, body, userId);
        Assert.True(status == expectedStatus, $"{method} {url}: {(int)status} {json}");
        Assert.Equal(code, json.GetProperty("error").GetProperty("code").GetString());
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
