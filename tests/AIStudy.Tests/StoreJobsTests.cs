/*
 * Exercises the store-side test endpoints through the shared host: creating, reading, updating and
 * deleting a store's tests, replacing a test's category links, and assigning tests to users. Store
 * seeds a store on a channel with one user, and that user is passed as the caller, which is how
 * the endpoints find the caller's store. InsertAsync then creates a test through the store API, so
 * later calls have an id to act on. Refusals are checked by status code and error code through
 * host.ErrorAsync.
 */
using System.Net;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Store.Store;
using TestRow = QuaviNia.TaldeTia.AIStudy.Test.Tests;

namespace AIStudy.Tests;

[Collection("host")]
public class StoreJobsTests(HostFixture host)
{
    private const string Api = "api/app/tests-store/";

    /// <summary>
    /// A store on the channel and a user of it; answers the store's and the user's ids.
    /// </summary>
    private (Guid Store, Guid User) Store(Guid channelId)
    {
        var store = new Stores { Id = Guid.NewGuid(), ChannelId = channelId };
        // The returned user is the fresh UserId, not the StoreUsers row id; the caller is
        // identified by UserId.
        var user = new StoreUsers { Id = Guid.NewGuid(), StoreId = store.Id, UserId = Guid.NewGuid() };
        host.Seed(store, user);
        return (store.Id, user.UserId);
    }

    /// <summary>
    /// Config and level are fixed, so the read-back check can expect k to be 1; prompts defaults to
    /// null, and the category ids are sent as given.
    /// </summary>
    private Task<System.Text.Json.JsonElement> InsertAsync(Guid channelId, Guid user, object prompts = null, params Guid[] categoryIds) =>
        host.OkAsync(HttpMethod.Post, Api + "insert", new { channelId, title = "T", prompts, config = new { k = 1 }, level = 2, categoryIds }, user);

    [Fact]
    public async Task A_store_test_is_created_with_prompts_categories_and_store_link_and_read_back()
    {
        var channel = Guid.NewGuid();
        var (store, user) = Store(channel);
        var file = new Files { Id = Guid.NewGuid(), Title = "File", Url = "f.png" };
        host.Seed(file);
        Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid();

        // Three prompts: literal text and url, one naming only a seeded file, and one naming an
        // unknown file id.
        var created = await InsertAsync(channel, user, new object[] { new { text = "a", url = "u" }, new { id = file.Id }, new { id = Guid.NewGuid(), text = "gone" } }, c1, c2);
        var id = created.GetProperty("id").GetGuid();
        // Reading back is a POST and needs the channel id in the query.
        var read = await host.OkAsync(HttpMethod.Post, $"{Api}select/{id}?channelId={channel}", null, user);

        // A test made through the store insert is of System type.
        Assert.Equal((int)TestType.System, read.GetProperty("type").GetInt32());
        // The file prompt takes the file's Title and Url, and the prompt on an unknown file is
        // dropped, leaving two.
        Assert.Equal("a,u;File,f.png", string.Join(";", read.GetProperty("prompts").EnumerateArray().Select(p => $"{p.GetProperty("text")},{p.GetProperty("url")}")));
        Assert.Equal(1, read.GetProperty("config").GetProperty("k").GetInt32());
        // Compared after sorting, so the order in which categories come back does not matter.
        Assert.Equal(new[] { c1, c2 }.Order(), read.GetProperty("categories").EnumerateArray().Select(c => c.GetProperty("categoryId").GetGuid()).Order());
        // Single also asserts exactly one StoreTests row, linking the test to the caller's store.
        Assert.Equal(store, host.Query(db => db.StoreTests.Single(x => x.TestId == id).StoreId));
    }

    [Fact]
    public async Task Update_replaces_the_test_and_its_categories_and_delete_removes_it_with_its_evaluation_links()
    {
        var channel = Guid.NewGuid();
        var (_, user) = Store(channel);
        Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid(), c3 = Guid.NewGuid();
        var id = (await InsertAsync(channel, user, null, c1, c2)).GetProperty("id").GetGuid();

        // Update replaces the title, prompts and category set, so c2 must be gone afterwards.
        var updated = await host.OkAsync(HttpMethod.Put, $"{Api}update/{id}", new { channelId = channel, title = "New", prompts = new[] { new { text = "p" } }, categoryIds = new[] { c3, c1 } }, user);

        Assert.Equal("New", updated.GetProperty("title").GetString());
        Assert.Equal("p", updated.GetProperty("prompts")[0].GetProperty("text").GetString());
        Assert.Equal(new[] { c1, c3 }.Order(), host.Query(db => db.TestCategories.Where(x => x.TestId == id).Select(x => x.CategoryId).ToList()).Order());

        // One link on the test's channel and one on another channel; delete must remove both.
        host.Seed(new EvaluateTests { Id = Guid.NewGuid(), ChannelId = channel, TestId = id }, new EvaluateTests { Id = Guid.NewGuid(), ChannelId = Guid.NewGuid(), TestId = id });
        await host.OkAsync(HttpMethod.Delete, $"{Api}delete/{id}?channelId={channel}", null, user);

        Assert.False(host.Query(db => db.Tests.Any(x => x.Id == id) || db.EvaluateTests.Any(x => x.TestId == id)));
    }

    [Fact]
    public async Task Another_stores_test_a_store_type_test_and_a_caller_without_a_store_on_the_channel_are_refused()
    {
        var channel = Guid.NewGuid();
        var (_, owner) = Store(channel);
        var (_, other) = Store(channel);
        // This user's store is on another channel, so it has no store on the test's channel.
        var (_, elsewhere) = Store(Guid.NewGuid());
        var id = (await InsertAsync(channel, owner)).GetProperty("id").GetGuid();
        // Seeded directly as Store type, with no store link.
        var storeType = new TestRow { Id = Guid.NewGuid(), ChannelId = channel, Type = TestType.Store };
        host.Seed(storeType);
        var update = new { channelId = channel, title = "X" };

        // A user of another store on the same channel is refused for select, update and delete
        // alike.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:TestNotBelongTheStore", HttpMethod.Post, $"{Api}select/{id}?channelId={channel}", null, other);
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:TestNotBelongTheStore", HttpMethod.Put, $"{Api}update/{id}", update, other);
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:TestNotBelongTheStore", HttpMethod.Delete, $"{Api}delete/{id}?channelId={channel}", null, other);
        // Even the owner cannot read a test that is not of System type.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "AIStudy:OnlyCanSelectSystemTest", HttpMethod.Post, $"{Api}select/{storeType.Id}?channelId={channel}", null, owner);
        // With no store on the channel the caller's store is not found, so this is 404 rather than
        // 403.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, $"{Api}select/{id}?channelId={channel}", null, elsewhere);
    }

    [Fact]
    public async Task A_tests_category_links_are_inserted_replaced_and_removed()
    {
        var testId = Guid.NewGuid();
        Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid(), c3 = Guid.NewGuid();
        // Links are read in Sort order, so the checks below also test the order they were saved
        // in.
        var links = () => host.Query(db => db.TestCategories.Where(x => x.TestId == testId).OrderBy(x => x.Sort).Select(x => x.CategoryId).ToList());

        // No caller is passed; the links are keyed by test id alone.
        await host.OkAsync(HttpMethod.Post, "api/app/test-categories-store/insert", new { testId, categoryIds = new[] { c1, c2 } });
        Assert.Equal(new[] { c1, c2 }, links());
        // Update replaces the whole set and its order, so c2 disappears and c3 comes before c1.
        await host.OkAsync(HttpMethod.Put, "api/app/test-categories-store/update", new { testId, categoryIds = new[] { c3, c1 } });
        Assert.Equal(new[] { c3, c1 }, links());
        await host.OkAsync(HttpMethod.Delete, $"api/app/test-categories-store/delete?testId={testId}");
        Assert.Empty(links());
    }

    [Fact]
    public async Task Tests_are_assigned_to_users_skipping_unknown_tests_and_other_stores_store_tests()
    {
        var channel = Guid.NewGuid();
        var (store, user) = Store(channel);
        var system = new TestRow { Id = Guid.NewGuid(), ChannelId = channel, Type = TestType.System };
        var own = new TestRow { Id = Guid.NewGuid(), ChannelId = channel, Type = TestType.Store };
        var foreign = new TestRow { Id = Guid.NewGuid(), ChannelId = channel, Type = TestType.Store };
        // Foreign is a Store-type test linked to a different store.
        host.Seed(system, own, foreign, new StoreTests { Id = Guid.NewGuid(), TestId = own.Id, StoreId = store }, new StoreTests { Id = Guid.NewGuid(), TestId = foreign.Id, StoreId = Guid.NewGuid() });
        Guid u1 = Guid.NewGuid(), u2 = Guid.NewGuid();
        const string url = "api/app/user-tests-store/insert";

        // Four test ids: system, the caller's store test, another store's test and an unknown id.
        await host.OkAsync(HttpMethod.Post, url, new { channelId = channel, userIds = new[] { u1, u2 }, testIds = new[] { system.Id, own.Id, foreign.Id, Guid.NewGuid() } }, user);

        var rows = host.Query(db => db.UserTests.Where(x => x.UserId == u1 || x.UserId == u2).ToList());
        // Each user gets only the system test and the caller's own store test; foreign and unknown
        // ids are skipped without an error.
        Assert.Equal(new[] { (u1, system.Id), (u1, own.Id), (u2, system.Id), (u2, own.Id) }.Order(), rows.Select(r => (r.UserId, r.TestId)).Order());
        // TestDate is today's local date as a yyyyMMdd integer.
        Assert.All(rows, r => Assert.True(r.Type == UserTestType.Store && r.ChannelId == channel && r.TestDate == int.Parse(DateTime.Now.ToString("yyyyMMdd"))));
        // An empty user list is refused with ParameterValueError.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "Site:ParameterValueError", HttpMethod.Post, url, new { channelId = channel, userIds = new Guid[0], testIds = new[] { system.Id } }, user);
        // A missing test list is refused the same way.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "Site:ParameterValueError", HttpMethod.Post, url, new { channelId = channel, userIds = new[] { u1 } }, user);
        // A caller who belongs to no store is refused with 404.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, url, new { channelId = channel, userIds = new[] { u1 }, testIds = new[] { system.Id } }, Guid.NewGuid());
    }
}
