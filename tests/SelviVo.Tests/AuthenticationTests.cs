/*
 * End-to-end tests of sign-up, e-mail confirmation, log-in sessions, token refresh, password
 * changes, resubmission and the unexpected-error path, run against the shared Api fixture. Tests
 * set up state partly through the API and partly by writing to the database directly.
 */
using System.IdentityModel.Tokens.Jwt;

namespace SelviVo.Tests;

[Collection("api")]
public class AuthenticationTests(Api api)
{
	/// <summary>
	/// Route prefixes for the authentication and website-user controllers.
	/// </summary>
	private const string Auth = "/api/Authentication/", Url = "/api/WebsiteUser/";

	private readonly HttpClient client = api.Client();

	/// <summary>
	/// Reads a claim without validating the token, only to compare claim values.
	/// </summary>
	private static string? Claim(string token, string type) => new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == type)?.Value;

	private Task<HttpResponseMessage> LogIn(string email, string password = Password) => client.PostAsJsonAsync(Auth + "LogInUser", new { email, password });

	/// <summary>
	/// Returns the save count only because Db needs a result.
	/// </summary>
	private void SetStatus(string email, AccountStatus status) => api.Db(db => { db.Users.Single(u => u.Email == email).AccountStatus = status; return db.SaveChanges(); });

	[Fact]
	public async Task SignUpSuperAdmin_OnlyOnce()
	{
		await api.AdminTokenAsync();
		// A super admin exists by now, so any further super-admin sign-up is refused with 400.
		await Expect(BadRequest, client.PostAsJsonAsync(Auth + "SignUpSuperAdmin", new { email = NewEmail(), password = Password }));
	}

	[Fact]
	public async Task SignUp_SavesDocumentAndWaits_RefusesTakenEmail()
	{
		var email = NewEmail();
		var form = Form(("Email", email), ("Password", Password), ("FullName", "Nora"));
		form.Add(new ByteArrayContent([1, 2, 3]), "Document", "id.pdf");
		await Ok(client.PostAsync(Auth + "SignUpNormalUser", form));
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, UserRoleType.NormalUser), (user.AccountStatus, user.UserType));
		// The stored Document is a path the app serves, so fetching it returns the uploaded bytes.
		Assert.Equal([1, 2, 3], await client.GetByteArrayAsync(user.Document));
		// The same e-mail is refused even for the other client kind, since e-mails are unique
		// across users.
		Assert.Contains("DuplicateEmail", await (await client.PostAsync(Auth + "SignUpCompany", Form(("Email", email), ("Password", Password)))).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task ConfirmEmail_WithTheMailedToken()
	{
		var email = await api.SignUpAsync();
		await Ok(client.PostAsync($"{Url}RequestConfirmEmail?email={email}", null));
		await Expect(BadRequest, client.PutAsync($"{Url}ConfirmEmail?email={email}&token=wrong", null));
		// The whole mail body is the token, escaped so it survives the query string.
		await Ok(client.PutAsync($"{Url}ConfirmEmail?email={email}&token={Uri.EscapeDataString(LastMail(email))}", null));
		await Expect(OK, LogIn(email));
	}

	[Fact]
	public async Task LogInUser_Rules_ResetSession_LogOut()
	{
		var email = await api.SignUpAsync();
		await Expect(BadRequest, LogIn(NewEmail()));
		await Expect(BadRequest, LogIn(email, "Wrong#123"));
		// The right password with an unconfirmed e-mail gives 422.
		await Expect(UnprocessableEntity, LogIn(email));
		api.Db(db => { db.Users.Single(u => u.Email == email).EmailConfirmed = true; return db.SaveChanges(); });
		var user = await Json(await LogIn(email));
		Assert.Equal((int)AccountStatus.Waiting, user.GetProperty("accountStatus").GetInt32());
		Assert.NotNull(Claim(user.GetProperty("token").GetString()!, "sessionid"));
		// A second log-in while the first session is still open gives 412.
		await Expect(PreconditionFailed, LogIn(email));

		// ResetSession with valid credentials ends the open session, so the next log-in succeeds.
		await Ok(client.PutAsJsonAsync(Auth + "ResetSession", new { email, password = Password }));
		SetStatus(email, AccountStatus.Accepted);
		var token = (await Json(await LogIn(email))).GetProperty("token").GetString();
		await Ok(api.Client(token).GetAsync(Url + "GetCurrentNormalUser"));
		await Ok(api.Client(token).PostAsync(Auth + "LogOutUser", null));
		// After log-out, the same unexpired token is refused with the session-ended message.
		Assert.Contains("session has ended", await (await api.Client(token).GetAsync(Url + "GetCurrentNormalUser")).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task RefreshToken_KeepsUserAndSession()
	{
		var (id, _, token) = await api.LoggedInClientAsync();
		// RefreshToken returns the new token as the raw body, not as JSON.
		var newToken = await (await client.PostAsync($"{Url}RefreshToken?OldToken={token}", null)).Content.ReadAsStringAsync();
		Assert.Equal(Claim(token, "sessionid"), Claim(newToken, "sessionid"));
		Assert.Equal(id, (await Data(api.Client(newToken), Url + "GetCurrentNormalUser")).GetProperty("id").GetGuid());
		await Expect(BadRequest, client.PostAsync("/api/DashboardUser/RefreshToken?OldToken=bad", null));
	}

	[Fact]
	public async Task ChangePassword_ThenResetPasswordByMail()
	{
		var (_, email, token) = await api.LoggedInClientAsync();
		await Ok(api.Client(token).PostAsJsonAsync(Url + "ChangePassword", new { oldPassword = Password, newPassword = "Changed#123" }));
		await Ok(client.PostAsync($"{Url}RequestResetPassword?email={email}", null));
		// The new password is sent as Again%23123 because a raw # would start the URL fragment.
		await Ok(client.PutAsync($"{Url}ResetPassword?email={email}&token={Uri.EscapeDataString(LastMail(email))}&newPassword=Again%23123", null));
		// ResetSession succeeding with the newest password shows the reset took effect.
		await Ok(client.PutAsJsonAsync(Auth + "ResetSession", new { email, password = "Again#123" }));
	}

	[Fact]
	public async Task ReSubmit_OnlyARejectedClient()
	{
		var email = await api.SignUpAsync();
		var form = () => Form(("Email", email), ("Password", Password), ("FullName", "New name"));
		// A Waiting client cannot resubmit; it goes through only after the status is set to
		// Rejected.
		await Expect(BadRequest, client.PostAsync(Auth + "ReSubmitNormalUser", form()));
		SetStatus(email, AccountStatus.Rejected);
		await Ok(client.PostAsync(Auth + "ReSubmitNormalUser", form()));
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, "New name"), (user.AccountStatus, user.FullName));
	}

	[Fact]
	public async Task UnexpectedError_Is500_AndReportedToTelegram()
	{
		// A null e-mail makes the log-in fail unexpectedly. That becomes a 500 response and a
		// Telegram report holding a curl copy of the request.
		var response = await client.PostAsJsonAsync(Auth + "LogInUser", new { email = (string?)null });
		Assert.Equal(InternalServerError, response.StatusCode);
		Assert.Contains("Internal Server Error", await response.Content.ReadAsStringAsync());
		Assert.Contains("Exception Info", TelegramLog());
		Assert.Contains("curl -X POST", TelegramLog());
	}
}
