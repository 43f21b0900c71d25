namespace AIStudy.Tests;

[Collection("host")]
public class LearnerTests(HostFixture host)
{
    private static object Question(Guid id, string prompt, params Guid[][] answer) => new
    {
        id,
        prompts = new[] { new { text = prompt, url = "u-" + prompt } },
        answer = new { answers = answer.Select(items => new { answerItems = items }) }
    };

    [Fact]
    public async Task Without_an_answer_the_first_question_of_a_sequence_test_is_picked()
    {
        var first = Guid.NewGuid();
        var test = new { questionShowType = 0, questions = new[] { Question(first, "one"), Question(Guid.NewGuid(), "two") } };

        var result = await host.OkAsync(HttpMethod.Post, $"api/app/tests/check-answer?currentQuestionId={first}", new { test, answer = (object)null });

        Assert.Equal(first, result.GetProperty("question").GetProperty("id").GetGuid());
        Assert.Equal("one", result.GetProperty("question").GetProperty("prompt").GetProperty("text").GetString());
        Assert.False(result.GetProperty("isQuestionComplate").GetBoolean());
    }
}
