/*
 * Checks the dashboard user lists, the waiting boards and the account status actions. The lists
 * filter by type, status and search. The actions activate, reject, re-submit and deactivate an
 * account, and each is followed by what the affected user's token can reach. A public statistics
 * count is also compared with the database.
 */
namespace SelviVo.Tests;

[Collection("api")]
public class UserTests(Api api)
{
	private const string Url = "/api/DashboardUser/", Board = "/api/DashboardWaitingBoard/";

	[Fact]
	public async Task ListsBoardsAndExports_FilterByTypeStatusAndSearch()
	{
		var admin = await api.AdminAsync();
		// The list time floor is one second before now, in round-trip format and escaped for the
		// query string. Every list call adds it, so results are limited to users created from then
		// on.
		var from = Uri.EscapeDataString(DateTime.UtcNow.AddSeconds(-1).ToString("o"));
		var (waiting, waitingEmail, _) = await api.LoggedInClientAsync(AccountStatus.Waiting, UserRoleType.Company);
		var (accepted, _, _) = await api.LoggedInClientAsync(AccountStatus.Accepted, UserRoleType.Company);
		await api.LoggedInClientAsync(AccountStatus.Rejected, UserRoleType.Company);
		async Task<Guid[]> Ids(string url) => (await Data(admin, url + "&from=" + from)).EnumerateArray().Select(u => Id(u)).ToArray();

		// Rejected is filtered out. With the CreationDate sort, accepted, created second, comes
		// before waiting.
		Assert.Equal([accepted, waiting], await Ids(Url + "GetAllCompanies?accountStatuses=Waiting&accountStatuses=Accepted&companySort=CreationDate"));
		// Every account made here is a company, so the normal user lists come back empty.
		Assert.Empty(await Ids(Url + "GetAllNormalUsers?accountStatuses=Waiting"));
		// Only the waiting company is on the company waiting board.
		Assert.Equal([waiting], await Ids(Board + "GetGetCompanyWaitingBoard?isAsc=true"));
		Assert.Empty(await Ids(Board + "GetNormalUserWaitingBoard?search=x"));
		Assert.Equal([waiting], await Ids($"{Url}GetAllUsers?serach={waitingEmail}"));
		await ExpectXlsx(admin, Url + "ExportCompaniesToExcel?accountStatues=Waiting");
		await ExpectXlsx(admin, Url + "ExportNormalUsersToExcel");
	}

	[Fact]
	public async Task ActiveRejectDeActive_AndOwnProfile()
	{
		var admin = await api.AdminAsync();
		var (id, email, token) = await api.LoggedInClientAsync(AccountStatus.Waiting, UserRoleType.Company);
		var client = api.Client(token);
		// A waiting company cannot reach its own profile until ActiveUser is called.
		await Expect(Forbidden, client.GetAsync("/api/WebsiteUser/GetCurrentCompany"));
		await Ok(admin.PutAsync($"{Url}ActiveUser?Id={id}", null));
		Assert.Equal(email, (await Data(client, "/api/WebsiteUser/GetCurrentCompany")).GetProperty("email").GetString());

		// Rejection uses DELETE with a message. The board then shows that reason and the Rejected
		// status as its integer value.
		await Ok(admin.DeleteAsync($"{Url}RejectUser?Id={id}&Message=Blurred"));
		var company = await Data(admin, $"{Board}GetCompany?Id={id}");
		Assert.Equal(("Blurred", (int)AccountStatus.Rejected), (company.GetProperty("rejectReason").GetString(), company.GetProperty("accountStatus").GetInt32()));
		// Re-submitting without a token, using the same email and password, returns the company to
		// Waiting.
		await Ok(api.Client().PostAsync("/api/Authentication/ReSubmitCompany", Form(("Email", email), ("Password", Password), ("CompanyName", "C"))));
		Assert.Equal((int)AccountStatus.Waiting, (await Data(admin, $"{Url}GetCompany?Id={id}")).GetProperty("accountStatus").GetInt32());

		var (userId, _, userToken) = await api.LoggedInClientAsync();
		Assert.Equal(0, (await Data(api.Client(userToken), "/api/WebsiteUser/GetCurrentNormalUser")).GetProperty("balance").GetDouble());
		// GetNormalUser answers 404 for a company id, while the board's GetNormalUser finds the
		// real normal user.
		await Expect(NotFound, admin.GetAsync($"{Url}GetNormalUser?Id={id}"));
		await Ok(admin.GetAsync($"{Board}GetNormalUser?Id={userId}"));
		// Deactivation makes the user's existing token get 403.
		await Ok(admin.PutAsync($"{Url}DeActiveUser?id={userId}", null));
		await Expect(Forbidden, api.Client(userToken).GetAsync("/api/WebsiteUser/GetCurrentNormalUser"));
	}

	[Fact]
	public async Task GetStatistics_CountsFromTheDatabase()
	{
		// A waiting normal user is created first. The public statistics count must equal the
		// database count of every NormalUser row, whatever its status.
		await api.LoggedInClientAsync(AccountStatus.Waiting);
		var statistics = await Data(api.Client(), "/api/DashboardSettings/GetStatistics");
		Assert.Equal(api.Db(db => db.Users.Count(u => u.UserType == UserRoleType.NormalUser)), statistics.GetProperty("normalUsersCount").GetInt32());
	}
}
