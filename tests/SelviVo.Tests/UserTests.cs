using System.Net;
using ObroVo_SharedKernal.Enum;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class UserTests(Api api)
{
	[Fact]
	public async Task ListsBoardsAndExports_FilterByTypeStatusAndSearch()
	{
		var admin = await api.AdminAsync();
		var from = Uri.EscapeDataString(DateTime.UtcNow.AddSeconds(-1).ToString("o"));
		var (waiting, waitingEmail, _) = await api.LoggedInClientAsync(AccountStatus.Waiting, UserRoleType.Company);
		var (accepted, _, _) = await api.LoggedInClientAsync(AccountStatus.Accepted, UserRoleType.Company);
		await api.LoggedInClientAsync(AccountStatus.Rejected, UserRoleType.Company);
		async Task<Guid[]> Ids(string url) => (await Api.Data(admin.GetAsync(url + "&from=" + from))).EnumerateArray().Select(u => u.GetProperty("id").GetGuid()).ToArray();

		Assert.Equal([accepted, waiting], await Ids("/api/DashboardUser/GetAllCompanies?accountStatuses=Waiting&accountStatuses=Accepted&companySort=CreationDate"));
		Assert.Empty(await Ids("/api/DashboardUser/GetAllNormalUsers?accountStatuses=Waiting"));
		Assert.Equal([waiting], await Ids("/api/DashboardWaitingBoard/GetGetCompanyWaitingBoard?isAsc=true"));
		Assert.Empty(await Ids("/api/DashboardWaitingBoard/GetNormalUserWaitingBoard?search=x"));
		Assert.Equal([waiting], await Ids($"/api/DashboardUser/GetAllUsers?serach={waitingEmail}"));
		Assert.Equal(Api.Xlsx, await Api.ContentType(admin.GetAsync("/api/DashboardUser/ExportCompaniesToExcel?accountStatues=Waiting")));
		Assert.Equal(Api.Xlsx, await Api.ContentType(admin.GetAsync("/api/DashboardUser/ExportNormalUsersToExcel")));
	}

	[Fact]
	public async Task ActiveRejectDeActive_AndOwnProfile()
	{
		var admin = await api.AdminAsync();
		var (id, email, token) = await api.LoggedInClientAsync(AccountStatus.Waiting, UserRoleType.Company);
		var client = api.Client(token);
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(client.GetAsync("/api/WebsiteUser/GetCurrentCompany")));
		await Api.Ok(admin.PutAsync($"/api/DashboardUser/ActiveUser?Id={id}", null));
		Assert.Equal(email, (await Api.Data(client.GetAsync("/api/WebsiteUser/GetCurrentCompany"))).GetProperty("email").GetString());

		await Api.Ok(admin.DeleteAsync($"/api/DashboardUser/RejectUser?Id={id}&Message=Blurred"));
		var company = await Api.Data(admin.GetAsync($"/api/DashboardWaitingBoard/GetCompany?Id={id}"));
		Assert.Equal(("Blurred", (int)AccountStatus.Rejected), (company.GetProperty("rejectReason").GetString(), company.GetProperty("accountStatus").GetInt32()));
		await Api.Ok(api.Client().PostAsync("/api/Authentication/ReSubmitCompany", Api.Form(("Email", email), ("Password", Api.Password), ("CompanyName", "C"))));
		Assert.Equal((int)AccountStatus.Waiting, (await Api.Data(admin.GetAsync($"/api/DashboardUser/GetCompany?Id={id}"))).GetProperty("accountStatus").GetInt32());

		var (userId, _, userToken) = await api.LoggedInClientAsync();
		Assert.Equal(0, (await Api.Data(api.Client(userToken).GetAsync("/api/WebsiteUser/GetCurrentNormalUser"))).GetProperty("balance").GetDouble());
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"/api/DashboardUser/GetNormalUser?Id={id}")));
		await Api.Ok(admin.GetAsync($"/api/DashboardWaitingBoard/GetNormalUser?Id={userId}"));
		await Api.Ok(admin.PutAsync($"/api/DashboardUser/DeActiveUser?id={userId}", null));
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(api.Client(userToken).GetAsync("/api/WebsiteUser/GetCurrentNormalUser")));
	}

	[Fact]
	public async Task GetStatistics_CountsFromTheDatabase()
	{
		await api.LoggedInClientAsync(AccountStatus.Waiting);
		var statistics = await Api.Data(api.Client().GetAsync("/api/DashboardSettings/GetStatistics"));
		Assert.Equal(api.Db(db => db.Users.Count(u => u.UserType == UserRoleType.NormalUser)), statistics.GetProperty("normalUsersCount").GetInt32());
	}
}
