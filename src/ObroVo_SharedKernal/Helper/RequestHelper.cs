/*
 * Reads the caller's id and role from claims, and rebuilds a request as a curl command line with
 * its headers and body.
 */
using System.Security.Claims;
using System.Text;

namespace ObroVo_SharedKernal.Helper;

public static class RequestHelper
{
	public static async Task<string> GenerateCurl(this HttpRequest request)
	{
		var curl = new StringBuilder($"curl -X {request.Method} '{request.Scheme}://{request.Host}{request.Path}{request.QueryString}'");
		foreach (var header in request.Headers)
			curl.Append($" -H '{header.Key}: {header.Value}'");
		// The body can only be read if it is seekable. It is rewound first because earlier steps
		// may have read it to the end.
		if (request.Body.CanSeek)
		{
			request.Body.Position = 0;
			var body = await new StreamReader(request.Body).ReadToEndAsync();
			if (body.Length > 0) curl.Append($" -d '{body}'");
		}
		return curl.ToString();
	}

	/// <summary>
	/// A missing or unparsable claim gives Guid.Empty instead of throwing.
	/// </summary>
	public static Guid GetUserId(this ClaimsPrincipal? user) =>
		Guid.TryParse(user?.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : Guid.Empty;

	public static UserRoleType? GetUserRole(this ClaimsPrincipal? user) =>
		System.Enum.TryParse<UserRoleType>(user?.FindFirstValue(ClaimTypes.Role), out var role) ? role : null;

	public static Guid GetUserId(this IHttpContextAccessor accessor) => accessor.HttpContext?.User.GetUserId() ?? Guid.Empty;

	public static UserRoleType? GetUserRole(this IHttpContextAccessor accessor) => accessor.HttpContext?.User.GetUserRole();
}
