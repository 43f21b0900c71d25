/*
 * Handles the admin side of password cards: a paged listing filtered to one channel, a lookup of
 * one record, creating a card, and editing a card's status and config. Reads go straight to the
 * repository. Writes first ask the domain manager to build or change the entity, then save it
 * through the repository, and then map the saved entity to a response DTO. The config arrives as
 * an object and is stored as a JSON string. Updates reject a request that sets a card to used, and
 * reject any card that is already used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.VipCard.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.VipCard.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;

namespace QuaviNia.TaldeTia.AIStudy.VipCard
{
    /// <summary>
    /// 后台 - 密码卡表应用程序
    /// </summary>
    public class PasswordCardsAdminAppService : AIStudyAppService, IPasswordCardsAdminAppService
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
        /// 后台 - 密码卡表应用程序
        /// </summary>
        /// <param name="passwordCardsRepository">密码卡表的仓储</param>
        /// <param name="passwordCardsManager">密码卡表的领域服务</param>
        public PasswordCardsAdminAppService(IPasswordCardsRepository passwordCardsRepository, PasswordCardsManager passwordCardsManager)
        {
            _passwordCardsRepository = passwordCardsRepository;
            _passwordCardsManager = passwordCardsManager;
        }

        /// <summary>
        /// 获取密码卡表分页列表
        /// </summary>
        public virtual async Task<PagedResultDto<PasswordCardsPageResponseDto>> GetPageAsync(PasswordCardsPageRequestDto input)
        {
            var result = new PagedResultDto<PasswordCardsPageResponseDto>();

            // PageBy takes an ABP paged request, so the page size and the skip count worked out by
            // the input are copied into one; no sorting is set.
            PagedAndSortedResultRequestDto pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
            pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
            pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

            var queryable = await _passwordCardsRepository.GetQueryableAsync().ConfigureAwait(false);
            // The channel filter is always applied, while the status and card number filters apply
            // only when given. Card numbers are compared after lowering both sides, and only the
            // input is trimmed, so an input of " AB12 " matches a stored "ab12".
            var queryablePaging = queryable
                .Where(passwordCards => passwordCards.ChannelId == input.ChannelId)
                .WhereIf(input.Status.HasValue, x => x.Status == input.Status)
                .WhereIf(!string.IsNullOrEmpty(input.CardNo), x => x.CardNo.ToLower() == input.CardNo.ToLower().Trim());

            // Counting runs on the filtered query before paging, so 45 matches with a page size of
            // 20 give a totalCount of 45 and at most 20 items.
            long totalCount = queryablePaging.Count();

            var modelList = queryablePaging.PageBy(pagedAndSortedResultRequestDto).ToList();
            var listdto = this.ObjectMapper.Map<List<PasswordCards>, List<PasswordCardsPageResponseDto>>(modelList);

            result = new PagedResultDto<PasswordCardsPageResponseDto>(totalCount, listdto);

            return result;
        }

        /// <summary>
        /// 获取密码卡表详细信息
        /// </summary>
        public async Task<PasswordCardsDto> SelectAsync(Guid id)
        {
            // A missing id raises DataNotExistsErrorException instead of returning null.
            var model = await _passwordCardsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }

            PasswordCardsDto dto = this.ObjectMapper.Map<PasswordCards, PasswordCardsDto>(model);

            return dto;
        }

        /// <summary>
        /// 增加密码卡表记录
        /// </summary>
        public async Task<PasswordCardsCreateResponseDto> InsertAsync(PasswordCardsCreateDto input)
        {
            // The config object is turned into JSON before it reaches the manager, which builds
            // the entity; the repository then saves it and returns the entity that gets mapped.
            var model = await _passwordCardsManager.CreateAsync(input.ChannelId, input.CardNo, input.Password, input.Status, Helper.JsonHelper.SerializeObject(input.Config)).ConfigureAwait(false);

            model = await _passwordCardsRepository.InsertAsync(model).ConfigureAwait(false);

            return this.ObjectMapper.Map<PasswordCards, PasswordCardsCreateResponseDto>(model);
        }

        /// <summary>
        /// 修改密码卡表记录
        /// </summary>
        public async Task<PasswordCardsUpdateResponseDto> UpdateAsync(Guid id, PasswordCardsUpdateDto input)
        {
            // This check runs before the lookup, so a request to mark a card used fails without a
            // database read; the used state is set by the redemption in PasswordCardsAppService.
            if (input.Status == Enum.PasswordCardStatus.Used)
            {
                throw new PasswordCardUpdateUsedErrorException(nameof(id));
            }

            var model = await _passwordCardsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }
            // Once a card has been used, this service cannot edit it.
            if (model.Status == Enum.PasswordCardStatus.Used)
            {
                throw new PasswordCardIsUsedErrorException(nameof(id));
            }

            // The card's own StartDate and EndDate are passed back unchanged, so only the status
            // and config change and the validity window stays as it was.
            model = await _passwordCardsManager.UpdateAsync(model, input.Status, Helper.JsonHelper.SerializeObject(input.Config), startDate: model.StartDate, endDate: model.EndDate).ConfigureAwait(false);

            model = await _passwordCardsRepository.UpdateAsync(model).ConfigureAwait(false);

            return this.ObjectMapper.Map<PasswordCards, PasswordCardsUpdateResponseDto>(model);
        }
    }
}
