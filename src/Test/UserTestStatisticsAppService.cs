/*
 * Exposes the user-facing statistics service holding only its injected statistics repository; it
 * declares no methods of its own.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using Volo.Abp.ObjectMapping;
using AutoMapper.Execution;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class UserTestStatisticsAppService : AIStudyAppService, IUserTestStatisticsAppService
    {

        private readonly Interface.IUserTestStatisticsRepository _userTestStatisticsRepository;

        public UserTestStatisticsAppService(Interface.IUserTestStatisticsRepository userTestStatisticsRepository)
        {
            _userTestStatisticsRepository = userTestStatisticsRepository;
        }

    }


}
