// Stand-in for Volo.Abp.AutoMapper and Volo.Abp.ObjectMapping: IObjectMapper handed on to
// AutoMapper, with the profiles that AddMaps collects.
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Type> Profiles { get; } = new();

        public bool Validate { get; set; }

        /// <summary>
        /// Adds every AutoMapper profile of the module's assembly.
        /// </summary>
        public void AddMaps<TModule>(bool validate = false)
        {
            Profiles.AddRange(typeof(TModule).Assembly.GetTypes().Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract));
            // One module asking for validation makes the whole configuration be checked when the
            // mapper is built, while ABP checks only the profiles of the modules that asked.
            Validate |= validate;
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IMapper>(provider =>
            {
                var options = provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(expression => options.Profiles.ForEach(expression.AddProfile));
                if (options.Validate)
                {
                    configuration.AssertConfigurationIsValid();
                }
                return configuration.CreateMapper();
            });
        }
    }

    /// <summary>
    /// Maps through AutoMapper. A source typed as object (dynamic), such as an anonymous query
    /// row, is mapped member by member by name.
    /// </summary>
    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        public TDestination Map<TSource, TDestination>(TSource source)
        {
            if (typeof(TSource) == typeof(object) && source != null)
            {
                var members = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .ToDictionary(p => p.Name, p => p.GetValue(source));
                return _mapper.Map<TDestination>(members);
            }
            return _mapper.Map<TSource, TDestination>(source);
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            // TContext is ignored, so every caller gets the one shared IObjectMapper, whereas ABP
            // registers a mapping provider for that context.
            return services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();
        }
    }
}
