/*
 * Checks that saving a question or a store test turns each prompt marked isAudio into a spoken
 * file. The response carries that file's URL in the prompt's audio member, and the host serves the
 * file back at it. SeedTimbre runs first in each test, because both endpoints look up the timbre
 * and its third-party config by the id sent in the request. Prompts builds one spoken and one
 * shown prompt, and AssertSpokenAsync checks both after insert and again after update.
 */
using System.Net;
using System.Text.Json;
using QuaviNia.TaldeTia.AICharacter.Character;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.FileSystem.File;
using TestEntity = QuaviNia.TaldeTia.AIStudy.Test.Tests;
using QuaviNia.TaldeTia.Site.Common;
using QuaviNia.TaldeTia.Store.Store;

namespace AIStudy.Tests;

[Collection("host")]
public class SpokenPromptTests(HostFixture host)
{
    /// <summary>
    /// Prefix the spoken prompt's audio URL must start with, followed by the Audios/ folder.
    /// </summary>
    private const string FileServerUrl = "http://127.0.0.1:5000/uploads/";

    private Guid SeedTimbre()
    {
        // Config and timbre are seeded together, since the timbre refers to the config through
        // ThirdPartyAppConfigId.
        var config = new ThirdPartyAppConfigs { Id = Guid.NewGuid(), APIKey = "key", SecretKey = "secret" };
        var timbre = new Timbres { Id = Guid.NewGuid(), ThirdPartyAppConfigId = config.Id, ThirdPartyTimbresCode = 3 };
        host.Seed(config, timbre);
        return timbre.Id;
    }

    /// <summary>
    /// Index 0 is spoken and index 1 is only shown with a url, the order AssertSpokenAsync reads
    /// them in.
    /// </summary>
    private static object[] Prompts(string spoken) => [new { text = spoken, isAudio = true }, new { text = "shown", url = "u" }];

    /// <summary>
    /// The spoken prompt's Audio is the uploaded file's URL, the file holding the stand-in's audio
    /// of its text; the other prompt keeps an empty Audio.
    /// </summary>
    private async Task AssertSpokenAsync(JsonElement prompts, string text)
    {
        var audio = prompts[0].GetProperty("audio").GetString();
        // The uploaded file's URL, under the Audios/ folder of the file server prefix.
        Assert.StartsWith(FileServerUrl + "Audios/", audio);
        // The file server hands the file back at its URL.
        Assert.Equal(text, await host.CreateClient().GetStringAsync(new Uri(audio).AbsolutePath));
        // The shown prompt gets an empty string, not a missing member.
        Assert.Equal("", prompts[1].GetProperty("audio").GetString());
    }

    [Fact]
    public async Task A_question_speaks_its_audio_prompts_on_insert_and_update_and_an_unknown_timbre_answers_DataNotExists()
    {
        var timbre = SeedTimbre();
        var test = new TestEntity { Id = Guid.NewGuid(), ChannelId = Guid.NewGuid(), Type = TestType.System };
        var file = new Files { Id = Guid.NewGuid(), Url = "f/apple" };
        host.Seed(test, file);

        // The two prompts from Prompts, a third spoken prompt on a seeded file and a spoken
        // success prompt; the timbre sends speedOfSpeech and volume besides its id.
        var created = await host.OkAsync(HttpMethod.Post, "api/app/questions-admin/insert",
            new { testId = test.Id, title = "Q", timbre = new { id = timbre, speedOfSpeech = -1, volume = 5 }, prompts = Prompts("hello").Append(new { id = file.Id, text = "apple", isAudio = true }), successPrompts = new[] { new { text = "well done", isAudio = true } } });
        await AssertSpokenAsync(created.GetProperty("prompts"), "hello");
        // A prompt on a file is spoken too.
        Assert.EndsWith(".mp3", created.GetProperty("prompts")[2].GetProperty("audio").GetString());
        Assert.EndsWith(".mp3", created.GetProperty("successPrompts")[0].GetProperty("audio").GetString());

        // Update sends only the timbre id and new prompts, and the spoken prompt's file is made
        // again from the new text.
        var updated = await host.OkAsync(HttpMethod.Put, $"api/app/questions-admin/update/{created.GetProperty("id")}",
            new { title = "Q", timbre = new { id = timbre }, prompts = Prompts("hello again") });
        await AssertSpokenAsync(updated.GetProperty("prompts"), "hello again");

        // A timbre id with no seeded row is refused with 404.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, "api/app/questions-admin/insert",
            new { testId = test.Id, title = "Q", timbre = new { id = Guid.NewGuid() }, prompts = Prompts("lost") });
        // Insert refuses a spoken prompt without a timbre.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:PromptTextToAudioThirdPartyAppConfigValueError", HttpMethod.Post, "api/app/questions-admin/insert",
            new { testId = test.Id, title = "Q", prompts = Prompts("mute") });
    }

    [Fact]
    public async Task A_store_test_speaks_its_audio_prompts_on_insert_and_update_and_an_unknown_timbre_answers_DataNotExists()
    {
        var timbre = SeedTimbre();
        var (channel, user) = (Guid.NewGuid(), Guid.NewGuid());
        var store = new Stores { Id = Guid.NewGuid(), ChannelId = channel };
        host.Seed(store, new StoreUsers { Id = Guid.NewGuid(), StoreId = store.Id, UserId = user });

        // The caller is a user of a store on the same channel, which the store insert needs.
        var created = await host.OkAsync(HttpMethod.Post, "api/app/tests-store/insert",
            new { channelId = channel, title = "T", timbre = new { id = timbre, speedOfSpeech = 5, volume = -1 }, prompts = Prompts("welcome") }, user);
        await AssertSpokenAsync(created.GetProperty("prompts"), "welcome");

        var updated = await host.OkAsync(HttpMethod.Put, $"api/app/tests-store/update/{created.GetProperty("id")}",
            new { channelId = channel, title = "T", timbre = new { id = timbre }, prompts = Prompts("welcome back") }, user);
        await AssertSpokenAsync(updated.GetProperty("prompts"), "welcome back");

        // An unknown timbre is refused with 404 here too, with the same caller and channel.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, "api/app/tests-store/insert",
            new { channelId = channel, title = "T", timbre = new { id = Guid.NewGuid() }, prompts = Prompts("lost") }, user);
    }
}
