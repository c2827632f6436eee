using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using ObroVo_SharedKernal.Enum;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class AuthenticationTests(Api api)
{
	private readonly HttpClient client = api.Client();

	[Fact]
	public async Task SignUpSuperAdmin_OnlyOnce()
	{
		await api.AdminTokenAsync();
		var second = await client.PostAsJsonAsync("/api/Authentication/SignUpSuperAdmin", new { email = Api.NewEmail(), password = Api.Password, fullName = "B" });
		Assert.Equal(HttpStatusCode.BadRequest, second.StatusCode);
	}

	[Fact]
	public async Task SignUpNormalUser_SavesDocumentAndWaits_RefusesWeakPasswordAndTakenEmail()
	{
		var email = Api.NewEmail();
		var form = Api.Form(("Email", email), ("Password", Api.Password), ("FullName", "Nora"), ("PhoneNumber", "1"));
		form.Add(new ByteArrayContent([1, 2, 3]), "Document", "id.pdf");
		Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/Authentication/SignUpNormalUser", form)).StatusCode);
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, UserRoleType.NormalUser), (user.AccountStatus, user.UserType));
		Assert.Equal([1, 2, 3], await client.GetByteArrayAsync(user.Document));

		var weak = await client.PostAsync("/api/Authentication/SignUpNormalUser", Api.Form(("Email", Api.NewEmail()), ("Password", "abc"), ("FullName", "N")));
		Assert.Equal(HttpStatusCode.BadRequest, weak.StatusCode);
		var taken = await client.PostAsync("/api/Authentication/SignUpNormalUser", Api.Form(("Email", email), ("Password", Api.Password), ("FullName", "N")));
		Assert.Contains("DuplicateEmail", await taken.Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task SignUpCompany_IsAWaitingCompany()
	{
		var email = await api.SignUpAsync(UserRoleType.Company);
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, UserRoleType.Company), (user.AccountStatus, user.UserType));
	}

	[Fact]
	public async Task ConfirmEmail_WithTheMailedToken()
	{
		var email = await api.SignUpAsync();
		(await client.PostAsync($"/api/WebsiteUser/RequestConfirmEmail?email={email}", null)).EnsureSuccessStatusCode();
		var token = Uri.EscapeDataString(Api.LastMail(email));
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync($"/api/WebsiteUser/ConfirmEmail?email={email}&token=wrong", null)).StatusCode);
		(await client.PutAsync($"/api/WebsiteUser/ConfirmEmail?email={email}&token={token}", null)).EnsureSuccessStatusCode();
		Assert.True(api.Db(db => db.Users.Single(u => u.Email == email).EmailConfirmed));
	}

	[Fact]
	public async Task LogInUser_Rules_ResetSession_LogOut()
	{
		var email = await api.SignUpAsync();
		async Task<HttpResponseMessage> LogIn(string mail, string password) =>
			await client.PostAsJsonAsync("/api/Authentication/LogInUser", new { email = mail, password });
		Assert.Equal(HttpStatusCode.BadRequest, (await LogIn(Api.NewEmail(), Api.Password)).StatusCode);
		Assert.Equal(HttpStatusCode.BadRequest, (await LogIn(email, "Wrong#123")).StatusCode);
		Assert.Equal(HttpStatusCode.UnprocessableEntity, (await LogIn(email, Api.Password)).StatusCode);

		api.Db(db => { db.Users.Single(u => u.Email == email).EmailConfirmed = true; return db.SaveChanges(); });
		var user = await Api.Json(await LogIn(email, Api.Password));
		Assert.Equal((int)AccountStatus.Waiting, user.GetProperty("accountStatus").GetInt32());
		Assert.Contains(new JwtSecurityTokenHandler().ReadJwtToken(user.GetProperty("token").GetString()).Claims, c => c.Type == "sessionid");
		Assert.Equal(HttpStatusCode.PreconditionFailed, (await LogIn(email, Api.Password)).StatusCode);

		(await client.PutAsJsonAsync("/api/Authentication/ResetSession", new { email, password = Api.Password })).EnsureSuccessStatusCode();
		api.Db(db => { db.Users.Single(u => u.Email == email).AccountStatus = AccountStatus.Accepted; return db.SaveChanges(); });
		var token = (await Api.Json(await LogIn(email, Api.Password))).GetProperty("token").GetString();
		Assert.Equal(HttpStatusCode.OK, (await api.Client(token).GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		(await api.Client(token).PostAsync("/api/Authentication/LogOutUser", null)).EnsureSuccessStatusCode();
		var ended = await api.Client(token).GetAsync("/api/WebsiteUser/GetCurrentNormalUser");
		Assert.Equal(HttpStatusCode.Forbidden, ended.StatusCode);
		Assert.Contains("session has ended", await ended.Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task RefreshToken_KeepsUserAndSession()
	{
		var (_, _, token) = await api.LoggedInClientAsync();
		var newToken = await (await client.PostAsync($"/api/WebsiteUser/RefreshToken?OldToken={token}", null)).Content.ReadAsStringAsync();
		var claims = new JwtSecurityTokenHandler().ReadJwtToken(newToken).Claims.Select(c => (c.Type, c.Value)).Order();
		Assert.Equal(new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Where(c => c.Type is not ("exp" or "nbf" or "iat")).Select(c => (c.Type, c.Value)).Order(),
			claims.Where(c => c.Type is not ("exp" or "nbf" or "iat")));
		Assert.Equal(HttpStatusCode.OK, (await api.Client(newToken).GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/DashboardUser/RefreshToken?OldToken=bad", null)).StatusCode);
	}

	[Fact]
	public async Task ChangePassword_ThenResetPasswordByMail()
	{
		var (_, email, token) = await api.LoggedInClientAsync();
		(await api.Client(token).PostAsJsonAsync("/api/WebsiteUser/ChangePassword", new { oldPassword = Api.Password, newPassword = "Changed#123" })).EnsureSuccessStatusCode();
		(await client.PostAsync($"/api/WebsiteUser/RequestResetPassword?email={email}", null)).EnsureSuccessStatusCode();
		var reset = Uri.EscapeDataString(Api.LastMail(email));
		(await client.PutAsync($"/api/WebsiteUser/ResetPassword?email={email}&token={reset}&newPassword=Again%23123", null)).EnsureSuccessStatusCode();
		(await client.PutAsJsonAsync("/api/Authentication/ResetSession", new { email, password = "Again#123" })).EnsureSuccessStatusCode();
	}

	[Fact]
	public async Task ReSubmit_OnlyARejectedClient()
	{
		var email = await api.SignUpAsync(UserRoleType.Company);
		var form = () => Api.Form(("Email", email), ("Password", Api.Password), ("CompanyName", "New name"), ("PhoneNumber", "2"));
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/Authentication/ReSubmitCompany", form())).StatusCode);
		api.Db(db => { db.Users.Single(u => u.Email == email).AccountStatus = AccountStatus.Rejected; return db.SaveChanges(); });
		(await client.PostAsync("/api/Authentication/ReSubmitCompany", form())).EnsureSuccessStatusCode();
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, "New name"), (user.AccountStatus, user.CompanyName));
	}

	[Fact]
	public async Task UnexpectedError_Is500_AndReportedToTelegram()
	{
		var response = await client.PostAsJsonAsync("/api/Authentication/LogInUser", new { email = (string?)null, password = "x" });
		Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
		Assert.Contains("Internal Server Error", await response.Content.ReadAsStringAsync());
		Assert.Contains("Exception Info", Api.TelegramLog());
		Assert.Contains("curl -X POST", Api.TelegramLog());
	}
}
