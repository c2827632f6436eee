/*
 * Checks the status codes the request pipeline returns for a website user endpoint. No token gives
 * 401, a wrong verb 405, an unknown action 404, and a website token on a dashboard route 403. A
 * Waiting account with a valid token is refused with 403, and the body carries a "not active"
 * message.
 */
namespace SelviVo.Tests;

[Collection("api")]
public class MiddlewareTests(Api api)
{
	private const string Url = "/api/WebsiteUser/";

	[Fact]
	public async Task ClientRules()
	{
		var (_, _, token) = await api.LoggedInClientAsync();
		var client = api.Client(token);
		await Expect(Unauthorized, api.Client().GetAsync(Url + "GetCurrentNormalUser"));
		await Expect(MethodNotAllowed, client.DeleteAsync(Url + "GetCurrentNormalUser"));
		await Expect(NotFound, client.GetAsync(Url + "Nothing"));
		await Expect(Forbidden, client.GetAsync("/api/DashboardUser/GetAllUsers"));

		// The token is issued while the account is still Waiting, and the account status is what
		// gets it refused.
		var (_, _, waiting) = await api.LoggedInClientAsync(AccountStatus.Waiting);
		var refused = await api.Client(waiting).GetAsync(Url + "GetCurrentNormalUser");
		Assert.Equal(Forbidden, refused.StatusCode);
		Assert.Contains("not active", await refused.Content.ReadAsStringAsync());
	}
}
