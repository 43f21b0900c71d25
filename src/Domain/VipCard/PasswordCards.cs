/*
 * Defines the VIP password card entity, its repository, and a manager that builds and changes
 * cards in memory; callers save them through the repository. A card starts with its channel,
 * number, password, status and config. UpdateAsync later records who used it, when, and its
 * validity dates.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace QuaviNia.TaldeTia.AIStudy.VipCard
{
    /// <summary>
    /// A VIP card of a channel, redeemed with its number and password. Config is JSON text with
    /// its validity period.
    /// </summary>
    public class PasswordCards : FullAuditedAggregateRoot<Guid>
    {
        public Guid ChannelId { get; set; }
        public string CardNo { get; set; }
        public string Password { get; set; }
        public PasswordCardStatus Status { get; set; }
        public string Config { get; set; }
        public Guid? UserId { get; set; }
        public DateTime? UseTime { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public interface IPasswordCardsRepository : IRepository<PasswordCards, Guid>
    {
    }
}

namespace QuaviNia.TaldeTia.AIStudy.VipCard.Manager
{
    public class PasswordCardsManager : DomainService
    {
        public Task<PasswordCards> CreateAsync(Guid channelId, string cardNo, string password, PasswordCardStatus status, string config)
        {
            return Task.FromResult(new PasswordCards { ChannelId = channelId, CardNo = cardNo, Password = password, Status = status, Config = config });
        }

        /// <summary>
        /// Each optional argument left out resets its field to null. An update that only changes
        /// the status therefore also clears the user, use time and dates already on the card.
        /// </summary>
        public Task<PasswordCards> UpdateAsync(PasswordCards model, PasswordCardStatus status, string config, Guid? userId = null, DateTime? useTime = null,
            DateTime? startDate = null, DateTime? endDate = null)
        {
            model.Status = status;
            model.Config = config;
            model.UserId = userId;
            model.UseTime = useTime;
            model.StartDate = startDate;
            model.EndDate = endDate;
            return Task.FromResult(model);
        }
    }
}
