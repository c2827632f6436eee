/*
 * Test fixture that hosts the real app in memory against a freshly recreated MariaDB database. It
 * gives tests HTTP clients, direct database access and shortcuts for creating clients, staff and
 * products. One instance is shared by every class in the api collection, and parallel runs are off
 * since all tests use the same database. Mail and Telegram output are read back from files under
 * STUB_DIR.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ObroVo_Models;
using ObroVo_SharedKernal.Helper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviVo.Tests;

/// <summary>
/// Classes marked Collection("api") receive the single Api instance created for this collection.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api>;

// The API on a fresh test database of the local MariaDB, with stubs/outside.py running beside it.
public class Api
{
	public const string Password = "Secret#123";
	private static readonly string StubDir = Environment.GetEnvironmentVariable("STUB_DIR") ?? "/tmp/selvivo-stubs";
	private readonly WebApplicationFactory<Program> factory;
	/// <summary>
	/// Holds the task rather than the token, so concurrent callers share one sign-up.
	/// </summary>
	private Task<string>? adminToken;

	public Api()
	{
		// Set before the factory is built so the app's configuration reads it; the double
		// underscore maps to ConnectionStrings:Default.
		Environment.SetEnvironmentVariable("ConnectionStrings__Default", "Server=localhost;Port=3306;Database=selvivo_test;User=selvivo;Password=selvivo");
		factory = new WebApplicationFactory<Program>();
		// The first Db call starts the app host. The database is then dropped and recreated, so
		// each run begins empty.
		Db(db => db.Database.EnsureDeleted());
		Db(db => db.Database.EnsureCreated());
	}

	public HttpClient Client(string? token = null)
	{
		var client = factory.CreateClient();
		// A given token is sent as a bearer header on every request from this client.
		if (token != null) client.DefaultRequestHeaders.Authorization = new("Bearer", token);
		return client;
	}

	public T Db<T>(Func<AppDbContext, T> action)
	{
		// A new scope per call gives a fresh context, disposed when the call returns, so entities
		// returned from it are no longer tracked.
		using var scope = factory.Services.CreateScope();
		return action(scope.ServiceProvider.GetRequiredService<AppDbContext>());
	}

	public static string NewEmail() => $"{Guid.NewGuid():N}@test.local";

	public static MultipartFormDataContent Form(params (string Key, string Value)[] fields)
	{
		var form = new MultipartFormDataContent();
		foreach (var (key, value) in fields) form.Add(new StringContent(value), key);
		return form;
	}

	// Signs a client up through the API and returns its e-mail.
	public async Task<string> SignUpAsync(UserRoleType type = UserRoleType.NormalUser)
	{
		var email = NewEmail();
		// Companies sign up with CompanyName and normal users with FullName. The route ends in the
		// enum name, for example SignUpCompany.
		var name = type == UserRoleType.Company ? "CompanyName" : "FullName";
		await Ok(Client().PostAsync($"/api/Authentication/SignUp{type}", Form(("Email", email), ("Password", Password), (name, "Client " + email), ("PhoneNumber", "555"))));
		return email;
	}

	// A confirmed client in the given status, logged in: its id, e-mail and token.
	public async Task<(Guid Id, string Email, string Token)> LoggedInClientAsync(AccountStatus status = AccountStatus.Accepted, UserRoleType type = UserRoleType.NormalUser)
	{
		var email = await SignUpAsync(type);
		// Confirms the e-mail and sets the status straight in the database, skipping the mail
		// flow, before logging in through the API.
		var id = Db(db =>
		{
			var user = db.Users.Single(u => u.Email == email);
			user.EmailConfirmed = true;
			user.AccountStatus = status;
			db.SaveChanges();
			return user.Id;
		});
		return (id, email, (await Json(await Client().PostAsJsonAsync("/api/Authentication/LogInUser", new { email, password = Password }))).GetProperty("token").GetString()!);
	}

	// The super admin's token; the first call signs it up.
	public Task<string> AdminTokenAsync() => adminToken ??= SignUpAdminAsync();

	private async Task<string> SignUpAdminAsync()
	{
		var email = NewEmail();
		await Ok(Client().PostAsJsonAsync("/api/Authentication/SignUpSuperAdmin", new { email, password = Password, fullName = "Admin" }));
		return await StaffTokenAsync(email);
	}

	public async Task<HttpClient> AdminAsync() => Client(await AdminTokenAsync());

	public Task<HttpResponseMessage> SignIn(string email, string password = Password, string reCaptcha = "ok") =>
		Client().PostAsync("/api/DashboardEmployee/SignIn", Form(("email", email), ("password", password), ("reCaptchaResponse", reCaptcha)));

	public async Task<string> StaffTokenAsync(string email) => (await Json(await SignIn(email))).GetProperty("token").GetString()!;

	// An .xlsx upload made by the app's own export helper.
	public static StreamContent Sheet<T>(IEnumerable<T> rows) => new(ExcelHelper.Export(rows, "Sheet").stream);

	public static async Task<JsonElement> Json(HttpResponseMessage response)
	{
		// Fails the test with the response body as its message when the status is not a success.
		Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
		return await response.Content.ReadFromJsonAsync<JsonElement>();
	}

	public static async Task Ok(Task<HttpResponseMessage> call)
	{
		var response = await call;
		Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
	}

	public static async Task Expect(HttpStatusCode code, Task<HttpResponseMessage> call) => Assert.Equal(code, (await call).StatusCode);

	public static async Task ExpectXlsx(HttpClient client, string url) =>
		Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", (await client.GetAsync(url)).Content.Headers.ContentType?.MediaType);

	// A product of a new category, with codes in a batch expiring in the given days.
	public async Task<Guid> ProductAsync(double price, int days = 30, params string[] codes)
	{
		var admin = await AdminAsync();
		var name = Guid.NewGuid().ToString("N");
		await Ok(admin.PostAsync("/api/DashboardCategory/Add", Form(("Name", name))));
		var categoryId = (await Data(admin, $"/api/DashboardCategory/GetAll?search={name}"))[0].GetProperty("id").GetString()!;
		await Ok(admin.PostAsync("/api/DashboardProduct/Add", Form(("Name", name), ("Price", price.ToString()), ("CategoryId", categoryId))));
		var id = await FirstId(admin, $"/api/DashboardProduct/GetAll?search={name}");
		// Codes are uploaded only when given. They expire that many days after today's UTC
		// midnight, sent in round-trip format.
		if (codes.Length > 0) await Ok(admin.PostAsync("/api/DashboardProduct/AddItemsByProductId", Codes(("productId", id.ToString()), ("expireDate", DateTime.UtcNow.Date.AddDays(days).ToString("o")), codes)));
		return id;
	}

	public static MultipartFormDataContent Codes((string, string) key, (string, string) date, params string[] codes)
	{
		var form = Form(key, date);
		// The sheet has one column, Code, taken from the anonymous type's property.
		form.Add(Sheet(codes.Select(code => new { Code = code })), "items", "codes.xlsx");
		return form;
	}

	public static Guid Id(JsonElement item) => item.GetProperty("id").GetGuid();

	public static async Task<Guid> FirstId(HttpClient client, string url) => Id((await Data(client, url))[0]);

	public static Task<JsonElement> Data(HttpClient client, string url) => Data(client.GetAsync(url));

	public static async Task<JsonElement> Data(Task<HttpResponseMessage> call) => (await Json(await call)).GetProperty("data");

	// The body of the newest mail the SMTP stand-in received for this address.
	public static string LastMail(string to) =>
		Directory.GetFiles(Path.Combine(StubDir, "mail")).Order().Select(File.ReadAllText)
			.Last(text => text.StartsWith($"To: {to}\n")).Split("\n\n", 2)[1].Trim();

	public static string TelegramLog() => File.ReadAllText(Path.Combine(StubDir, "telegram.log"));
}
