using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class PermissionTests(Api api)
{
	private const string Url = "/api/DashboardEmployee/";

	private static async Task<Guid> AddRoleAsync(HttpClient admin, object flags)
	{
		var role = JsonSerializer.SerializeToNode(flags)!.AsObject();
		var name = Guid.NewGuid().ToString("N");
		role["name"] = name;
		await Api.Ok(admin.PostAsJsonAsync(Url + "AddRole", role));
		return (await Api.Data(admin.GetAsync($"{Url}GetAllRole?search={name}")))[0].GetProperty("id").GetGuid();
	}

	private static object Employee(Guid? id, string email, bool isActive, params Guid[] roleIds) =>
		new { id, email, password = id == null ? Api.Password : null, fullName = "Emp", phoneNumber = "1", isActive, roleIds };

	private static async Task<(Guid Id, string Email)> AddEmployeeAsync(HttpClient admin, params Guid[] roleIds)
	{
		var email = Api.NewEmail();
		await Api.Ok(admin.PostAsJsonAsync(Url + "Add", Employee(null, email, true, roleIds)));
		return ((await Api.Data(admin.GetAsync($"{Url}GetAllEmployee?search={email}")))[0].GetProperty("id").GetGuid(), email);
	}

	private Task<HttpStatusCode> SignIn(string email, string password = Api.Password, string reCaptcha = "ok") =>
		Api.Code(api.Client().GetAsync($"{Url}SignIn?email={email}&password={Uri.EscapeDataString(password)}&reCaptchaResponse={reCaptcha}"));

	[Fact]
	public async Task SignIn_ChecksReCaptchaCredentialsAndStaff()
	{
		var admin = await api.AdminAsync();
		Assert.Equal(HttpStatusCode.BadRequest, await SignIn((await api.LoggedInClientAsync()).Email));
		var (id, email) = await AddEmployeeAsync(admin);
		Assert.Equal(HttpStatusCode.BadRequest, await SignIn(email, reCaptcha: ""));
		Assert.Equal(HttpStatusCode.BadRequest, await SignIn(email, "Wrong#123"));
		Assert.DoesNotContain("sessionid", new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(await api.StaffTokenAsync(email)).Claims.Select(c => c.Type));
		await Api.Ok(admin.PutAsJsonAsync(Url + "Update", Employee(id, email, false)));
		Assert.Equal(HttpStatusCode.Forbidden, await SignIn(email));
	}

	[Fact]
	public async Task Employees_AddUpdateListExportRemove()
	{
		var admin = await api.AdminAsync();
		var roleId = await AddRoleAsync(admin, new { hasLog = true });
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.PostAsJsonAsync(Url + "Add", new { email = Api.NewEmail(), password = "weak" })));
		var (id, email) = await AddEmployeeAsync(admin, roleId);
		await Api.Ok(admin.PutAsJsonAsync(Url + "Update", new { id, email, password = "Other#123", fullName = "Renamed", isActive = true, roleIds = new[] { roleId } }));
		var employee = await Api.Data(admin.GetAsync($"{Url}GetEmployee?id={id}"));
		Assert.Equal(("Renamed", roleId), (employee.GetProperty("fullName").GetString(), employee.GetProperty("roles")[0].GetProperty("id").GetGuid()));
		Assert.Equal(HttpStatusCode.OK, await SignIn(email, "Other#123"));
		Assert.Single((await Api.Data(admin.GetAsync($"{Url}GetAllEmployee?roleIds={roleId}&isActive=true&employeeSort=Name&isAsc=true"))).EnumerateArray());
		Assert.Equal(Api.Xlsx, await Api.ContentType(admin.GetAsync($"{Url}ExportEmployeeToExcel?search={email}")));
		await Api.Ok(admin.DeleteAsync($"{Url}Remove?employeeId={id}"));
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"{Url}GetEmployee?id={id}")));
	}

	[Fact]
	public async Task Roles_AddUpdateChangeRemove_AndTheCallersOwnInfo()
	{
		var admin = await api.AdminAsync();
		var (first, second) = (await AddRoleAsync(admin, new { hasUser = true }), await AddRoleAsync(admin, new { hasPlan = true }));
		await Api.Ok(admin.PutAsJsonAsync($"{Url}UpdateRole?id={first}", new { name = "Logs", hasLog = true }));
		Assert.True((await Api.Data(admin.GetAsync($"{Url}GetRole?id={first}"))).GetProperty("hasLog").GetBoolean());
		var (id, email) = await AddEmployeeAsync(admin, first);
		await Api.Ok(admin.PutAsJsonAsync($"{Url}ChangeEmployeeRole?userId={id}", new[] { second }));
		var employee = api.Client(await api.StaffTokenAsync(email));
		Assert.Equal(second, (await Api.Data(employee.GetAsync(Url + "GetEmployeeRole"))).EnumerateArray().Single().GetProperty("id").GetGuid());
		Assert.Equal(email, (await Api.Data(employee.GetAsync(Url + "GetCurrentUserInfo"))).GetProperty("email").GetString());
		await Api.Ok(admin.DeleteAsync($"{Url}RemoveRole?id={second}"));
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"{Url}GetRole?id={second}")));
	}

	[Fact]
	public async Task EmployeeRules()
	{
		var admin = await api.AdminAsync();
		var (id, email) = await AddEmployeeAsync(admin, await AddRoleAsync(admin, new { hasCategory = true }), await AddRoleAsync(admin, new { hasUser = true }));
		var employee = api.Client(await api.StaffTokenAsync(email));
		await Api.Ok(employee.GetAsync("/api/DashboardCategory/GetAll"));
		await Api.Ok(employee.GetAsync("/api/DashboardUser/GetAllUsers"));
		await Api.Ok(employee.GetAsync("/api/DashboardNotification/GetUnReadCount"));
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(employee.GetAsync("/api/DashboardProduct/GetAll")));
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(employee.GetAsync("/api/WebsiteUser/GetCurrentNormalUser")));
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(admin.GetAsync("/api/WebsiteUser/GetCurrentNormalUser")));
		await Api.Ok(admin.GetAsync("/api/DashboardProduct/GetAll"));
		await Api.Ok(admin.PutAsJsonAsync(Url + "Update", Employee(id, email, false)));
		Assert.Equal(HttpStatusCode.Forbidden, await Api.Code(employee.GetAsync("/api/DashboardCategory/GetAll")));
	}
}
