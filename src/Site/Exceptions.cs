using Volo.Abp;
using Volo.Abp.ExceptionHandling;

namespace QuaviNia.TaldeTia.Site.Exceptions;

/// <summary>
/// The named record does not exist; answers 404.
/// </summary>
public class DataNotExistsErrorException : BusinessException, IHasHttpStatusCode
{
    public DataNotExistsErrorException(string name)
        : base("Site:DataNotExists", $"{name} does not exist")
    {
    }

    public int HttpStatusCode => 404;
}

/// <summary>
/// The named parameter has a wrong or missing value.
/// </summary>
public class ParameterValueErrorException : BusinessException
{
    public ParameterValueErrorException(string name)
        : base("Site:ParameterValueError", $"{name} has a wrong value")
    {
    }
}
