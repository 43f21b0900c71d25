/*
 * Holds the repository for weekly per-category test statistics, which the constructor supplies and
 * a read-only field keeps. The class declares no methods of its own, so its behaviour comes from
 * its base service and its interface.
 */
using QuaviNia.TaldeTia.AIStudy.Test;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using System.Linq.Expressions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.TaldeTia.AIStudy;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.AI;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 测试分类统计
    /// </summary>
    public class UserTestCategoryWeekStatisticsAppService : AIStudyAppService, IUserTestCategoryWeekStatisticsAppService
    {
        /// <summary>
        /// Set once by the constructor and never reassigned afterwards.
        /// </summary>
        private readonly IUserTestCategoryWeekStatisticsRepository _userTestCategoryWeekStatisticsRepository;

        public UserTestCategoryWeekStatisticsAppService(IUserTestCategoryWeekStatisticsRepository userTestCategoryWeekStatisticsRepository)
        {
            _userTestCategoryWeekStatisticsRepository = userTestCategoryWeekStatisticsRepository;
        }
    }
}
