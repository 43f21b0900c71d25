/*
 * Holds the evaluate-test repository and manager, received through its constructor, for the
 * non-admin evaluate-tests service.
 */
using System.Linq.Expressions;
using Volo.Abp.Application.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class EvaluateTestsAppService : AIStudyAppService, IEvaluateTestsAppService
    {
        private readonly IEvaluateTestsRepository _evaluateTestsRepository;
        private readonly EvaluateTestsManager _evaluateTestsManager;

        /// <summary>
        /// Both dependencies are stored in readonly fields and set only here.
        /// </summary>
        public EvaluateTestsAppService(IEvaluateTestsRepository evaluateTestsRepository,
            EvaluateTestsManager evaluateTestsManager)
        {
            _evaluateTestsRepository = evaluateTestsRepository;
            _evaluateTestsManager = evaluateTestsManager;
        }
    }
}
