// Stand-in for Baidu's speech cloud, which Baidu.Aip.Speech.Tts (package Baidu.AI) calls and
// which cannot be reached here. The SDK asks GET https://aip.baidubce.com/oauth/2.0/token
// (grant_type, client_id, client_secret) for a JSON access_token, then POSTs a form (tex, tok,
// cuid, lan, ctp and the options spd, vol, per) to http://tsn.baidu.com/text2audio; an audio
// Content-Type answers the audio, JSON an error (err_no, err_msg). A local server at the setting
// BaiduSpeech:Url answers both, the audio being the UTF-8 bytes of tex, and WebRequest prefixes
// send the SDK's requests for those two hosts to it. Without the setting nothing starts.
#pragma warning disable SYSLIB0014 // the SDK makes its requests through WebRequest
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace AbpStubs.Speech;

public class BaiduSpeechStandIn(IConfiguration configuration) : IHostedService
{
    private const string Token = "stand-in-token";
    private static Uri _address;
    private WebApplication _server;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var url = configuration["BaiduSpeech:Url"];
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore();
        _server = builder.Build();
        _server.Urls.Add(url);
        _server.Run(AnswerAsync);
        await _server.StartAsync(cancellationToken);
        // The bound address, so that port 0 (any free port) works too.
        _address = new Uri(_server.Urls.First());
        WebRequest.RegisterPrefix("https://aip.baidubce.com/", new Redirect());
        WebRequest.RegisterPrefix("http://tsn.baidu.com/", new Redirect());
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (_server != null)
        {
            await _server.DisposeAsync();
        }
    }

    private static async Task AnswerAsync(HttpContext context)
    {
        if (context.Request.Path == "/oauth/2.0/token")
        {
            await context.Response.WriteAsJsonAsync(new { access_token = Token, expires_in = 2592000 });
            return;
        }
        var form = await context.Request.ReadFormAsync();
        if (form["tok"] != Token)
        {
            await context.Response.WriteAsJsonAsync(new { err_no = 502, err_msg = "access token invalid" });
            return;
        }
        context.Response.ContentType = "audio/mp3";
        await context.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(form["tex"].ToString()));
    }

    private class Redirect : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri(_address, uri.PathAndQuery));
        }
    }
}
