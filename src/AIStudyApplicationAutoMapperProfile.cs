using AutoMapper;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;

namespace QuaviNia.TaldeTia.AIStudy;

/// <summary>
/// Maps test, question, result and statistics entities to and from their DTOs. MemberList.Source
/// means any validation checks that each source member has a target, not that each DTO member is
/// filled.
/// </summary>
public class AIStudyApplicationAutoMapperProfile : Profile
{
    public AIStudyApplicationAutoMapperProfile()
    {
        // Empty ForMember actions add no option, so Config and the question members below keep
        // their by-name mapping.
        CreateMap<TestItems, UserTestsPageResponseDtoItem>(MemberList.Source)
            .ForMember(x => x.Config, opt => { })
            ;
        CreateMap<Questions, UserTestsPageResponseDtoQuestion>(MemberList.Source)
            .ForMember(x => x.Prompts, opt => { })
            .ForMember(x => x.SuccessPrompts, opt => { })
            .ForMember(x => x.Answer, opt => { })
            .ForMember(x => x.ShowTestItems, opt => { })
            ;
        // Read mappings list no member set, so validation would check DTO members.
        CreateMap<TestResult, TestResultDto>();
        CreateMap<TestResultCreateDto, TestResult>(MemberList.Source);
        CreateMap<TestResultUpdateDto, TestResult>(MemberList.Source);

        CreateMap<UserTestStatistics, UserTestStatisticsDto>();
        CreateMap<UserTestStatisticsUpdateDto, UserTestStatistics>(MemberList.Source);

        CreateMap<UserTestCategoryWeekStatisticsUpdateDto, UserTestCategoryWeekStatistics>(MemberList.Source);

        CreateMap<UserTestCategoryStatistics, Test.App.Dtos.UserTestCategoryStatisticsDto>(MemberList.Source);
    }
}
