// Stand-in for Volo.Abp.Ddd.Application (Volo.Abp.Application): its module. Plain dependency
// injection sets no properties, so this module makes every registration of an application service
// a factory that gives the new service its LazyServiceProvider.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Application;

public class AbpDddApplicationModule : AbpModule
{
    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        for (var i = 0; i < services.Count; i++)
        {
            var descriptor = services[i];
            var type = descriptor.IsKeyedService ? null : descriptor.ImplementationType;
            if (type == null || !typeof(ApplicationService).IsAssignableFrom(type))
            {
                continue;
            }
            services[i] = new ServiceDescriptor(descriptor.ServiceType, provider =>
            {
                var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                return service;
            }, descriptor.Lifetime);
        }
    }
}
