/*
 * Lets a user redeem a password card and read back the latest expiry from their redeemed cards.
 * Redemption finds the card by channel, card number and password, and requires its status to be
 * Opening. It then reads the validity period from the card's JSON config and works out an end date
 * counted from now. Last, it marks the card used for the current user through the manager and
 * saves it. The expiry lookup reads the UserId, Status and EndDate that redemption writes.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.VipCard.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.VipCard.Manager;
using QuaviNia.TaldeTia.Helper;
using QuaviNia.TaldeTia.Site.Exceptions;

namespace QuaviNia.TaldeTia.AIStudy.VipCard
{
    /// <summary>
    /// 密码卡表应用程序
    /// </summary>
    public class PasswordCardsAppService : AIStudyAppService, IPasswordCardsAppService
    {
        /// <summary>
        /// 密码卡表的仓储
        /// </summary>
        private readonly IPasswordCardsRepository _passwordCardsRepository;
        /// <summary>
        /// 密码卡表的领域服务
        /// </summary>
        private readonly PasswordCardsManager _passwordCardsManager;

        /// <summary>
        /// 密码卡表应用程序
        /// </summary>
        /// <param name="passwordCardsRepository">密码卡表的仓储</param>
        /// <param name="passwordCardsManager">密码卡表的领域服务</param>
        public PasswordCardsAppService(IPasswordCardsRepository passwordCardsRepository, PasswordCardsManager passwordCardsManager)
        {
            _passwordCardsRepository = passwordCardsRepository;
            _passwordCardsManager = passwordCardsManager;
        }

        /// <summary>
        /// 使用密码卡表记录
        /// </summary>
        public async Task UsePasswordCardAsync(UsePasswordCardRequestDto input)
        {
            // The card number is matched without regard to case, but the password must match
            // exactly after trimming the input. A wrong card number and a wrong password both
            // raise the same PasswordCardNoErrorException.
            var model = await _passwordCardsRepository.FirstOrDefaultAsync(
                x =>
                x.ChannelId == input.ChannelId && x.CardNo.ToLower() == input.CardNo.ToLower().Trim() && x.Password == input.Password.Trim()
                ).ConfigureAwait(false);

            if (model == null)
            {
                throw new PasswordCardNoErrorException(input.CardNo);
            }
            // A used card gets its own error, and any other status that is not Opening gets
            // PasswordCardCantUseErrorException.
            if (model.Status == Enum.PasswordCardStatus.Used)
            {
                throw new PasswordCardIsUsedErrorException(nameof(input.CardNo));
            }
            if (model.Status != Enum.PasswordCardStatus.Opening)
            {
                throw new PasswordCardCantUseErrorException(nameof(input.CardNo));
            }

            // A missing or empty config, or a config without a ValidityPeriod, stops the
            // redemption before anything is written.
            var cardConfig = JsonHelper.Deserialize<Dtos.PasswordCardConfigDto>(model.Config);
            if (cardConfig == null || cardConfig.ValidityPeriod == null)
            {
                throw new ParameterValueErrorException(nameof(cardConfig));
            }

            // The validity window starts at the moment of use, in local time.
            DateTime usedDateTime = DateTime.Now;
            DateTime startDate = usedDateTime;
            DateTime? endDate = null;

            // A Week is Value times 7 days, so a value of 2 gives 14 days. AddMonths clamps to the
            // month's last day, so a one-month card used on the 31st can end on the 30th. Any type
            // not listed here leaves endDate null.
            switch (cardConfig.ValidityPeriod.Type)
            {
                case Enum.ValidityPeriodType.Day:
                    endDate = startDate.AddDays(cardConfig.ValidityPeriod.Value);
                    break;
                case Enum.ValidityPeriodType.Month:
                    endDate = startDate.AddMonths(cardConfig.ValidityPeriod.Value);
                    break;
                case Enum.ValidityPeriodType.Year:
                    endDate = startDate.AddYears(cardConfig.ValidityPeriod.Value);
                    break;
                case Enum.ValidityPeriodType.Week:
                    endDate = startDate.AddDays(cardConfig.ValidityPeriod.Value * 7);
                    break;
            }

            // Stores the used status, the current user's id, the time of use and the computed
            // window, and passes the config through unchanged.
            model = await _passwordCardsManager.UpdateAsync(model, Enum.PasswordCardStatus.Used, model.Config, CurrentUser.Id, DateTime.Now, startDate: startDate, endDate: endDate).ConfigureAwait(false);

            model = await _passwordCardsRepository.UpdateAsync(model).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取用户已使用密码卡的最晚到期时间
        /// </summary>
        public async Task<DateTime?> GetUserPasswordCardEndDateAsync()
        {
            var passwordCardQueryable = await _passwordCardsRepository.GetQueryableAsync().ConfigureAwait(false);
            // Sorting the user's used cards by EndDate from latest to earliest and taking the
            // first one gives the furthest expiry.
            var passwordCardModel = passwordCardQueryable
                .Where(passwordCards => passwordCards.UserId == CurrentUser.Id && passwordCards.Status == Enum.PasswordCardStatus.Used)
                .OrderByDescending(passwordCards => passwordCards.EndDate)
                .FirstOrDefault();
            // A user with no used cards gets null instead of a date.
            if (passwordCardModel == null)
            {
                return null;
            }

            return passwordCardModel.EndDate;
        }
    }
}
