using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.TaldeTia.Site.Common;

/// <summary>
/// Keys of a third-party service account, such as speech synthesis. Written by the Site module.
/// </summary>
public class ThirdPartyAppConfigs : Entity<Guid>
{
    public string APIKey { get; set; }

    public string SecretKey { get; set; }
}

public interface IThirdPartyAppConfigsRepository : IRepository<ThirdPartyAppConfigs, Guid>
{
}

/// <summary>
/// A page request by page number (from 1) and page size.
/// </summary>
public class PageRequestDto
{
    public int CurrentPage { get; set; } = 1;

    public int PageSize { get; set; } = 10;

    public int GetSkipCount()
    {
        return (CurrentPage - 1) * PageSize;
    }
}
