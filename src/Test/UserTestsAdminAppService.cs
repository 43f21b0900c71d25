/*
 * Admin operations on user-test records: look one up, create one, update its tested flag, delete
 * one, and list a page. Lookup, update and delete first load the record by id and raise
 * DataNotExistsErrorException naming "id" when none is found. Creation and update go through the
 * domain manager, which builds or changes the entity, and then through the repository, which saves
 * it. The object mapper turns each result into a DTO.
 */
using System;
using Volo.Abp.Application.Dtos;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.Application.Services;
using System.Linq.Expressions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.TaldeTia.AIStudy;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 用户测试关系表管理
    /// </summary>
    public class UserTestsAdminAppService : AIStudyAppService, IUserTestsAdminAppService
    {
        private readonly IUserTestsRepository _userTestsRepository;
        private readonly UserTestsManager _userTestsManager;

        public UserTestsAdminAppService(IUserTestsRepository userTestsRepository, UserTestsManager userTestsManager)
        {
            _userTestsRepository = userTestsRepository;
            _userTestsManager = userTestsManager;
        }

        /// <summary>
        /// 根据ID查询用户测试关系表
        /// </summary>
        public async Task<UserTestsDto> SelectAsync(Guid id)
        {
            var model = await _userTestsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException("id");
            }
            var dto = ObjectMapper.Map<UserTests, UserTestsDto>(model);
            return dto;
        }

        /// <summary>
        /// 添加用户测试关系表
        /// </summary>
        public async Task<UserTestsCreateResponseDto> InsertAsync(UserTestsCreateDto input)
        {
            // The test date is the current local server date formatted as yyyyMMdd and parsed to
            // an integer, so it has eight digits and later days give larger values. The manager
            // only builds the entity here; nothing is stored yet.
            var model = await _userTestsManager.CreateAsync(input.UserId, input.TestId, int.Parse(DateTime.Now.ToString("yyyyMMdd")), input.Type).ConfigureAwait(false);
            // Storing happens here, and the entity the repository returns is the one mapped to the
            // response.
            model = await  _userTestsRepository.InsertAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<UserTests, UserTestsCreateResponseDto>(model);
        }

        /// <summary>
        /// 修改用户测试关系表
        /// </summary>
        public async Task<UserTestsUpdateResponseDto> UpdateAsync(Guid id, UserTestsUpdateDto input)
        {
            var model = await _userTestsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException("id");
            }
            // Only IsTested from the input is passed on. The manager applies it before the
            // repository writes the change.
            model = await _userTestsManager.UpdateAsync(model, input.IsTested).ConfigureAwait(false);
            model = await _userTestsRepository.UpdateAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<UserTests, UserTestsUpdateResponseDto>(model);
        }

        /// <summary>
        /// 删除用户测试关系表
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            var model = await _userTestsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException("id");
            }
            // The lookup above makes a missing id raise the not-exists error instead of quietly
            // deleting nothing.
            await _userTestsRepository.DeleteAsync(x => x.Id == model.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取用户测试关系表分页列表
        /// </summary>
        public virtual async Task<PagedResultDto<UserTestsPageResponseDto>> GetPageAsync(UserTestsPageRequestDto input)
        {
            var response = new PagedResultDto<UserTestsPageResponseDto>();

            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            // The skip count comes from the request's GetSkipCount and the row limit from
            // PageSize; PageBy below uses both.
            requestDto.SkipCount = input.GetSkipCount();

            // Channel is always a filter. The user and tested filters below are added only when
            // those nullable inputs have values.
            var query = (await _userTestsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(userTests => userTests.ChannelId == input.ChannelId);

            query = query
            .WhereIf(input.UserId.HasValue, x => x.UserId == input.UserId)
            .WhereIf(input.IsTested.HasValue, x => x.IsTested == input.IsTested)
            ;

            // The count runs before paging, so the total covers every matching row, not just the
            // returned page.
            var totalCount = query.Count();

            var list = query.PageBy(requestDto).ToList();

            var dtos = ObjectMapper.Map<List<UserTests>, List<UserTestsPageResponseDto>>(list);

            response = new PagedResultDto<UserTestsPageResponseDto>(totalCount, dtos);

            return response;
        }
    }
}
