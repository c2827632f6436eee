using System.Net;
using ObroVo_SharedKernal.Enum;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class MiddlewareTests(Api api)
{
	[Fact]
	public async Task ClientRules()
	{
		var (_, _, token) = await api.LoggedInClientAsync();
		var client = api.Client(token);
		Assert.Equal(HttpStatusCode.Unauthorized, (await api.Client().GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		Assert.Equal(HttpStatusCode.MethodNotAllowed, (await client.DeleteAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/WebsiteUser/Nothing")).StatusCode);
		Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/DashboardUser/GetAllUsers")).StatusCode);

		var (_, _, waiting) = await api.LoggedInClientAsync(AccountStatus.Waiting);
		var refused = await api.Client(waiting).GetAsync("/api/WebsiteUser/GetCurrentNormalUser");
		Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
		Assert.Contains("not active", await refused.Content.ReadAsStringAsync());
	}
}
