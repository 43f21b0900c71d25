/*
 * Covers password cards end to end: admins create, update, read and page cards, and users redeem a
 * card by channel, number and password. CardAsync inserts a card whose password is "pw-" plus its
 * number and whose config holds a validity period, by default type 0 and value 1. Redemptions go
 * through the use endpoint with the X-User-Id header, and cards are read back through the admin
 * select. The assertions pin down matching rules, the error code for each refused redemption or
 * update, and how the end date follows from the start date and period.
 */
using System.Net;
using System.Text.Json;

namespace AIStudy.Tests;

[Collection("host")]
public class PasswordCardTests(HostFixture host)
{
    private const string Admin = "api/app/password-cards-admin/";
    private const string Use = "api/app/password-cards/use-password-card";

    /// <summary>
    /// Card config holding a validity period: type picks the unit, mapped in the redemption test,
    /// and value counts units.
    /// </summary>
    private static object Period(int type, int value) => new { validityPeriod = new { type, value } };

    private async Task<string> CardAsync(Guid channelId, string cardNo, int status = 0, object config = null) =>
        (await host.OkAsync(HttpMethod.Post, Admin + "insert",
            new { channelId, cardNo, password = "pw-" + cardNo, status, config = config ?? Period(0, 1) })).GetProperty("id").GetString();

    private Task<JsonElement> SelectAsync(string id) => host.OkAsync(HttpMethod.Post, Admin + "select/" + id);

    [Fact]
    public async Task Admin_creates_updates_reads_and_pages_cards_by_channel_status_and_number()
    {
        var channel = Guid.NewGuid();
        // The third card reuses "Vip-A" in another channel, so the page filtered by this channel
        // sees two cards.
        var first = await CardAsync(channel, "Vip-A", config: Period(1, 2));
        await CardAsync(channel, "Vip-B");
        await CardAsync(Guid.NewGuid(), "Vip-A");

        // The update sends only status and config; the number and password stay as inserted.
        var updated = await host.OkAsync(HttpMethod.Put, Admin + "update/" + first, new { status = 2, config = Period(3, 1) });
        var read = await SelectAsync(first);

        Assert.Equal(2, updated.GetProperty("status").GetInt32());
        Assert.Equal("Vip-A", read.GetProperty("cardNo").GetString());
        Assert.Equal("pw-Vip-A", read.GetProperty("password").GetString());
        Assert.Equal(3, read.GetProperty("config").GetProperty("validityPeriod").GetProperty("type").GetInt32());
        // Page 2 of size 1 keeps totalCount 2 and holds one item.
        var page = await host.OkAsync(HttpMethod.Get, $"{Admin}get-page?channelId={channel}&pageSize=1&currentPage=2");
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Single(page.GetProperty("items").EnumerateArray());
        // The number filter "vip-a" matches "Vip-A" regardless of case, combined with the new
        // status 2.
        var byNumber = await host.OkAsync(HttpMethod.Get, $"{Admin}get-page?channelId={channel}&status=2&cardNo=vip-a");
        Assert.Equal(first, byNumber.GetProperty("items")[0].GetProperty("id").GetString());
        var byStatus = await host.OkAsync(HttpMethod.Get, $"{Admin}get-page?channelId={channel}&status=0");
        Assert.Equal("Vip-B", byStatus.GetProperty("items")[0].GetProperty("cardNo").GetString());
        Assert.Equal(1, byStatus.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Redeemed_cards_end_after_their_period_and_the_latest_end_date_is_answered()
    {
        var (channel, user) = (Guid.NewGuid(), Guid.NewGuid());
        var url = "api/app/password-cards/get-user-password-card-end-date";
        // A user with no redeemed card gets 204 with no body.
        Assert.Equal(HttpStatusCode.NoContent, (await host.SendAsync(HttpMethod.Get, url, userId: user)).Status);
        // Type (Day, Week, Month, Year) -> the end date from the start date.
        var ends = new Dictionary<int, Func<DateTime, DateTime>>
        {
            [0] = d => d.AddDays(3), [1] = d => d.AddDays(21), [2] = d => d.AddMonths(3), [3] = d => d.AddYears(3)
        };
        var cards = new List<string>();
        // Cards are redeemed in the order Day, Year, Week and Month, each with value 3; the Year
        // card, at index 1, ends last.
        foreach (var type in new[] { 0, 3, 1, 2 })
        {
            cards.Add(await CardAsync(channel, "Card-" + type, config: Period(type, 3)));
            // The number is matched case-insensitively and both inputs are trimmed.
            await host.OkAsync(HttpMethod.Post, Use, new { channelId = channel, cardNo = $" card-{type} ", password = $"pw-Card-{type} " }, user);
        }

        var latest = await host.OkAsync(HttpMethod.Get, url, userId: user);

        for (var i = 0; i < cards.Count; i++)
        {
            var card = await SelectAsync(cards[i]);
            var start = card.GetProperty("startDate").GetDateTime();
            Assert.Equal(1, card.GetProperty("status").GetInt32());
            Assert.Equal(user, card.GetProperty("userId").GetGuid());
            // The use time is not earlier than the start date.
            Assert.True(card.GetProperty("useTime").GetDateTime() >= start);
            // The end date is the start plus three units of the card's type, e.g. a Week card ends
            // 21 days after its start.
            Assert.Equal(ends[card.GetProperty("config").GetProperty("validityPeriod").GetProperty("type").GetInt32()](start),
                card.GetProperty("endDate").GetDateTime());
        }
        // The latest end date answered is the Year card's.
        Assert.Equal((await SelectAsync(cards[1])).GetProperty("endDate").GetDateTime(), latest.GetDateTime());
        // A user with no cards still gets 204.
        Assert.Equal(HttpStatusCode.NoContent, (await host.SendAsync(HttpMethod.Get, url, userId: Guid.NewGuid())).Status);
    }

    [Fact]
    public async Task Redeeming_answers_the_error_of_a_wrong_number_or_password_a_used_or_closed_card_and_a_card_without_period()
    {
        var (channel, user) = (Guid.NewGuid(), Guid.NewGuid());
        await CardAsync(channel, "Good");
        await CardAsync(channel, "Closed", status: 2);
        var noPeriod = await CardAsync(channel, "NoPeriod", config: new { });
        // Redeems as the same user and expects 403 with the given code.
        Task Error(string code, string cardNo, string password, Guid? channelId = null) =>
            host.ErrorAsync(HttpStatusCode.Forbidden, code, HttpMethod.Post, Use, new { channelId = channelId ?? channel, cardNo, password }, user);

        // The password match is case-sensitive: "PW-Good" fails even though the number matches
        // regardless of case.
        await Error("AIStudy:PasswordCardNoError", "Good", "PW-Good");
        await Error("AIStudy:PasswordCardNoError", "Bad", "pw-Good");
        // The right number and password in another channel is also a number error.
        await Error("AIStudy:PasswordCardNoError", "Good", "pw-Good", Guid.NewGuid());
        await Error("AIStudy:PasswordCardCantUse", "Closed", "pw-Closed");
        // A card whose config has no validity period is refused and stays at status 0.
        await Error("Site:ParameterValueError", "NoPeriod", "pw-NoPeriod");
        Assert.Equal(0, (await SelectAsync(noPeriod)).GetProperty("status").GetInt32());
        await host.OkAsync(HttpMethod.Post, Use, new { channelId = channel, cardNo = "Good", password = "pw-Good" }, user);
        // A second redemption of the same card answers PasswordCardIsUsed.
        await Error("AIStudy:PasswordCardIsUsed", "Good", "pw-Good");
    }

    [Fact]
    public async Task Admin_update_refuses_setting_Used_and_any_change_to_a_used_card()
    {
        var channel = Guid.NewGuid();
        var open = await CardAsync(channel, "Open");
        var used = await CardAsync(channel, "Used");
        // Redeemed by another user so that this card is used.
        await host.OkAsync(HttpMethod.Post, Use, new { channelId = channel, cardNo = "Used", password = "pw-Used" }, Guid.NewGuid());
        Task Error(HttpStatusCode status, string code, object id, int to) =>
            host.ErrorAsync(status, code, HttpMethod.Put, Admin + "update/" + id, new { status = to, config = Period(0, 5) });

        // Setting status 1 through update is refused.
        await Error(HttpStatusCode.Forbidden, "AIStudy:PasswordCardUpdateUsed", open, 1);
        // Any update to a used card is refused, even one back to status 0.
        await Error(HttpStatusCode.Forbidden, "AIStudy:PasswordCardIsUsed", used, 0);
        await Error(HttpStatusCode.NotFound, "Site:DataNotExists", Guid.NewGuid(), 0);

        Assert.Equal(0, (await SelectAsync(open)).GetProperty("status").GetInt32());
        var kept = await SelectAsync(used);
        // The refused update's period value 5 was not stored: the used card keeps value 1 and its
        // end date.
        Assert.Equal(1, kept.GetProperty("config").GetProperty("validityPeriod").GetProperty("value").GetInt32());
        Assert.NotNull(kept.GetProperty("endDate").GetString());
    }
}
