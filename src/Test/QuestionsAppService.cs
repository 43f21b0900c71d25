/*
 * Holds an injected IQuestionsRepository in a read-only field and declares no methods beyond those
 * inherited from AIStudyAppService.
 */
using QuaviNia.TaldeTia.AIStudy;


namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class QuestionsAppService : AIStudyAppService, IQuestionsAppService
    {
        private readonly IQuestionsRepository _questionsRepository;


        public QuestionsAppService(IQuestionsRepository questionsRepository)
        {
            _questionsRepository = questionsRepository;
        }
    }
}
