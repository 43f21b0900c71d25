/*
 * Exercises the learner-facing endpoints: answer checking, result submission, per-category
 * statistics and the my-tests page. The answer-check tests send the whole test and answer as
 * anonymous JSON built by Question and Answer, so nothing is seeded and the reply depends only on
 * the body and the current question id. The other tests seed rows or create them through admin
 * endpoints, then read them back through learner endpoints. Where an endpoint acts for the caller,
 * the user id goes in the X-User-Id header.
 */
using System.Net;
using System.Text.Json;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test;
using TestsEntity = QuaviNia.TaldeTia.AIStudy.Test.Tests;
using QuaviNia.TaldeTia.Site.Site;

namespace AIStudy.Tests;

[Collection("host")]
public class LearnerTests(HostFixture host)
{
    /// <summary>
    /// Builds a question body with one prompt whose url is "u-" plus its text; each Guid array is
    /// one answer group, in order.
    /// </summary>
    private static object Question(Guid id, string prompt, params Guid[][] answer) => new
    {
        id,
        prompts = new[] { new { text = prompt, url = "u-" + prompt } },
        answer = new { answers = answer.Select(items => new { answerItems = items }) }
    };

    /// <summary>
    /// Builds an answer body with a fresh id and, for each question id, the chosen item ids.
    /// </summary>
    private static object Answer(params (Guid Question, Guid[] Items)[] result) =>
        new { id = Guid.NewGuid(), result = result.Select(r => new { id = r.Question, answerItems = r.Items }) };

    /// <summary>
    /// Posts the test and answer together, naming the currently shown question in the query string.
    /// </summary>
    private Task<JsonElement> CheckAsync(object test, object answer, Guid current) =>
        host.OkAsync(HttpMethod.Post, $"api/app/tests/check-answer?currentQuestionId={current}", new { test, answer });

    /// <summary>
    /// Checks the three reply flags in one call: question complete, answer right, test complete.
    /// </summary>
    private static void AssertFlags(JsonElement result, bool complete, bool right, bool testComplete)
    {
        Assert.Equal(complete, result.GetProperty("isQuestionComplate").GetBoolean());
        Assert.Equal(right, result.GetProperty("isRight").GetBoolean());
        Assert.Equal(testComplete, result.GetProperty("isTestComplate").GetBoolean());
    }

    [Fact]
    public async Task Without_an_answer_the_first_question_of_a_sequence_test_is_picked()
    {
        var first = Guid.NewGuid();
        // A sequence test (questionShowType 0) with no answer is expected to pick the first
        // question and show its prompt.
        var test = new { questionShowType = 0, questions = new[] { Question(first, "one"), Question(Guid.NewGuid(), "two") } };

        var result = await CheckAsync(test, null, first);

        Assert.Equal(first, result.GetProperty("question").GetProperty("id").GetGuid());
        Assert.Equal("one", result.GetProperty("question").GetProperty("prompt").GetProperty("text").GetString());
        AssertFlags(result, false, false, false);
    }

    [Fact]
    public async Task An_answer_is_right_only_with_each_group_in_order_and_a_right_one_ends_an_All_test()
    {
        var (a, b, q) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // completeType 0, with one question that needs two groups: [a] then [b].
        var test = new { completeType = 0, questions = new[] { Question(q, "one", new[] { a }, new[] { b }) } };

        // Sending a then b makes the question complete and right, and the only question being
        // right ends the test.
        AssertFlags(await CheckAsync(test, Answer((q, new[] { a, b })), q), true, true, true);
        // Sending b then a covers every item but out of order, so the question is complete yet
        // wrong and the test stays open.
        AssertFlags(await CheckAsync(test, Answer((q, new[] { b, a })), q), true, false, false);
        // Sending only a leaves the question incomplete.
        AssertFlags(await CheckAsync(test, Answer((q, new[] { a })), q), false, false, false);
        // An answer for an unknown question id leaves the current question incomplete.
        AssertFlags(await CheckAsync(test, Answer((Guid.NewGuid(), new[] { a, b })), q), false, false, false);
    }

    [Fact]
    public async Task Under_AllRight_the_next_unanswered_question_follows_until_all_are_answered()
    {
        var (a, q1, q2) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // completeType 1, with two questions that are each answered by [a].
        var test = new { completeType = 1, questions = new[] { Question(q1, "one", new[] { a }), Question(q2, "two", new[] { a }) } };

        // Once q1 is right, the reply offers q2 and the test is not yet complete.
        var first = await CheckAsync(test, Answer((q1, new[] { a })), q1);
        AssertFlags(first, true, true, false);
        Assert.Equal(q2, first.GetProperty("question").GetProperty("id").GetGuid());
        // With both questions answered right, the test completes.
        AssertFlags(await CheckAsync(test, Answer((q1, new[] { a }), (q2, new[] { a })), q2), true, true, true);
    }

    [Fact]
    public async Task Submitted_answers_mark_the_user_test_tested_and_reach_the_results_page()
    {
        var (user, organization, testId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // The test is seeded with an organization so that the results page can be filtered by it.
        host.Seed(new TestsEntity { Id = testId, ChannelId = Guid.NewGuid(), Name = "Quiz", UserId = user, OrganizationId = organization });
        // A user test row links the user to the test; its id is what the result insert names.
        var userTest = await host.OkAsync(HttpMethod.Post, "api/app/user-tests-admin/insert", new { userId = user, testId });
        var id = userTest.GetProperty("id").GetGuid();
        // The answer's id is the user test id, not a question id.
        var answer = new { id, result = new[] { new { id = Guid.NewGuid(), answerItems = new[] { Guid.NewGuid() } } } };
        // Another user cannot answer this user's test.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, "api/app/test-result/insert", answer, Guid.NewGuid());

        // The owner's submission of the same body succeeds.
        await host.OkAsync(HttpMethod.Post, "api/app/test-result/insert", answer, user);

        // The submission marks the user test as tested.
        Assert.True((await host.OkAsync(HttpMethod.Post, $"api/app/user-tests-admin/select/{id}")).GetProperty("isTested").GetBoolean());
        // The results page is filtered through the nested currentUser.organizationId query key,
        // and each row carries the test's name.
        var page = await host.OkAsync(HttpMethod.Get, $"api/app/test-result-admin/get-page?currentUser.organizationId={organization}");
        Assert.Equal("Quiz", page.GetProperty("items")[0].GetProperty("testName").GetString());
        // An empty result list is refused with ParameterValueError.
        await host.ErrorAsync(HttpStatusCode.Forbidden, "Site:ParameterValueError", HttpMethod.Post, "api/app/test-result/insert", new { id, result = Array.Empty<object>() }, user);
        // An answer whose id names no user test answers DataNotExists.
        await host.ErrorAsync(HttpStatusCode.NotFound, "Site:DataNotExists", HttpMethod.Post, "api/app/test-result/insert", Answer((Guid.NewGuid(), new[] { Guid.NewGuid() })), user);
    }

    [Fact]
    public async Task The_latest_statistics_of_each_category_of_the_user_are_answered()
    {
        var (user, c1, c2) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        host.Seed(new Categories { Id = c1, Title = "c1" }, new Categories { Id = c2, Title = "c2" });
        // The user has two c1 rows and one c2 row, and another user has a later c1 row that must
        // not count. totalRating is date % 1000, e.g. 20260301 % 1000 = 301.
        foreach (var (userId, categoryId, date) in new[] { (user, c1, 20260101), (user, c1, 20260301), (user, c2, 20260201), (Guid.NewGuid(), c1, 20260401) })
        {
            await host.OkAsync(HttpMethod.Post, "api/app/user-test-category-statistics-admin/insert", new { userId, categoryId, totalRating = date % 1000, date });
        }

        var latest = await host.OkAsync(HttpMethod.Get, $"api/app/user-test-category-statistics/get-category-latest-by-user-id?userId={user}");

        var dates = latest.EnumerateArray().ToDictionary(x => x.GetProperty("categoryId").GetGuid(), x => x.GetProperty("date").GetInt32());
        // For each category the row with the largest date is answered: c1 gets 20260301, not the
        // other user's 20260401.
        Assert.Equal(new Dictionary<Guid, int> { [c1] = 20260301, [c2] = 20260201 }, dates);
    }

    [Fact]
    public async Task My_tests_page_lists_each_test_with_its_items_questions_and_level()
    {
        var (channel, user, leveled, plain, parent, leaf, item) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // Two tests in one channel, each with a test show. Only Leveled is Random and AllRight and
        // gets a parent and a leaf category.
        host.Seed(
            new TestsEntity { Id = leveled, ChannelId = channel, Title = "Leveled", QuestionShowType = QuestionShowType.Random, CompleteType = CompleteType.AllRight },
            new TestsEntity { Id = plain, ChannelId = channel, Title = "Plain" },
            new TestShows { Id = Guid.NewGuid(), ChannelId = channel, TestId = leveled },
            new TestShows { Id = Guid.NewGuid(), ChannelId = channel, TestId = plain },
            new Categories { Id = parent, ChannelId = channel, Title = "Parent", IsActived = true },
            new Categories { Id = leaf, ChannelId = channel, ParentId = parent, Title = "Leaf", IsActived = true });
        // Links Leveled to both categories; the user's statistic below is stored only for the
        // leaf.
        await host.OkAsync(HttpMethod.Post, "api/app/test-categories-admin/insert", new { testId = leveled, categoryIds = new[] { parent, leaf } });
        await host.OkAsync(HttpMethod.Post, "api/app/test-items-admin/insert", new { testId = leveled, title = "Apple", image = new { url = "apple.png" } });
        await host.OkAsync(HttpMethod.Post, "api/app/questions-admin/insert",
            new { testId = leveled, title = "Pick", prompts = new[] { new { text = "Pick the apple" } }, answer = new { answers = new[] { new { answerItems = new[] { item } } } } });
        // Level 3 for the leaf, which the page is expected to report with the leaf's title.
        await host.OkAsync(HttpMethod.Post, "api/app/user-test-category-statistics-admin/insert", new { userId = user, categoryId = leaf, level = 3, date = 20260101 });
        foreach (var testId in new[] { leveled, plain })
        {
            // Both tests are assigned to the user, so both appear on the page.
            await host.OkAsync(HttpMethod.Post, "api/app/user-tests-admin/insert", new { userId = user, testId });
        }

        var page = await host.OkAsync(HttpMethod.Get, $"api/app/user-tests/get-page?channelId={channel}&userId={user}");

        // Rows are keyed by title because the page order is not asserted.
        var rows = page.GetProperty("items").EnumerateArray().ToDictionary(x => x.GetProperty("title").GetString());
        Assert.Equal(2, page.GetProperty("totalCount").GetInt64());
        var row = rows["Leveled"];
        Assert.Equal(("Leaf", 3), (row.GetProperty("statistic").GetProperty("title").GetString(), row.GetProperty("statistic").GetProperty("level").GetInt32()));
        // A test without a statistic still gets one, titled after the test, with level 0.
        Assert.Equal(("Plain", 0), (rows["Plain"].GetProperty("statistic").GetProperty("title").GetString(), rows["Plain"].GetProperty("statistic").GetProperty("level").GetInt32()));
        // Random and AllRight read back as 1 and 1, and isView is true for the leveled test.
        Assert.Equal((1, 1, true), (row.GetProperty("questionShowType").GetInt32(), row.GetProperty("completeType").GetInt32(), row.GetProperty("isView").GetBoolean()));
        Assert.Equal("apple.png", row.GetProperty("items")[0].GetProperty("image").GetString());
        var question = row.GetProperty("questions")[0];
        Assert.Equal("Pick the apple", question.GetProperty("prompts")[0].GetProperty("text").GetString());
        Assert.Equal(item, question.GetProperty("answer").GetProperty("answers")[0].GetProperty("answerItems")[0].GetGuid());
    }
}
