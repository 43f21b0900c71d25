/*
 * Declares the AutoMapper maps from the Tests entity to its detail, create, update and page DTOs.
 * The first three validate against source members and name Prompts and Config without custom
 * rules, leaving both to name matching. Prompts becomes a typed list through the JSON string
 * converter registered at the end.
 */
using AutoMapper;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using QuaviNia.TaldeTia.Helper;

namespace QuaviNia.TaldeTia.AIStudy;

public class AIStudyStoreApplicationAutoMapperProfile : Profile
{
    public AIStudyStoreApplicationAutoMapperProfile()
    {
        CreateMap<Tests, TestsDto>(MemberList.Source)
            .ForMember(x => x.Prompts, opt=> { })
            .ForMember(x => x.Config, opt => { })
            ;

        CreateMap<Tests, TestsCreateResponseDto>(MemberList.Source)
            .ForMember(x => x.Prompts, opt => { })
            .ForMember(x => x.Config, opt => { })
            ;

        CreateMap<Tests, TestsUpdateResponseDto>(MemberList.Source)
            .ForMember(x => x.Prompts, opt => { })
            .ForMember(x => x.Config, opt => { })
            ;

        CreateMap<Tests, TestsPageResponseDto>(MemberList.Source);

        // Tests keep their prompts as JSON text.
        CreateMap<string, List<TestPromptsDto>>().ConvertUsing(s => JsonHelper.Deserialize<List<TestPromptsDto>>(s));
    }
}
