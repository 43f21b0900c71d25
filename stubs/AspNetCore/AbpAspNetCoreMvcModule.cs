// Stand-in for Volo.Abp.AspNetCore.Mvc: serves every application service of the loaded modules as
// a conventional controller. Routes are api/app/{service}/{method}, the verb comes from the
// method's first word, and errors answer {"error": {"code", "message"}}.
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.ExceptionHandling;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.AspNetCore.Mvc;

public class AbpAspNetCoreMvcModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddControllers(options =>
        {
            options.Conventions.Add(new AbpServiceConvention());
            options.Filters.Add(new AbpExceptionFilter());
        }).ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new AbpServiceControllerFeatureProvider()));
        // Controllers come from the container, so each service is built as registered.
        context.Services.Replace(ServiceDescriptor.Transient<IControllerActivator, ServiceBasedControllerActivator>());
        context.Services.AddHttpContextAccessor();
        context.Services.AddTransient<ICurrentUser, HeaderCurrentUser>();
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        var manager = context.ServiceProvider.GetRequiredService<ApplicationPartManager>();
        // ABP serves an assembly's services as controllers only after
        // ConventionalControllers.Create names that assembly; this stub adds the assembly of every
        // loaded module, so their services are all served.
        foreach (var assembly in context.ServiceProvider.GetRequiredService<IModuleContainer>().Modules.Select(m => m.Assembly).Distinct())
        {
            if (manager.ApplicationParts.OfType<AssemblyPart>().All(p => p.Assembly != assembly))
            {
                manager.ApplicationParts.Add(new AssemblyPart(assembly));
            }
        }
    }
}

public class AbpServiceControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo)
    {
        return typeInfo.IsClass && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.ContainsGenericParameters
               && typeof(IApplicationService).IsAssignableFrom(typeInfo);
    }
}

public class AbpServiceConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
        {
            controller.ControllerName = ToKebabCase(Regex.Replace(controller.ControllerType.Name, "AppService$", ""));
            foreach (var action in controller.Actions)
            {
                ConfigureAction(controller, action);
            }
            foreach (var overloads in controller.Actions.GroupBy(a => a.Selectors[0].AttributeRouteModel.Template + " " + Verb(a)).Where(g => g.Count() > 1))
            {
                foreach (var action in overloads)
                {
                    action.Selectors[0].ActionConstraints.Add(new OverloadQueryConstraint(QueryNames(action), overloads.Where(a => a != action).Select(QueryNames).ToList()));
                }
            }
        }
    }

    private static void ConfigureAction(ControllerModel controller, ActionModel action)
    {
        // Unlike ABP, which drops the verb word from the action name and puts {id} ahead of it,
        // this route keeps the whole method name and adds {id} last: a Select(id) method of
        // UserTestsAdminAppService gives api/app/user-tests-admin/select/{id}.
        var template = $"api/app/{controller.ControllerName}/{ToKebabCase(Regex.Replace(action.ActionMethod.Name, "Async$", ""))}";
        if (action.Parameters.Any(p => p.ParameterName == "id"))
        {
            template += "/{id}";
        }
        var verb = Verb(action);
        action.Selectors.Clear();
        action.Selectors.Add(new SelectorModel
        {
            AttributeRouteModel = new AttributeRouteModel { Template = template },
            ActionConstraints = { new HttpMethodActionConstraint(new[] { verb }) }
        });

        var complex = action.Parameters.Where(p => !IsSimple(p.ParameterType)).ToList();
        var hasBody = verb is "POST" or "PUT";
        foreach (var parameter in action.Parameters)
        {
            parameter.BindingInfo ??= new BindingInfo();
            if (parameter.ParameterName == "id")
            {
                parameter.BindingInfo.BindingSource = BindingSource.Path;
            }
            else if (!complex.Contains(parameter) || !hasBody)
            {
                parameter.BindingInfo.BindingSource = BindingSource.Query;
            }
            else if (complex.Count == 1)
            {
                parameter.BindingInfo.BindingSource = BindingSource.Body;
            }
            else
            {
                // Several complex parameters share one body: a JSON object with a property per
                // parameter name.
                parameter.BindingInfo.BindingSource = BindingSource.Custom;
                parameter.BindingInfo.BinderType = typeof(BodyPropertyModelBinder);
            }
        }
    }

    private static string Verb(ActionModel action)
    {
        // ABP also maps Put to PUT, Remove to DELETE, Patch to PATCH and Create, Add, Insert or
        // Post to POST; here only get, update and delete are known, and any other first word, such
        // as select or copy, gives POST.
        return ToKebabCase(action.ActionMethod.Name).Split('-')[0] switch
        {
            "get" => "GET",
            "update" => "PUT",
            "delete" => "DELETE",
            _ => "POST"
        };
    }

    private static string[] QueryNames(ActionModel action)
    {
        return action.Parameters.Where(p => p.BindingInfo.BindingSource == BindingSource.Query).Select(p => p.ParameterName).ToArray();
    }

    public static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
    }

    public static string ToKebabCase(string name)
    {
        return Regex.Replace(name, "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
    }
}

/// <summary>
/// Chooses among overloads on one route: an overload is taken when all its query parameters are
/// given and no other overload's larger set of query parameters is given too.
/// </summary>
public class OverloadQueryConstraint : IActionConstraint
{
    private readonly string[] _names;
    private readonly List<string[]> _otherNames;

    public OverloadQueryConstraint(string[] names, List<string[]> otherNames)
    {
        _names = names;
        _otherNames = otherNames;
    }

    public int Order => 0;

    public bool Accept(ActionConstraintContext context)
    {
        var query = context.RouteContext.HttpContext.Request.Query;
        return _names.All(query.ContainsKey) && !_otherNames.Any(o => o.Length > _names.Length && o.All(query.ContainsKey));
    }
}

public class BodyPropertyModelBinder : IModelBinder
{
    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var httpContext = bindingContext.HttpContext;
        if (httpContext.Items["AbpJsonBody"] is not JsonElement body)
        {
            using var document = await JsonDocument.ParseAsync(httpContext.Request.Body);
            body = document.RootElement.Clone();
            httpContext.Items["AbpJsonBody"] = body;
        }
        var options = httpContext.RequestServices.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions;
        var property = body.ValueKind == JsonValueKind.Object
            ? body.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, bindingContext.FieldName, StringComparison.OrdinalIgnoreCase))
            : default;
        var value = property.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
            ? null
            : property.Value.Deserialize(bindingContext.ModelType, options);
        bindingContext.Result = ModelBindingResult.Success(value);
    }
}

public class AbpExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        var exception = context.Exception;
        var status = exception switch
        {
            IHasHttpStatusCode withStatus => withStatus.HttpStatusCode,
            IBusinessException => 403,
            _ => 500
        };
        // ABP's error object also carries details and validation errors, and by default it hides
        // the message of an exception that is neither user-friendly nor a business one; here the
        // exception's own message is always sent.
        context.Result = new JsonResult(new { error = new { code = (exception as IHasErrorCode)?.Code, message = exception.Message } })
        {
            StatusCode = status
        };
        context.ExceptionHandled = true;
    }
}
