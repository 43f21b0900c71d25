// Stand-in for the sign-in service: the signed-in user is the Guid in the request header
// X-User-Id; without it the caller is anonymous (Id null).
using Microsoft.AspNetCore.Http;
using Volo.Abp.Users;

namespace Volo.Abp.AspNetCore.Mvc;

public class HeaderCurrentUser : ICurrentUser
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HeaderCurrentUser(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public Guid? Id => Guid.TryParse(_httpContextAccessor.HttpContext?.Request.Headers["X-User-Id"], out var id) ? id : null;
}
