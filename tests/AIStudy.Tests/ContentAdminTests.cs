/*
 * Drives the admin endpoints for questions, test items and test shows over HTTP through the shared
 * host fixture, and checks what the service stores and answers. Helpers seed a test row and two
 * file rows straight into the database. Each test then posts JSON bodies and compares flattened
 * strings built from the JSON replies. Seeded file ids let the tests check that a prompt or media
 * reference to a file reads back with that file's title and url. Every test makes fresh test and
 * channel ids, so filters by those ids see only that test's rows in the shared database.
 */
using System.Net;
using System.Text.Json;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.FileSystem.File;
using static System.Net.Http.HttpMethod;

namespace AIStudy.Tests;

[Collection("host")]
public class ContentAdminTests(HostFixture host)
{
    /// <summary>
    /// Route prefixes for the question, item and show admin endpoints; each test appends an action
    /// such as insert, select/{id}, update/{id}, delete/{id} or get-page.
    /// </summary>
    private const string Q = "api/app/questions-admin/", I = "api/app/test-items-admin/", S = "api/app/test-shows-admin/";

    /// <summary>
    /// Seeds a test row with fresh test, channel and user ids and answers its id. The type defaults
    /// to System, which the question and item endpoints require, as the refusal test shows. showId
    /// lets a test tie the row to a test show.
    /// </summary>
    private Guid Test(TestType type = TestType.System, Guid? showId = null)
    {
        var id = Guid.NewGuid();
        host.Seed(new QuaviNia.TaldeTia.AIStudy.Test.Tests { Id = id, ChannelId = Guid.NewGuid(), UserId = Guid.NewGuid(), Type = type, TestShowId = showId });
        return id;
    }

    /// <summary>
    /// Seeds two file rows whose titles and urls the assertions later expect to see copied into
    /// prompts and media, and answers their ids.
    /// </summary>
    private (Guid, Guid) TwoFiles()
    {
        Guid apple = Guid.NewGuid(), pear = Guid.NewGuid();
        host.Seed(new Files { Id = apple, Title = "Apple", Url = "f/apple" }, new Files { Id = pear, Title = "Pear", Url = "f/pear" });
        return (apple, pear);
    }

    /// <summary>
    /// Flattens a prompt array to "text url" pairs joined by "|". A prompt with an empty or null
    /// url ends in a trailing space, as in "well ".
    /// </summary>
    private static string Prompts(JsonElement e, string name) =>
        string.Join("|", e.GetProperty(name).EnumerateArray().Select(p => $"{p.GetProperty("text")} {p.GetProperty("url")}"));

    /// <summary>
    /// Renders a page reply as "totalCount:title,title", so one string checks both the count and
    /// the order, e.g. "2:Other,New one".
    /// </summary>
    private static string Titles(JsonElement page) =>
        page.GetProperty("totalCount") + ":" + string.Join(",", page.GetProperty("items").EnumerateArray().Select(x => x.GetProperty("title").GetString()));

    [Fact]
    public async Task A_question_keeps_text_prompts_takes_file_url_and_title_and_reads_back_typed()
    {
        var test = Test();
        var (apple, pear) = TwoFiles();
        // The four prompts are a plain text prompt, a file prompt with empty text, a file prompt
        // with its own text "mine" and url "x", and a prompt pointing at an unknown file id, which
        // the reply is expected to drop.
        var created = await host.OkAsync(Post, Q + "insert", new
        {
            testId = test, title = "Q1", showTime = 5, status = 1,
            prompts = new object[] { new { text = "hi", url = "u" }, new { id = apple, text = "" }, new { id = pear, text = "mine", url = "x" }, new { id = Guid.NewGuid(), text = "gone" } },
            successPrompts = new object[] { new { text = "well" }, new { id = pear } },
            answer = new { answers = new[] { new { answerItems = new[] { apple, pear } } } },
            showTestItems = new[] { pear, apple }
        });
        // A second question with only a title, so the list endpoint has two rows to return.
        await host.OkAsync(Post, Q + "insert", new { testId = test, title = "Q2" });

        var read = await host.OkAsync(Post, Q + "select/" + created.GetProperty("id"));
        // The file prompts take the file's url, and take its title only when their own text is
        // empty: "mine" is kept but "x" becomes "f/pear".
        Assert.Equal("hi u|Apple f/apple|mine f/pear", Prompts(read, "prompts"));
        // The text-only success prompt reads back as "well " with no url; the file-only prompt
        // takes Pear's title and url.
        Assert.Equal("well |Pear f/pear", Prompts(read, "successPrompts"));
        // Answer groups and showTestItems come back in the order sent, so the second answer item
        // is pear and the second shown item is apple.
        Assert.Equal(pear, read.GetProperty("answer").GetProperty("answers")[0].GetProperty("answerItems")[1].GetGuid());
        Assert.Equal(apple, read.GetProperty("showTestItems")[1].GetGuid());
        var list = await host.OkAsync(Get, Q + "get-test-questions-list?testId=" + test);
        // The titles are sorted before comparing, so the list's own order is not part of the
        // check.
        Assert.Equal(["Q1", "Q2"], list.EnumerateArray().Select(x => x.GetProperty("title").GetString()).Order());
    }

    [Fact]
    public async Task Questions_are_updated_paged_by_status_and_keyword_and_deleted()
    {
        var test = Test();
        var (apple, _) = TwoFiles();
        var id = (await host.OkAsync(Post, Q + "insert", new { testId = test, title = "Old" })).GetProperty("id");
        // The unfiltered page below lists this row before the updated one.
        await host.OkAsync(Post, Q + "insert", new { testId = test, title = "Other", sort = 1 });

        // Unlike insert, update keeps an audio prompt without a timbre, with no audio.
        var updated = await host.OkAsync(Put, Q + "update/" + id, new { title = "New one", status = 1, prompts = new object[] { new { id = apple }, new { text = "said", isAudio = true } } });
        // The file prompt takes Apple's title and url; the audio prompt keeps the text "said" and
        // an empty url.
        Assert.Equal("Apple f/apple|said ", Prompts(updated, "prompts"));
        Assert.True(updated.GetProperty("prompts")[1].GetProperty("isAudio").GetBoolean());
        // Only the updated question has status 1, so the status filter returns it alone.
        Assert.Equal("1:New one", Titles(await host.OkAsync(Get, Q + $"get-page?testId={test}&status=1")));
        // The keyword is sent with spaces around it and still matches "Other", so the filter
        // ignores the surrounding blanks.
        Assert.Equal("1:Other", Titles(await host.OkAsync(Get, Q + $"get-page?testId={test}&keyword=%20Oth%20")));
        Assert.Equal("2:Other,New one", Titles(await host.OkAsync(Get, Q + $"get-page?testId={test}")));
        // Page 2 of size 1 still reports a total of 2 but holds exactly one title, hence no comma.
        Assert.Matches("^2:[^,]+$", Titles(await host.OkAsync(Get, Q + $"get-page?testId={test}&pageSize=1&currentPage=2")));

        await host.OkAsync(Delete, Q + "delete/" + id);
        // Once a question is deleted, select answers 404 with the Site:DataNotExists code.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", Post, Q + "select/" + id);
    }

    [Fact]
    public async Task Non_system_tests_are_refused_and_an_audio_prompt_needs_a_timbre()
    {
        // A Store test, with a question and an item seeded directly under it because insert for
        // such a test is refused.
        var store = Test(TestType.Store);
        Guid question = Guid.NewGuid(), item = Guid.NewGuid();
        host.Seed(new Questions { Id = question, TestId = store }, new TestItems { Id = item, TestId = store });
        // Every question and item action, including reads and lists, is tried against the Store
        // test, and each must answer 403 with the same code. Null bodies send no content.
        foreach (var (method, url, body) in new (HttpMethod, string, object)[]
        {
            (Post, Q + "insert", new { testId = store }), (Post, Q + "select/" + question, null), (Put, Q + "update/" + question, new { title = "x" }),
            (Delete, Q + "delete/" + question, null), (Get, Q + "get-page?testId=" + store, null), (Get, Q + "get-test-questions-list?testId=" + store, null),
            (Post, I + "insert", new { testId = store }), (Post, I + "select/" + item, null), (Put, I + "update/" + item, new { title = "x" }),
            (Delete, I + "delete/" + item, null), (Get, I + "get-page?testId=" + store, null),
        })
        {
            await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:OnlyCanSelectSystemTest", method, url, body);
        }

        var test = Test();
        // An audio prompt with no timbre; insert is expected to refuse it in either prompt list.
        var spoken = new[] { new { text = "say", isAudio = true } };
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:PromptTextToAudioThirdPartyAppConfigValueError", Post, Q + "insert", new { testId = test, prompts = spoken });
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:PromptTextToAudioThirdPartyAppConfigValueError", Post, Q + "insert", new { testId = test, successPrompts = spoken });
    }

    [Fact]
    public async Task Items_take_media_from_a_file_or_a_url_and_are_updated_paged_deleted()
    {
        var test = Test();
        var (apple, pear) = TwoFiles();
        // The image gives both a file id and a url, and the file's url "f/apple" is expected to
        // win; the video has only a url and the audio only a file id.
        var red = await host.OkAsync(Post, I + "insert", new
        {
            testId = test, title = "Red apple", status = 1, config = new { size = 2 },
            image = new { id = apple, url = "x" }, video = new { url = "v/1" }, audio = new { id = pear }
        });
        await host.OkAsync(Post, I + "insert", new { testId = test, title = "Green pear", sort = 1 });
        var id = red.GetProperty("id");

        var read = await host.OkAsync(Post, I + "select/" + id);
        // Media read back as plain url strings, and config keeps the posted JSON object.
        Assert.Equal("f/apple v/1 f/pear 2", $"{read.GetProperty("image")} {read.GetProperty("video")} {read.GetProperty("audio")} {read.GetProperty("config").GetProperty("size")}");
        // "Green pear" was inserted without a status, and the status 0 filter finds it.
        Assert.Equal("1:Green pear", Titles(await host.OkAsync(Get, I + $"get-page?testId={test}&status=0")));
        Assert.Equal("1:Red apple", Titles(await host.OkAsync(Get, I + $"get-page?testId={test}&keyword=apple")));
        Assert.Equal("2:Green pear,Red apple", Titles(await host.OkAsync(Get, I + "get-page?testId=" + test)));

        // Update recomputes every link; omitted media are cleared.
        var updated = await host.OkAsync(Put, I + "update/" + id, new { title = "Apple 2", image = new { url = "i/2" }, audio = new { id = apple } });
        // Expected "i/2  f/apple": the omitted video reads back empty, hence the double space.
        Assert.Equal("i/2  f/apple", $"{updated.GetProperty("image")} {updated.GetProperty("video")} {updated.GetProperty("audio")}");
        await host.OkAsync(Delete, I + "delete/" + id);
        // After the delete only the other item remains in the test's page.
        Assert.Equal("1:Green pear", Titles(await host.OkAsync(Get, I + "get-page?testId=" + test)));
    }

    [Fact]
    public async Task Shows_are_updated_paged_and_not_deleted_while_a_test_uses_them()
    {
        var channel = Guid.NewGuid();
        // The blue id is read as a Guid because the Test helper needs one to tie a test to this
        // show later; red stays a JsonElement that is only spliced into urls.
        var blue = (await host.OkAsync(Post, S + "insert", new { channelId = channel, title = "Blue quiz", status = 1, sort = 1 })).GetProperty("id").GetGuid();
        var red = (await host.OkAsync(Post, S + "insert", new { channelId = channel, title = "Red quiz", status = 0, sort = 5 })).GetProperty("id");
        // A show in another channel that the channel filter must leave out.
        await host.OkAsync(Post, S + "insert", new { channelId = Guid.NewGuid(), title = "Red elsewhere" });

        await host.OkAsync(Put, S + "update/" + blue, new { title = "Blue 2", code = "B2", config = new { n = 3 }, status = 1, sort = 9 });
        var read = await host.OkAsync(Post, S + "select/" + blue);
        Assert.Equal("Blue 2 B2 3", $"{read.GetProperty("title")} {read.GetProperty("code")} {read.GetProperty("config").GetProperty("n")}");
        // Both shows of the channel are listed; the other channel's show does not count.
        Assert.Equal("2:Blue 2,Red quiz", Titles(await host.OkAsync(Get, S + "get-page?channelId=" + channel)));
        Assert.Equal("1:Red quiz", Titles(await host.OkAsync(Get, S + $"get-page?channelId={channel}&status=0")));
        // A keyword with a trailing space still matches "Blue 2".
        Assert.Equal("1:Blue 2", Titles(await host.OkAsync(Get, S + $"get-page?channelId={channel}&keyword=Blue%20")));

        // Seeding a test that points at the blue show puts it in use, so its delete answers 403
        // TestShowInUse while the unused red show deletes.
        Test(showId: blue);
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:TestShowInUse", Delete, S + "delete/" + blue);
        await host.OkAsync(Delete, S + "delete/" + red);
        Assert.Equal("1:Blue 2", Titles(await host.OkAsync(Get, S + "get-page?channelId=" + channel)));
    }
}
