using Volo.Abp.Application.Dtos;
using Volo.Abp;
using Z = QuaviNia.TaldeTia.Common.Common.Extensions.Z;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using Volo.Abp.ObjectMapping;
using QuaviNia.TaldeTia.Common.Common.VerificationUtil;
using QuaviNia.TaldeTia.AIStudy.Test.Permissions;
using AutoMapper.Execution;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// Holds only the statistics repository and exposes no members of its own.
    /// </summary>
    public class UserTestStatisticsAppService : AIStudyAppService, IUserTestStatisticsAppService
    {

        private readonly Interface.IUserTestStatisticsRepository _userTestStatisticsRepository;

        public UserTestStatisticsAppService(Interface.IUserTestStatisticsRepository userTestStatisticsRepository)
        {
            _userTestStatisticsRepository = userTestStatisticsRepository;
        }

    }


}
