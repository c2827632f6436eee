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

	private static string? Claim(string token, string type) => new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == type)?.Value;

	private Task<HttpResponseMessage> LogIn(string email, string password = Api.Password) => client.PostAsJsonAsync("/api/Authentication/LogInUser", new { email, password });

	private void SetStatus(string email, AccountStatus status) => api.Db(db => { db.Users.Single(u => u.Email == email).AccountStatus = status; return db.SaveChanges(); });

	[Fact]
	public async Task SignUpSuperAdmin_OnlyOnce()
	{
		await api.AdminTokenAsync();
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(client.PostAsJsonAsync("/api/Authentication/SignUpSuperAdmin", new { email = Api.NewEmail(), password = Api.Password })));
	}

	[Fact]
	public async Task SignUp_SavesDocumentAndWaits_RefusesWeakPasswordAndTakenEmail()
	{
		var email = Api.NewEmail();
		var form = Api.Form(("Email", email), ("Password", Api.Password), ("FullName", "Nora"));
		form.Add(new ByteArrayContent([1, 2, 3]), "Document", "id.pdf");
		await Api.Ok(client.PostAsync("/api/Authentication/SignUpNormalUser", form));
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, UserRoleType.NormalUser), (user.AccountStatus, user.UserType));
		Assert.Equal([1, 2, 3], await client.GetByteArrayAsync(user.Document));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(client.PostAsync("/api/Authentication/SignUpCompany", Api.Form(("Email", Api.NewEmail()), ("Password", "abc")))));
		Assert.Contains("DuplicateEmail", await (await client.PostAsync("/api/Authentication/SignUpCompany", Api.Form(("Email", email), ("Password", Api.Password)))).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task ConfirmEmail_WithTheMailedToken()
	{
		var email = await api.SignUpAsync();
		await Api.Ok(client.PostAsync($"/api/WebsiteUser/RequestConfirmEmail?email={email}", null));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(client.PutAsync($"/api/WebsiteUser/ConfirmEmail?email={email}&token=wrong", null)));
		await Api.Ok(client.PutAsync($"/api/WebsiteUser/ConfirmEmail?email={email}&token={Uri.EscapeDataString(Api.LastMail(email))}", null));
		Assert.Equal(HttpStatusCode.OK, await Api.Code(LogIn(email)));
	}

	[Fact]
	public async Task LogInUser_Rules_ResetSession_LogOut()
	{
		var email = await api.SignUpAsync();
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(LogIn(Api.NewEmail())));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(LogIn(email, "Wrong#123")));
		Assert.Equal(HttpStatusCode.UnprocessableEntity, await Api.Code(LogIn(email)));
		api.Db(db => { db.Users.Single(u => u.Email == email).EmailConfirmed = true; return db.SaveChanges(); });
		var user = await Api.Json(await LogIn(email));
		Assert.Equal((int)AccountStatus.Waiting, user.GetProperty("accountStatus").GetInt32());
		Assert.NotNull(Claim(user.GetProperty("token").GetString()!, "sessionid"));
		Assert.Equal(HttpStatusCode.PreconditionFailed, await Api.Code(LogIn(email)));

		await Api.Ok(client.PutAsJsonAsync("/api/Authentication/ResetSession", new { email, password = Api.Password }));
		SetStatus(email, AccountStatus.Accepted);
		var token = (await Api.Json(await LogIn(email))).GetProperty("token").GetString();
		await Api.Ok(api.Client(token).GetAsync("/api/WebsiteUser/GetCurrentNormalUser"));
		await Api.Ok(api.Client(token).PostAsync("/api/Authentication/LogOutUser", null));
		Assert.Contains("session has ended", await (await api.Client(token).GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task RefreshToken_KeepsUserAndSession()
	{
		var (id, _, token) = await api.LoggedInClientAsync();
		var newToken = await (await client.PostAsync($"/api/WebsiteUser/RefreshToken?OldToken={token}", null)).Content.ReadAsStringAsync();
		Assert.Equal(Claim(token, "sessionid"), Claim(newToken, "sessionid"));
		Assert.Equal(id, (await Api.Data(api.Client(newToken).GetAsync("/api/WebsiteUser/GetCurrentNormalUser"))).GetProperty("id").GetGuid());
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(client.PostAsync("/api/DashboardUser/RefreshToken?OldToken=bad", null)));
	}

	[Fact]
	public async Task ChangePassword_ThenResetPasswordByMail()
	{
		var (_, email, token) = await api.LoggedInClientAsync();
		await Api.Ok(api.Client(token).PostAsJsonAsync("/api/WebsiteUser/ChangePassword", new { oldPassword = Api.Password, newPassword = "Changed#123" }));
		await Api.Ok(client.PostAsync($"/api/WebsiteUser/RequestResetPassword?email={email}", null));
		await Api.Ok(client.PutAsync($"/api/WebsiteUser/ResetPassword?email={email}&token={Uri.EscapeDataString(Api.LastMail(email))}&newPassword=Again%23123", null));
		await Api.Ok(client.PutAsJsonAsync("/api/Authentication/ResetSession", new { email, password = "Again#123" }));
	}

	[Fact]
	public async Task ReSubmit_OnlyARejectedClient()
	{
		var email = await api.SignUpAsync();
		var form = () => Api.Form(("Email", email), ("Password", Api.Password), ("FullName", "New name"));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(client.PostAsync("/api/Authentication/ReSubmitNormalUser", form())));
		SetStatus(email, AccountStatus.Rejected);
		await Api.Ok(client.PostAsync("/api/Authentication/ReSubmitNormalUser", form()));
		var user = api.Db(db => db.Users.Single(u => u.Email == email));
		Assert.Equal((AccountStatus.Waiting, "New name"), (user.AccountStatus, user.FullName));
	}

	[Fact]
	public async Task UnexpectedError_Is500_AndReportedToTelegram()
	{
		var response = await client.PostAsJsonAsync("/api/Authentication/LogInUser", new { email = (string?)null });
		Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
		Assert.Contains("Internal Server Error", await response.Content.ReadAsStringAsync());
		Assert.Contains("Exception Info", Api.TelegramLog());
		Assert.Contains("curl -X POST", Api.TelegramLog());
	}
}
