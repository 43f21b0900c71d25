/*
 * Defines password card shapes: the validity period a card grants, the learner's redeem request,
 * and the admin create, update, page and response shapes. Config nests a ValidityPeriod made of a
 * unit (Day, Week, Month or Year) and an int Value. Each namespace block serves a different
 * caller, and the App and Admin blocks both use the shared config type.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.VipCard.Dtos;
using QuaviNia.TaldeTia.Site.Common;

namespace QuaviNia.TaldeTia.AIStudy.VipCard.Dtos
{
    /// <summary>
    /// A card's settings: how long it makes the user a VIP.
    /// </summary>
    public class PasswordCardConfigDto
    {
        public PasswordCardConfigDtoValidityPeriod ValidityPeriod { get; set; }
    }

    public class PasswordCardConfigDtoValidityPeriod
    {
        public ValidityPeriodType Type { get; set; }
        public int Value { get; set; }
    }
}

namespace QuaviNia.TaldeTia.AIStudy.VipCard.App.Dtos
{
    /// <summary>
    /// Identifies the card by CardNo and Password within one channel.
    /// </summary>
    public class UsePasswordCardRequestDto
    {
        public Guid ChannelId { get; set; }
        public string CardNo { get; set; }
        public string Password { get; set; }
    }
}

namespace QuaviNia.TaldeTia.AIStudy.VipCard.Admin.Dtos
{
    /// <summary>
    /// UserId, UseTime, StartDate and EndDate are nullable, and neither the create nor the update
    /// shape carries them.
    /// </summary>
    public class PasswordCardsDto
    {
        public Guid Id { get; set; }
        public Guid ChannelId { get; set; }
        public string CardNo { get; set; }
        public string Password { get; set; }
        public PasswordCardStatus Status { get; set; }
        public PasswordCardConfigDto Config { get; set; }
        public Guid? UserId { get; set; }
        public DateTime? UseTime { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class PasswordCardsCreateResponseDto : PasswordCardsDto { }
    public class PasswordCardsUpdateResponseDto : PasswordCardsDto { }
    public class PasswordCardsPageResponseDto : PasswordCardsDto { }

    /// <summary>
    /// Update changes only Status and Config. CardNo, Password and ChannelId are set only at
    /// creation.
    /// </summary>
    public class PasswordCardsUpdateDto
    {
        public PasswordCardStatus Status { get; set; }
        public PasswordCardConfigDto Config { get; set; }
    }

    public class PasswordCardsCreateDto : PasswordCardsUpdateDto
    {
        public Guid ChannelId { get; set; }
        public string CardNo { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Status is nullable, so the list can be filtered to Opening or Used, or left unfiltered.
    /// </summary>
    public class PasswordCardsPageRequestDto : PageRequestDto
    {
        public Guid ChannelId { get; set; }
        public PasswordCardStatus? Status { get; set; }
        public string CardNo { get; set; }
    }
}
