/*
 * Declares the AutoMapper maps between the AIStudy test, statistics and password-card entities and
 * their DTOs. Most maps run from entity to DTO, and a few create and update DTOs are copied back
 * onto entities. Several entities hold structured data as JSON text, so string-to-type converters
 * are registered for those target types. Any mapped member whose source is a string and whose
 * target is one of those types is deserialized through JsonHelper.
 */
using AutoMapper;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.VipCard;
using QuaviNia.TaldeTia.AIStudy.VipCard.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.VipCard.Dtos;
using QuaviNia.TaldeTia.Helper;

namespace QuaviNia.TaldeTia.AIStudy;

public class AIStudyApplicationAutoMapperProfile : Profile
{
    public AIStudyApplicationAutoMapperProfile()
    {
        // MemberList.Source makes configuration validation check that every TestItems member has a
        // destination. The empty option lambda on Config adds no custom rule, so Config is still
        // resolved by name matching.
        CreateMap<TestItems, UserTestsPageResponseDtoItem>(MemberList.Source)
            .ForMember(x => x.Config, opt => { })
            ;
        // Questions uses the same pattern: Prompts, SuccessPrompts, Answer and ShowTestItems get
        // no custom rule and rely on name matching, with the JSON converters below applying where
        // the source member is a string.
        CreateMap<Questions, UserTestsPageResponseDtoQuestion>(MemberList.Source)
            .ForMember(x => x.Prompts, opt => { })
            .ForMember(x => x.SuccessPrompts, opt => { })
            .ForMember(x => x.Answer, opt => { })
            .ForMember(x => x.ShowTestItems, opt => { })
            ;
        CreateMap<TestResult, TestResultDto>();
        // Create and update DTOs are copied onto TestResult with source-member validation, so when
        // validation runs every DTO property must land on an entity member.
        CreateMap<TestResultCreateDto, TestResult>(MemberList.Source);
        CreateMap<TestResultUpdateDto, TestResult>(MemberList.Source);

        CreateMap<UserTestStatistics, UserTestStatisticsDto>();
        CreateMap<UserTestStatisticsUpdateDto, UserTestStatistics>(MemberList.Source);

        CreateMap<UserTestCategoryWeekStatisticsUpdateDto, UserTestCategoryWeekStatistics>(MemberList.Source);

        CreateMap<UserTestCategoryStatistics, Test.App.Dtos.UserTestCategoryStatisticsDto>(MemberList.Source);

        // Entities keep these members as JSON text; the typed DTO members are read from it.
        CreateMap<string, List<QuestionPromptsDto>>().ConvertUsing(s => JsonHelper.Deserialize<List<QuestionPromptsDto>>(s));
        CreateMap<string, List<QuestionSuccessPromptsDto>>().ConvertUsing(s => JsonHelper.Deserialize<List<QuestionSuccessPromptsDto>>(s));
        CreateMap<string, QuestionAnswerDto>().ConvertUsing(s => JsonHelper.Deserialize<QuestionAnswerDto>(s));
        CreateMap<string, List<Guid>>().ConvertUsing(s => JsonHelper.Deserialize<List<Guid>>(s));
        CreateMap<string, Dictionary<string, object>>().ConvertUsing(s => JsonHelper.Deserialize<Dictionary<string, object>>(s));
        CreateMap<string, PasswordCardConfigDto>().ConvertUsing(s => JsonHelper.Deserialize<PasswordCardConfigDto>(s));

        CreateMap<Questions, QuestionsDto>();
        CreateMap<Questions, QuestionsCreateResponseDto>();
        CreateMap<Questions, QuestionsUpdateResponseDto>();
        CreateMap<Questions, QuestionsPageResponseDto>();
        CreateMap<Questions, QuestionsListDto>();

        CreateMap<TestItems, TestItemsDto>();
        CreateMap<TestItems, TestItemsCreateResponseDto>();
        CreateMap<TestItems, TestItemsUpdateResponseDto>();
        CreateMap<TestItems, TestItemsPageResponseDto>();

        CreateMap<TestShows, TestShowsDto>();
        CreateMap<TestShows, TestShowsCreateResponseDto>();
        CreateMap<TestShows, TestShowsUpdateResponseDto>();
        CreateMap<TestShows, TestShowsPageResponseDto>();

        CreateMap<UserTests, UserTestsDto>();
        CreateMap<UserTests, UserTestsCreateResponseDto>();
        CreateMap<UserTests, UserTestsUpdateResponseDto>();
        CreateMap<UserTests, Test.Admin.Dtos.UserTestsPageResponseDto>();

        CreateMap<TestCategories, AnswerTestCategoryDto>();
        CreateMap<UserTestStatistics, UserTestStatisticsCreateResponseDto>();
        CreateMap<UserTestCategoryStatistics, UserTestCategoryStatisticsCreateResponseDto>();
        CreateMap<UserTestCategoryWeekStatistics, UserTestCategoryWeekStatisticsCreateResponseDto>();

        CreateMap<PasswordCards, PasswordCardsDto>();
        CreateMap<PasswordCards, PasswordCardsCreateResponseDto>();
        CreateMap<PasswordCards, PasswordCardsUpdateResponseDto>();
        CreateMap<PasswordCards, PasswordCardsPageResponseDto>();
    }
}
