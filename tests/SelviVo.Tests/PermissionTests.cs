using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ObroVo_SharedKernal.Enum;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class PermissionTests(Api api)
{
	private async Task<Guid> AddRoleAsync(HttpClient admin, object flags)
	{
		var name = Guid.NewGuid().ToString("N");
		var role = JsonSerializer.SerializeToNode(flags)!.AsObject();
		role["name"] = name;
		(await admin.PostAsJsonAsync("/api/DashboardEmployee/AddRole", role)).EnsureSuccessStatusCode();
		return (await Api.Data(await admin.GetAsync($"/api/DashboardEmployee/GetAllRole?search={name}")))[0].GetProperty("id").GetGuid();
	}

	private async Task<(Guid Id, string Email)> AddEmployeeAsync(HttpClient admin, params Guid[] roleIds)
	{
		var email = Api.NewEmail();
		(await admin.PostAsJsonAsync("/api/DashboardEmployee/Add", new { email, password = Api.Password, fullName = "Emp", phoneNumber = "1", isActive = true, roleIds }))
			.EnsureSuccessStatusCode();
		var found = await Api.Data(await admin.GetAsync($"/api/DashboardEmployee/GetAllEmployee?search={email}"));
		return (found[0].GetProperty("id").GetGuid(), email);
	}

	[Fact]
	public async Task SignIn_ChecksReCaptchaCredentialsAndStaff()
	{
		await api.AdminTokenAsync();
		var (_, email, _) = await api.LoggedInClientAsync();
		var client = api.Client();
		Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/DashboardEmployee/SignIn?email={email}&password={Uri.EscapeDataString(Api.Password)}&reCaptchaResponse=ok")).StatusCode);
		var admin = await api.AdminAsync();
		var (id, employee) = await AddEmployeeAsync(admin);
		Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/DashboardEmployee/SignIn?email={employee}&password={Uri.EscapeDataString(Api.Password)}&reCaptchaResponse=")).StatusCode);
		Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/DashboardEmployee/SignIn?email={employee}&password=Wrong%23123&reCaptchaResponse=ok")).StatusCode);
		var token = await api.StaffTokenAsync(employee);
		Assert.DoesNotContain("sessionid", new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Select(c => c.Type));

		(await admin.PutAsJsonAsync("/api/DashboardEmployee/Update", new { id, email = employee, fullName = "Emp", phoneNumber = "1", isActive = false, roleIds = Array.Empty<Guid>() }))
			.EnsureSuccessStatusCode();
		Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/api/DashboardEmployee/SignIn?email={employee}&password={Uri.EscapeDataString(Api.Password)}&reCaptchaResponse=ok")).StatusCode);
	}

	[Fact]
	public async Task Employees_AddUpdateListExportRemove()
	{
		var admin = await api.AdminAsync();
		var roleId = await AddRoleAsync(admin, new { hasLog = true });
		Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/DashboardEmployee/Add", new { email = Api.NewEmail(), password = "weak", fullName = "E" })).StatusCode);
		var (id, email) = await AddEmployeeAsync(admin, roleId);
		(await admin.PutAsJsonAsync("/api/DashboardEmployee/Update", new { id, email, password = "Other#123", fullName = "Renamed", phoneNumber = "2", isActive = true, roleIds = new[] { roleId } }))
			.EnsureSuccessStatusCode();
		var employee = (await Api.Data(await admin.GetAsync($"/api/DashboardEmployee/GetEmployee?id={id}")));
		Assert.Equal(("Renamed", roleId), (employee.GetProperty("fullName").GetString(), employee.GetProperty("roles")[0].GetProperty("id").GetGuid()));
		var byRole = await Api.Data(await admin.GetAsync($"/api/DashboardEmployee/GetAllEmployee?roleIds={roleId}&isActive=true&employeeSort=Name&isAsc=true"));
		Assert.Single(byRole.EnumerateArray());
		var export = await admin.GetAsync($"/api/DashboardEmployee/ExportEmployeeToExcel?search={email}");
		Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", export.Content.Headers.ContentType!.MediaType);
		(await admin.DeleteAsync($"/api/DashboardEmployee/Remove?employeeId={id}")).EnsureSuccessStatusCode();
		Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/DashboardEmployee/GetEmployee?id={id}")).StatusCode);
	}

	[Fact]
	public async Task Roles_AddUpdateChangeRemove_AndTheCallersOwnInfo()
	{
		var admin = await api.AdminAsync();
		var first = await AddRoleAsync(admin, new { hasUser = true });
		var second = await AddRoleAsync(admin, new { hasPlan = true });
		(await admin.PutAsJsonAsync($"/api/DashboardEmployee/UpdateRole?id={first}", new { name = "Users and logs", hasUser = true, hasLog = true })).EnsureSuccessStatusCode();
		var role = (await Api.Data(await admin.GetAsync($"/api/DashboardEmployee/GetRole?id={first}")));
		Assert.True(role.GetProperty("hasLog").GetBoolean());

		var (id, email) = await AddEmployeeAsync(admin, first);
		(await admin.PutAsJsonAsync($"/api/DashboardEmployee/ChangeEmployeeRole?userId={id}", new[] { second })).EnsureSuccessStatusCode();
		var employee = api.Client(await api.StaffTokenAsync(email));
		var roles = (await Api.Data(await employee.GetAsync("/api/DashboardEmployee/GetEmployeeRole")));
		Assert.Equal(second, roles.EnumerateArray().Single().GetProperty("id").GetGuid());
		var info = (await Api.Data(await employee.GetAsync("/api/DashboardEmployee/GetCurrentUserInfo")));
		Assert.Equal(email, info.GetProperty("email").GetString());

		(await admin.DeleteAsync($"/api/DashboardEmployee/RemoveRole?id={second}")).EnsureSuccessStatusCode();
		Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/DashboardEmployee/GetRole?id={second}")).StatusCode);
	}

	[Fact]
	public async Task EmployeeRules()
	{
		var admin = await api.AdminAsync();
		var (id, email) = await AddEmployeeAsync(admin, await AddRoleAsync(admin, new { hasCategory = true }), await AddRoleAsync(admin, new { hasUser = true }));
		var employee = api.Client(await api.StaffTokenAsync(email));
		Assert.Equal(HttpStatusCode.OK, (await employee.GetAsync("/api/DashboardCategory/GetAll")).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await employee.GetAsync("/api/DashboardUser/GetAllUsers")).StatusCode);
		Assert.Equal(HttpStatusCode.Forbidden, (await employee.GetAsync("/api/DashboardProduct/GetAll")).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await employee.GetAsync("/api/DashboardNotification/GetUnReadCount")).StatusCode);
		Assert.Equal(HttpStatusCode.Forbidden, (await employee.GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("/api/WebsiteUser/GetCurrentNormalUser")).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/api/DashboardProduct/GetAll")).StatusCode);

		(await admin.PutAsJsonAsync("/api/DashboardEmployee/Update", new { id, email, fullName = "Emp", phoneNumber = "1", isActive = false, roleIds = Array.Empty<Guid>() }))
			.EnsureSuccessStatusCode();
		Assert.Equal(HttpStatusCode.Forbidden, (await employee.GetAsync("/api/DashboardCategory/GetAll")).StatusCode);
	}
}
