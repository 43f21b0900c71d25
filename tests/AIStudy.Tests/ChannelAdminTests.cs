/*
 * Drives the channel admin services over HTTP through the host shared by the "host" collection,
 * and checks both the JSON answers and the rows left in the database. Each test seeds rows under
 * fresh Guids for channels, tests, users and categories, and every check filters by them, so rows
 * that other tests leave in the same host do not disturb it. host.Seed and host.Query write and
 * read rows directly, host.OkAsync sends a request whose answer is read as JSON, and Missing
 * expects a 404 answer with the code Site:DataNotExists.
 */
using System.Net;
using System.Text.Json;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.Site.Site;
using TestRow = QuaviNia.TaldeTia.AIStudy.Test.Tests;

namespace AIStudy.Tests;

[Collection("host")]
public class ChannelAdminTests(HostFixture host)
{
    /// <summary>
    /// These are the route prefixes of the four admin services, as conventional routing builds
    /// them: the service name without AppService, in kebab case.
    /// </summary>
    private const string Evaluate = "api/app/evaluate-tests-admin/", Assigned = "api/app/user-tests-admin/",
        Links = "api/app/test-categories-admin/", Levels = "api/app/category-levels-admin/";

    /// <summary>
    /// Today's date as a yyyyMMdd number, the form in which TestDate is compared.
    /// </summary>
    private static readonly int Today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));

    // Tests of a new channel, with Sort 1, 2...
    private (Guid Channel, Guid[] Ids) SeedTests(int count)
    {
        // Ids come back in seeding order, so t[i] has Sort i + 1 and Title "T" + i; the ordering
        // checks below depend on this.
        var channel = Guid.NewGuid();
        var ids = Enumerable.Range(0, count).Select(_ => Guid.NewGuid()).ToArray();
        host.Seed(ids.Select((id, i) => (object)new TestRow { Id = id, ChannelId = channel, Title = "T" + i, Sort = i + 1 }).ToArray());
        return (channel, ids);
    }

    /// <summary>
    /// Pages arrive as PagedResultDto JSON with camel-case names, so the list is under items and
    /// the count under totalCount.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement page) => page.GetProperty("items").EnumerateArray();

    private static Guid[] Ids(JsonElement page) => Items(page).Select(x => x.GetProperty("id").GetGuid()).ToArray();

    /// <summary>
    /// This reads the user's rows from the database directly rather than through a service, so a
    /// copy is checked by what was stored.
    /// </summary>
    private List<UserTests> UserTestsOf(Guid userId) => host.Query(db => db.Set<UserTests>().Where(x => x.UserId == userId).ToList());

    /// <summary>
    /// Linking the same channel and test twice is expected to add no second row, as the linking
    /// test shows.
    /// </summary>
    private Task Link(Guid channel, Guid test) => host.OkAsync(HttpMethod.Post, Evaluate + "insert", new { channelId = channel, testId = test });

    private Task Missing(HttpMethod method, string url, object body = null) => host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", method, url, body);

    [Fact]
    public async Task Category_levels_are_set_once_per_category_and_paged_with_the_channels_categories()
    {
        var channel = Guid.NewGuid();
        var k = Enumerable.Range(0, 3).Select(_ => Guid.NewGuid()).ToArray();
        var c = (Guid id, int sort) => new Categories { Id = id, ChannelId = channel, Sort = sort };
        // The fourth category belongs to another channel and has the highest Sort, 9, so it would
        // head the page if the channel filter did not hold.
        host.Seed(c(k[0], 1), c(k[1], 3), c(k[2], 2), new Categories { Id = Guid.NewGuid(), ChannelId = Guid.NewGuid(), Sort = 9 });

        // k[0] is given a level twice; the page shows 7, not 2, and one stored row remains, so a
        // second insert for a category replaces its level.
        foreach (var (id, level) in new[] { (k[0], 2), (k[1], 4), (k[0], 7) })
        {
            await host.OkAsync(HttpMethod.Post, Levels + "insert", new { categoryId = id, level });
        }
        // Two pages of size 2 over three categories: the first holds two items and the second
        // holds the last one.
        var first = await host.OkAsync(HttpMethod.Get, $"{Levels}get-page?channelId={channel}&currentPage=1&pageSize=2");
        var second = await host.OkAsync(HttpMethod.Get, $"{Levels}get-page?channelId={channel}&currentPage=2&pageSize=2");

        // totalCount counts all three of the channel's categories, with or without a level, not
        // just the items on this page.
        Assert.Equal(3, first.GetProperty("totalCount").GetInt32());
        // Order is by category Sort descending across both pages: k[1] (3), k[2] (2), k[0] (1).
        Assert.Equal(new[] { k[1], k[2], k[0] }, Ids(first).Concat(Ids(second)));
        // k[2] never got a level, yet it is listed, with level 0.
        Assert.Equal(new[] { 4, 0, 7 }, Items(first).Concat(Items(second)).Select(x => x.GetProperty("level").GetInt32()));
        Assert.Equal(1, host.Query(db => db.Set<CategoryLevels>().Count(x => x.CategoryId == k[0])));
    }

    [Fact]
    public async Task Evaluation_tests_are_linked_once_paged_with_show_and_categories_and_unlinked()
    {
        var (channel, t) = SeedTests(3);
        var (k1, k2) = (Guid.NewGuid(), Guid.NewGuid());
        // Only t[0] gets a show row and categories, so the two page items differ in showType and
        // categories.
        host.Seed(new TestShows { Id = Guid.NewGuid(), ChannelId = channel, TestId = t[0], ShowType = 2 });
        await host.OkAsync(HttpMethod.Post, Links + "insert", new { testId = t[0], categoryIds = new[] { k2, k1 } });
        // t[0] is linked twice, and the totalCount of 2 below shows that the repeat adds no row.
        foreach (var id in new[] { t[0], t[1], t[0] })
        {
            await Link(channel, id);
        }

        // The space in "Sort desc" is sent as %20; t[1] (Sort 2) then comes before t[0] (Sort 1).
        var page = await host.OkAsync(HttpMethod.Get, $"{Evaluate}get-page?channelId={channel}&sorting=Sort%20desc");

        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(new[] { t[1], t[0] }, Ids(page));
        var (plain, shown) = (page.GetProperty("items")[0], page.GetProperty("items")[1]);
        // A test without a show row gives a null showType, not 0.
        Assert.Equal(JsonValueKind.Null, plain.GetProperty("showType").ValueKind);
        Assert.Equal(2, shown.GetProperty("showType").GetInt32());
        // Categories come back in the order they were given at insert, k2 before k1.
        Assert.Equal(new[] { k2, k1 }, shown.GetProperty("categories").EnumerateArray().Select(x => x.GetProperty("categoryId").GetGuid()));

        var delete = $"{Evaluate}delete?channelId={channel}&testId={t[0]}";
        // The link must match on channel too: the right test under an unknown channel answers
        // DataNotExists and deletes nothing.
        await Missing(HttpMethod.Delete, $"{Evaluate}delete?channelId={Guid.NewGuid()}&testId={t[0]}");
        await host.OkAsync(HttpMethod.Delete, delete);
        // Deleting the same link a second time also answers DataNotExists.
        await Missing(HttpMethod.Delete, delete);
        Assert.Equal(new[] { t[1] }, host.Query(db => db.Set<EvaluateTests>().Where(x => x.ChannelId == channel).Select(x => x.TestId).ToArray()));
    }

    [Fact]
    public async Task A_channels_evaluation_tests_are_copied_to_a_user_once_and_the_overload_copies_the_given_tests()
    {
        var (channel, t) = SeedTests(3);
        var (user, other, failed) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var copy = new { channelId = channel, userId = user };
        // With no tests linked, the copy succeeds and stores nothing.
        await host.OkAsync(HttpMethod.Post, Evaluate + "copy-to-user-tests", copy);
        Assert.Empty(UserTestsOf(user));

        await Link(channel, t[0]);
        await Link(channel, t[1]);
        await host.OkAsync(HttpMethod.Post, Evaluate + "copy-to-user-tests", copy);
        await Link(channel, t[2]);
        // t[2] is linked before this second copy, yet the check below expects only t[0] and t[1]:
        // a user who already holds the channel's copies gets no more.
        await host.OkAsync(HttpMethod.Post, Evaluate + "copy-to-user-tests", copy);
        // With userId in the query, the request goes to the overload that reads it from there,
        // because OverloadQueryConstraint prefers the overload whose larger set of query
        // parameters is all given; the body is then the bare list of test ids.
        await host.OkAsync(HttpMethod.Post, $"{Evaluate}copy-to-user-tests?userId={other}", new[] { t[2], t[0] });
        // One unknown id fails the whole call: it answers DataNotExists and stores not even t[1]
        // for that user.
        await Missing(HttpMethod.Post, $"{Evaluate}copy-to-user-tests?userId={failed}", new[] { t[1], Guid.NewGuid() });

        var copied = UserTestsOf(user);
        // Both sides are sorted because the stored order of the copies is not checked.
        Assert.Equal(t[..2].OrderBy(x => x), copied.Select(x => x.TestId).OrderBy(x => x));
        // Channel copies carry Type 0, today's date and the source channel.
        Assert.All(copied, x => Assert.True(x.Type == 0 && x.TestDate == Today && x.ChannelId == channel));
        Assert.Equal(new[] { t[0], t[2] }.OrderBy(x => x), UserTestsOf(other).Select(x => x.TestId).OrderBy(x => x));
        Assert.Empty(UserTestsOf(failed));
    }

    [Fact]
    public async Task A_tests_categories_are_linked_replaced_and_removed()
    {
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());
        var k = Enumerable.Range(0, 3).Select(_ => Guid.NewGuid()).ToArray();
        // This reads a test's categories by their Sort, so the checks below test the order that
        // insert and update were given.
        Guid[] Of(Guid test) => host.Query(db => db.Set<TestCategories>().Where(x => x.TestId == test).OrderBy(x => x.Sort).Select(x => x.CategoryId).ToArray());

        await host.OkAsync(HttpMethod.Post, Links + "insert", new { testId = a, categoryIds = new[] { k[0], k[1] } });
        await host.OkAsync(HttpMethod.Post, Links + "insert", new { testId = b, categoryIds = new[] { k[2] } });
        Assert.Equal(new[] { k[0], k[1] }, Of(a));

        // Update replaces the whole list: k[0] is gone and k[2] now comes first.
        await host.OkAsync(HttpMethod.Put, Links + "update", new { testId = a, categoryIds = new[] { k[2], k[1] } });
        Assert.Equal(new[] { k[2], k[1] }, Of(a));

        await host.OkAsync(HttpMethod.Delete, $"{Links}delete?testId={a}");
        Assert.Empty(Of(a));
        // b's link to k[2], the same category a now has, survives the delete of a's links.
        Assert.Equal(new[] { k[2] }, Of(b));
    }

    [Fact]
    public async Task User_tests_are_assigned_read_updated_paged_and_deleted_and_a_missing_one_answers_DataNotExists()
    {
        var (channel, t) = SeedTests(2);
        var user = Guid.NewGuid();
        var first = await host.OkAsync(HttpMethod.Post, Assigned + "insert", new { userId = user, testId = t[0], type = 1 });
        var second = await host.OkAsync(HttpMethod.Post, Assigned + "insert", new { userId = user, testId = t[1], type = 0 });
        // A third assignment of t[1] to another user makes the channel page count 3 while this
        // user's page counts 2.
        await host.OkAsync(HttpMethod.Post, Assigned + "insert", new { userId = Guid.NewGuid(), testId = t[1], type = 0 });
        var (id1, id2) = (first.GetProperty("id").GetGuid(), second.GetProperty("id").GetGuid());

        // select is served as POST, since its first word is not get, update or delete; the id
        // travels in the path.
        var read = await host.OkAsync(HttpMethod.Post, $"{Assigned}select/{id1}");
        // The request sent no channelId or testDate, so insert fills them from the test's channel
        // and today.
        Assert.Equal((channel, Today, 1), (read.GetProperty("channelId").GetGuid(), read.GetProperty("testDate").GetInt32(), read.GetProperty("type").GetInt32()));
        // The body carries only isTested, and the answer is the updated row.
        var updated = await host.OkAsync(HttpMethod.Put, $"{Assigned}update/{id2}", new { isTested = true });
        Assert.True(updated.GetProperty("isTested").GetBoolean());

        var page = $"{Assigned}get-page?channelId={channel}&userId={user}";
        Assert.Equal(3, (await host.OkAsync(HttpMethod.Get, $"{Assigned}get-page?channelId={channel}")).GetProperty("totalCount").GetInt32());
        Assert.Equal(new[] { id1, id2 }.OrderBy(x => x), Ids(await host.OkAsync(HttpMethod.Get, page)).OrderBy(x => x));
        // isTested=true narrows the page to id2, the only one updated.
        Assert.Equal(new[] { id2 }, Ids(await host.OkAsync(HttpMethod.Get, page + "&isTested=true")));

        await host.OkAsync(HttpMethod.Delete, $"{Assigned}delete/{id1}");
        Assert.Equal(new[] { id2 }, Ids(await host.OkAsync(HttpMethod.Get, page)));
        // Once deleted, the row answers DataNotExists to select, update and delete alike.
        await Missing(HttpMethod.Post, $"{Assigned}select/{id1}");
        await Missing(HttpMethod.Put, $"{Assigned}update/{id1}", new { isTested = true });
        await Missing(HttpMethod.Delete, $"{Assigned}delete/{id1}");
    }
}
