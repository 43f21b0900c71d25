/*
 * Drives the result and statistics endpoints end to end through the shared host. Each test seeds
 * rows straight into the database with host.Seed, adds more through the admin insert endpoints,
 * then reads pages back and checks names, counts and order. Every class in the "host" collection
 * shares one database, so most checks scope themselves by a fresh organization, channel or random
 * keyword, or look rows up by user id rather than by position. The static helpers build entities
 * with fresh ids, and Of, Row and Total read the paged JSON shape of items plus totalCount.
 */
using System.Net;
using System.Text.Json;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.Site.User;
using QuaviNia.TaldeTia.Store.Store;
using Test = QuaviNia.TaldeTia.AIStudy.Test.Tests;

namespace AIStudy.Tests;

[Collection("host")]
public class ResultsStatisticsTests(HostFixture host)
{
    private static Guid NewId() => Guid.NewGuid();

    /// <summary>
    /// Id and ChannelId are fresh on every call, so no two tests built here share a channel;
    /// organization and store stay null unless given.
    /// </summary>
    private static Test NewTest(string name, Guid owner, Guid? org = null, Guid? storeId = null) =>
        new() { Id = NewId(), ChannelId = NewId(), Name = name, UserId = owner, OrganizationId = org, StoreId = storeId };

    /// <summary>
    /// CreationTime comes from the text, so a date without a time such as "2024-01-01" is midnight
    /// of that day, which the newest-first checks rely on.
    /// </summary>
    private static TestResult Result(Test test, Guid userId, string time) =>
        new() { Id = NewId(), TestId = test.Id, UserId = userId, CreationTime = DateTime.Parse(time) };

    private static IdentityUser User(Guid id, string name) => new() { Id = id, Name = name };

    /// <summary>
    /// Creates a user test through the admin API and returns its new id, which the result and
    /// statistics inserts take as their reference.
    /// </summary>
    private async Task<Guid> UserTestAsync(Guid userId, Test test) =>
        (await host.OkAsync(HttpMethod.Post, "api/app/user-tests-admin/insert", new { userId, testId = test.Id })).GetProperty("id").GetGuid();

    /// <summary>
    /// When userId is given it is sent as the caller, which the store endpoints use to find the
    /// caller's store.
    /// </summary>
    private Task<JsonElement> GetAsync(string url, Guid? userId = null) => host.OkAsync(HttpMethod.Get, "api/app/" + url, userId: userId);

    /// <summary>
    /// JsonElement.ToString gives the value of a JSON string and the raw text of anything else, so
    /// numbers compare as text such as "90.0" or "0.5".
    /// </summary>
    private static string[] Of(JsonElement page, string member) =>
        page.GetProperty("items").EnumerateArray().Select(x => x.GetProperty(member).ToString()).ToArray();

    /// <summary>
    /// Single throws when the user has no row or several, so reading a row also asserts that the
    /// user appears exactly once.
    /// </summary>
    private static JsonElement Row(JsonElement page, Guid userId) =>
        page.GetProperty("items").EnumerateArray().Single(x => x.GetProperty("userId").GetGuid() == userId);

    private static long Total(JsonElement page) => page.GetProperty("totalCount").GetInt64();

    [Fact]
    public async Task Admin_results_list_the_organizations_users_newest_first_with_filters()
    {
        Guid org = NewId(), ann = NewId(), bob = NewId(), cid = NewId();
        // Other belongs to a fresh organization, so its result must stay out of the org-filtered
        // pages.
        Test math = NewTest("Math", ann, org), words = NewTest("Words", bob, org), other = NewTest("Other", cid, NewId());
        host.Seed(math, words, other, User(ann, "Ann"), User(bob, "Bob"),
            Result(words, bob, "2024-01-02 10:00"), Result(words, ann, "2024-01-01"), Result(other, cid, "2024-01-03"));
        // Inserted through the API as ann, so its result is created at run time and is the newest
        // of the three in the organization.
        await host.OkAsync(HttpMethod.Post, "api/app/test-result/insert",
            new { id = await UserTestAsync(ann, math), result = new[] { new { id = NewId(), answerItems = new[] { NewId() } } } }, ann);
        var url = $"test-result-admin/get-page?currentUser.organizationId={org}";

        var all = await GetAsync(url);
        // The keyword matches both Words results, so totalCount is 2 while maxResultCount=1
        // returns only the newest, Bob's.
        var named = await GetAsync(url + "&keyword=Word&maxResultCount=1");
        // Equal start and end dates still return Bob's result at 10:00, so the end date covers the
        // whole day.
        var day = await GetAsync(url + "&startTime=2024-01-02&endTime=2024-01-02");

        Assert.Equal(3, Total(all));
        // Newest first: Math (now), Words by Bob (01-02 10:00), Words by Ann (01-01); the user
        // name is the result's user, not the test owner.
        Assert.Equal(["Math", "Words", "Words"], Of(all, "testName"));
        Assert.Equal(["Ann", "Bob", "Ann"], Of(all, "userName"));
        Assert.Equal(2, Total(named));
        Assert.Equal(["Bob"], Of(named, "userName"));
        Assert.Equal(["Bob"], Of(day, "userName"));
    }

    [Fact]
    public async Task Store_results_list_store_tests_for_an_organization_store_else_every_test()
    {
        Guid ann = NewId(), bob = NewId(), clerk = NewId(), other = NewId(), store = NewId(), plain = NewId();
        // A random hex prefix shared by both test names, used as the keyword so rows left by other
        // tests in the shared database never match.
        var name = NewId().ToString("N");
        Test storeTest = NewTest(name + "S", ann), systemTest = NewTest(name + "P", bob);
        // Store has an organization and plain has none; clerk works in store and other in plain,
        // and each test is linked to one of the two stores.
        host.Seed(storeTest, systemTest, User(ann, "Ann"), new Stores { Id = store, OrganizationId = NewId() }, new Stores { Id = plain },
            new StoreUsers { Id = NewId(), StoreId = store, UserId = clerk }, new StoreUsers { Id = NewId(), StoreId = plain, UserId = other },
            new StoreTests { Id = NewId(), TestId = storeTest.Id, StoreId = store }, new StoreTests { Id = NewId(), TestId = systemTest.Id, StoreId = plain },
            Result(storeTest, ann, "2024-02-01"), Result(systemTest, ann, "2024-02-02"), Result(systemTest, bob, "2024-02-03"));

        // Clerk's store has an organization, so only tests linked to that store are listed.
        var storeOnly = await GetAsync("test-result-store/get-page?keyword=" + name, clerk);
        // Other's store has no organization, so every test matching the keyword is listed,
        // including the one linked to the organization store.
        var every = await GetAsync("test-result-store/get-page?keyword=" + name, other);

        Assert.Equal([name + "S"], Of(storeOnly, "testName"));
        Assert.Equal(1, Total(storeOnly));
        Assert.Equal(["Ann"], Of(storeOnly, "userName"));
        Assert.Equal(3, Total(every));
        // Newest first: bob's P (02-03), ann's P (02-02), ann's S (02-01).
        Assert.Equal([name + "P", name + "P", name + "S"], Of(every, "testName"));
    }

    [Fact]
    public async Task Category_statistics_are_recorded_and_paged_by_channel_user_and_dates()
    {
        Guid channel = NewId(), ann = NewId(), grammar = NewId(), words = NewId();
        host.Seed(new Categories { Id = grammar, ChannelId = channel, Title = "Grammar" }, new Categories { Id = words, ChannelId = channel, Title = "Words" }, User(ann, "Ann"));
        const string insert = "api/app/user-test-category-statistics-admin/insert";
        // Only the first and third rows use Ann; the second uses a user with no IdentityUser row.
        await host.OkAsync(HttpMethod.Post, insert, new { userId = ann, categoryId = grammar, date = 20240101 });
        await host.OkAsync(HttpMethod.Post, insert, new { userId = NewId(), categoryId = words, date = 20240105 });
        await host.OkAsync(HttpMethod.Post, insert, new { userId = ann, categoryId = words, totalRating = 90, date = 20240110 });
        // An unknown category is refused with 404 before anything is recorded.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, insert, new { userId = ann, categoryId = NewId() });
        var url = $"user-test-category-statistics-admin/get-page?channelId={channel}";

        var all = await GetAsync(url);
        var annLater = await GetAsync(url + $"&userId={ann}&startDate=20240102");
        // The end date keeps the 20240105 and 20240101 rows, so totalCount is 2; with a page size
        // of 1, page 2 holds the older one, Grammar.
        var early = await GetAsync(url + "&endDate=20240105&pageSize=1&currentPage=2");

        // Ordered by date, newest first: 20240110, 20240105, 20240101.
        Assert.Equal(["Words", "Words", "Grammar"], Of(all, "categoryTitle"));
        // The row whose user has no IdentityUser gets an empty name rather than being dropped.
        Assert.Equal(["Ann", "", "Ann"], Of(all, "userName"));
        // Only Ann's 20240110 row is on or after 20240102; its rating reads as the raw JSON text
        // "90.0".
        Assert.Equal(["90.0"], Of(annLater, "totalRating"));
        Assert.Equal(2, Total(early));
        Assert.Equal(["Grammar"], Of(early, "categoryTitle"));
    }

    [Fact]
    public async Task Week_statistics_are_recorded_and_paged_with_weeks_wholly_inside_the_range()
    {
        Guid channel = NewId(), ann = NewId(), bob = NewId(), words = NewId();
        // Only bob gets a user row, so ann's statistic must come back with an empty name.
        host.Seed(new Categories { Id = words, ChannelId = channel, Title = "Words" }, User(bob, "Bob"));
        const string insert = "api/app/user-test-category-week-statistics-admin/insert";
        await host.OkAsync(HttpMethod.Post, insert, new { userId = ann, categoryId = words, startDate = 20240101, endDate = 20240107, week = 1 });
        await host.OkAsync(HttpMethod.Post, insert, new { userId = bob, categoryId = words, startDate = 20240108, endDate = 20240114, week = 2 });
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, insert, new { userId = ann, categoryId = NewId() });
        var url = $"user-test-category-week-statistics-admin/get-page?channelId={channel}";

        var all = await GetAsync(url);
        // Week 1 starts on 20240101, before the range start, so it is excluded; week 2 (20240108
        // to 20240114) lies wholly inside.
        var inside = await GetAsync(url + "&startDate=20240102&endDate=20240114");

        // Week 2, Bob's, comes first, then week 1 with ann's empty name.
        Assert.Equal(["Bob", ""], Of(all, "userName"));
        Assert.Equal(["Words", "Words"], Of(all, "categoryTitle"));
        Assert.Equal(["2"], Of(inside, "week"));
    }

    [Fact]
    public async Task Admin_ranking_counts_non_practice_statistics_against_non_practice_user_tests()
    {
        Guid ann = NewId(), bob = NewId();
        var test = NewTest("Rank", ann);
        // Seeded directly with TestType "practice"; its statistic is still inserted below, so the
        // ranking must leave it out.
        var practice = new UserTests { Id = NewId(), UserId = bob, TestId = test.Id, TestType = "practice" };
        host.Seed(test, practice, User(ann, "Ann"));
        // Four statistics: two for ann's user tests, one for bob's, and one for the practice user
        // test.
        foreach (var userTestId in new[] { await UserTestAsync(ann, test), await UserTestAsync(ann, test), await UserTestAsync(bob, test), practice.Id })
        {
            await host.OkAsync(HttpMethod.Post, "api/app/user-test-statistics-admin/insert", new { userTestId });
        }

        // The statistics table is shared with other tests, so a large maxResultCount brings every
        // row into one page.
        var page = await GetAsync("user-test-statistics-admin/get-page?maxResultCount=10000");
        var pageTwo = await GetAsync("user-test-statistics-admin/get-page?currentPage=2");

        // Counted over the whole database, this is the denominator the ranking uses for every
        // user.
        var userTests = host.Query(db => db.UserTests.LongCount(x => x.TestType != "practice" && db.Tests.Any(t => t.Id == x.TestId)));
        Assert.Equal("Ann", Row(page, ann).GetProperty("userName").GetString());
        Assert.Equal(2, Row(page, ann).GetProperty("simulateCount").GetInt32());
        Assert.Equal(1, Row(page, bob).GetProperty("simulateCount").GetInt32());
        // Bob's totalAnswered is that shared count, not the number of his own user tests.
        Assert.Equal(userTests, Row(page, bob).GetProperty("totalAnswered").GetInt64());
        // finishPer is simulateCount over that count, e.g. ann's 2 over every non-practice user
        // test.
        Assert.Equal(2m / userTests, Row(page, ann).GetProperty("finishPer").GetDecimal());
        Assert.Equal(page.GetProperty("items").GetArrayLength(), Total(page));
        // Page 2 with the default size holds rows 21 to 40 of the full list, so the order is
        // stable across pages.
        Assert.Equal(Of(page, "userId").Skip(20).Take(20), Of(pageTwo, "userId"));
    }

    [Fact]
    public async Task Store_ranking_keeps_to_the_callers_store_tests_unless_administrator()
    {
        Guid ann = NewId(), bob = NewId(), cid = NewId(), store = NewId(), clerk = NewId(), admin = NewId();
        // Elsewhere carries another store id and no StoreTests row, so it is outside this store's
        // tests.
        Test first = NewTest("A", ann, storeId: store), second = NewTest("B", ann, storeId: store), elsewhere = NewTest("C", ann, storeId: NewId());
        host.Seed(first, second, elsewhere, new Stores { Id = store },
            new StoreUsers { Id = NewId(), StoreId = store, UserId = clerk }, new StoreUsers { Id = NewId(), StoreId = store, UserId = admin, IsAdministrator = true },
            new StoreTests { Id = NewId(), TestId = first.Id, StoreId = store }, new StoreTests { Id = NewId(), TestId = second.Id, StoreId = store });
        // Ann answers both store tests, bob one store test plus elsewhere, and cid one store test.
        foreach (var (user, test) in new[] { (ann, first), (ann, second), (bob, first), (bob, elsewhere), (cid, second) })
        {
            await host.OkAsync(HttpMethod.Post, "api/app/user-test-statistics-admin/insert", new { userTestId = await UserTestAsync(user, test) });
        }

        var own = await GetAsync("user-test-statistics-store/get-page?maxResultCount=10000", clerk);
        var every = await GetAsync("user-test-statistics-store/get-page?maxResultCount=10000", admin);
        var pageTwo = await GetAsync("user-test-statistics-store/get-page?currentPage=2", clerk);

        // Three users on the page, each measured against the store's two tests.
        Assert.Equal(3, Total(own));
        // Ann, who finished both store tests, ranks first.
        Assert.Equal(ann.ToString(), Of(own, "userId")[0]);
        // Ann 2 of 2 is 1; bob's elsewhere is not counted, leaving 1 of 2, and cid 1 of 2, both
        // 0.5.
        Assert.Equal(["1", "0.5", "0.5"], Of(own, "finishPer"));
        // The store administrator is not held to the store's tests, so bob's elsewhere statistic
        // counts and he has 2.
        Assert.Equal(2, Row(every, bob).GetProperty("simulateCount").GetInt32());
        // Three rows fit on the first default page, so the clerk's page 2 is empty.
        Assert.Empty(Of(pageTwo, "userId"));
    }
}
