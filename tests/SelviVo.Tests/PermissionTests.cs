/*
 * Exercises staff accounts and roles through the dashboard employee endpoints. AddRoleAsync
 * serializes an anonymous object of permission flags to a JSON object, adds a unique name, posts
 * it, and looks the new id up by that name. Employee builds the add and update payload.
 * AddEmployeeAsync joins these, using a fresh email as both the login and the search key. The
 * tests then check sign-in rules, employee and role upkeep, and that a staff token reaches only
 * the endpoints its roles' flags open, and none once the employee is deactivated.
 */
using System.Text.Json;

namespace SelviVo.Tests;

[Collection("api")]
public class PermissionTests(Api api)
{
	private const string Url = "/api/DashboardEmployee/";

	/// <summary>
	/// Only the flags the caller names are sent, because the anonymous type's properties become the
	/// JSON fields.
	/// </summary>
	private static async Task<Guid> AddRoleAsync(HttpClient admin, object flags)
	{
		var role = JsonSerializer.SerializeToNode(flags)!.AsObject();
		var name = Guid.NewGuid().ToString("N");
		role["name"] = name;
		await Ok(admin.PostAsJsonAsync(Url + "AddRole", role));
		return await FirstId(admin, $"{Url}GetAllRole?search={name}");
	}

	private static object Employee(Guid? id, string email, bool isActive, params Guid[] roleIds) =>
		new { id, email, password = id == null ? Password : null, fullName = "Emp", phoneNumber = "1", isActive, roleIds };

	private static async Task<(Guid Id, string Email)> AddEmployeeAsync(HttpClient admin, params Guid[] roleIds)
	{
		var email = NewEmail();
		await Ok(admin.PostAsJsonAsync(Url + "Add", Employee(null, email, true, roleIds)));
		return (await FirstId(admin, $"{Url}GetAllEmployee?search={email}"), email);
	}

	[Fact]
	public async Task SignIn_ChecksReCaptchaCredentialsAndStaff()
	{
		var admin = await api.AdminAsync();
		// A website client's email is refused at staff sign-in with 400.
		await Expect(BadRequest, api.SignIn((await api.LoggedInClientAsync()).Email));
		var (id, email) = await AddEmployeeAsync(admin);
		// An empty reCaptcha and a wrong password each give 400. A deactivated employee with
		// correct details gets 403. A GET to SignIn gets 405.
		await Expect(BadRequest, api.SignIn(email, reCaptcha: ""));
		await Expect(BadRequest, api.SignIn(email, "Wrong#123"));
		await Ok(admin.PutAsJsonAsync(Url + "Update", Employee(id, email, false)));
		await Expect(Forbidden, api.SignIn(email));
		await Expect(MethodNotAllowed, api.Client().GetAsync($"{Url}SignIn?email={email}&password=x&reCaptchaResponse=ok"));
	}

	[Fact]
	public async Task Employees_AddUpdateListExportRemove()
	{
		var admin = await api.AdminAsync();
		var roleId = await AddRoleAsync(admin, new { hasLog = true });
		// An add with a weak password and no other fields is refused.
		await Expect(BadRequest, admin.PostAsJsonAsync(Url + "Add", new { email = NewEmail(), password = "weak" }));
		var (id, email) = await AddEmployeeAsync(admin, roleId);
		// The update changes the password, and the following sign-in succeeds with the new one.
		await Ok(admin.PutAsJsonAsync(Url + "Update", new { id, email, password = "Other#123", fullName = "Renamed", isActive = true, roleIds = new[] { roleId } }));
		var employee = await Data(admin, $"{Url}GetEmployee?id={id}");
		Assert.Equal(("Renamed", roleId), (employee.GetProperty("fullName").GetString(), employee.GetProperty("roles")[0].GetProperty("id").GetGuid()));
		await Expect(OK, api.SignIn(email, "Other#123"));
		// Exactly one employee is returned, because the role filter uses a role made only for this
		// test.
		Assert.Single((await Data(admin, $"{Url}GetAllEmployee?roleIds={roleId}&isActive=true&employeeSort=Name&isAsc=true")).EnumerateArray());
		await ExpectXlsx(admin, $"{Url}ExportEmployeeToExcel?search={email}");
		await Ok(admin.DeleteAsync($"{Url}Remove?employeeId={id}"));
		await Expect(NotFound, admin.GetAsync($"{Url}GetEmployee?id={id}"));
	}

	[Fact]
	public async Task Roles_AddUpdateChangeRemove_AndTheCallersOwnInfo()
	{
		var admin = await api.AdminAsync();
		var (first, second) = (await AddRoleAsync(admin, new { hasUser = true }), await AddRoleAsync(admin, new { hasPlan = true }));
		// UpdateRole rewrites the name and flags, and GetRole then shows hasLog set.
		await Ok(admin.PutAsJsonAsync($"{Url}UpdateRole?id={first}", new { name = "Logs", hasLog = true }));
		Assert.True((await Data(admin, $"{Url}GetRole?id={first}")).GetProperty("hasLog").GetBoolean());
		var (id, email) = await AddEmployeeAsync(admin, first);
		// The body is an array of role ids. Afterwards the employee's role list holds only the
		// second role, so the call replaces roles rather than adding to them.
		await Ok(admin.PutAsJsonAsync($"{Url}ChangeEmployeeRole?userId={id}", new[] { second }));
		var employee = api.Client(await api.StaffTokenAsync(email));
		Assert.Equal(second, (await Data(employee, Url + "GetEmployeeRole")).EnumerateArray().Single().GetProperty("id").GetGuid());
		Assert.Equal(email, (await Data(employee, Url + "GetCurrentUserInfo")).GetProperty("email").GetString());
		await Ok(admin.DeleteAsync($"{Url}RemoveRole?id={second}"));
		await Expect(NotFound, admin.GetAsync($"{Url}GetRole?id={second}"));
	}

	[Fact]
	public async Task EmployeeRules()
	{
		var admin = await api.AdminAsync();
		// The employee gets two roles, one with the category flag and one with the user flag. Both
		// category and user lists open, so flags from all held roles combine.
		var (id, email) = await AddEmployeeAsync(admin, await AddRoleAsync(admin, new { hasCategory = true }), await AddRoleAsync(admin, new { hasUser = true }));
		var employee = api.Client(await api.StaffTokenAsync(email));
		await Ok(employee.GetAsync("/api/DashboardCategory/GetAll"));
		await Ok(employee.GetAsync("/api/DashboardUser/GetAllUsers"));
		// The notification unread count opens with neither flag set.
		await Ok(employee.GetAsync("/api/DashboardNotification/GetUnReadCount"));
		// Products need a flag this employee lacks, and website user routes refuse staff tokens,
		// the admin's included.
		await Expect(Forbidden, employee.GetAsync("/api/DashboardProduct/GetAll"));
		await Expect(Forbidden, employee.GetAsync("/api/WebsiteUser/GetCurrentNormalUser"));
		await Expect(Forbidden, admin.GetAsync("/api/WebsiteUser/GetCurrentNormalUser"));
		await Ok(admin.GetAsync("/api/DashboardProduct/GetAll"));
		await Ok(admin.PutAsJsonAsync(Url + "Update", Employee(id, email, false)));
		// After deactivation, the token issued earlier is refused with 403.
		await Expect(Forbidden, employee.GetAsync("/api/DashboardCategory/GetAll"));
	}
}
