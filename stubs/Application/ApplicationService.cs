// Stand-in for Volo.Abp.Ddd.Application (Volo.Abp.Application.Services): the base of the
// application services, with the members they call.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services;

/// <summary>
/// Marks a class as an application service; each one is served over HTTP.
/// </summary>
public interface IApplicationService
{
}

/// <summary>
/// Base of application services. LazyServiceProvider is set by AbpDddApplicationModule when the
/// service is resolved; ObjectMapper and CurrentUser come from it.
/// </summary>
public abstract class ApplicationService : IApplicationService, ITransientDependency
{
    public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

    protected Type LocalizationResource { get; set; }

    protected Type ObjectMapperContext { get; set; }

    protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

    protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
}
