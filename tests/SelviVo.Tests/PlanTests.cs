/*
 * Covers plans whose product prices are imported from a spreadsheet. PlanForm builds the multipart
 * body with a name, an Id only for updates, and a workbook built from the given rows. The test
 * adds and updates a plan from sheets, edits and exports one plan price, attaches a website user,
 * and checks that user sees the plan price. It then moves the user to a second plan with force,
 * removes the user and plan, and each step reads back counts to confirm the effect.
 */
namespace SelviVo.Tests;

[Collection("api")]
public class PlanTests(Api api)
{
	private const string Url = "/api/DashboardPlan/";

	private static MultipartFormDataContent PlanForm(string name, Guid? id, params object[] rows)
	{
		var form = Form(("Name", name));
		if (id != null) form.Add(new StringContent(id.ToString()!), "Id");
		form.Add(Sheet(rows), "File", "plan.xlsx");
		return form;
	}

	[Fact]
	public async Task Plans_ImportPricesUsersAndExports()
	{
		var admin = await api.AdminAsync();
		var (a, b) = (await api.ProductAsync(10), await api.ProductAsync(20));
		var name = Guid.NewGuid().ToString("N");
		// The row for b has an empty PlanPrice. Only a is listed afterwards, with price 7 and a
		// count of 1, so rows without a price are skipped.
		await Ok(admin.PostAsync(Url + "Add", PlanForm(name, null, new { ProductId = a, PlanPrice = "7" }, new { ProductId = b, PlanPrice = "" })));
		var planId = await FirstId(admin, $"{Url}GetAll?search={name}&planSort=Name");
		var products = await Data(admin, $"{Url}GetPlanProducts?planId={planId}");
		Assert.Equal((a, 7.0, 1), (Id(products[0]), products[0].GetProperty("planPrice").GetDouble(), products.GetArrayLength()));
		// An update sheet naming an unknown product is refused.
		await Expect(BadRequest, admin.PutAsync(Url + "Update", PlanForm(name, planId, new { ProductId = Guid.NewGuid(), PlanPrice = "1" })));
		await Ok(admin.PutAsync(Url + "Update", PlanForm(name, planId, new { ProductId = b, PlanPrice = "15" })));
		// After b is imported at 15, the fromPlanPrice=9 filter keeps b and drops a at 7. Its
		// planProductId is what the price and removal calls take.
		var planB = (await Data(admin, $"{Url}GetPlanProducts?planId={planId}&fromPlanPrice=9"))[0].GetProperty("planProductId");
		await Ok(admin.PutAsync($"{Url}UpdateProductPlanPrice?id={planB}&price=16", null));
		using var sheet = new XLWorkbook(await admin.GetStreamAsync($"{Url}ExportProductPlanExcelFileByPlanId?planId={planId}&fromPlanPrice=9"));
		// Column 4 of the export has the PlanPrice header and, in row 2, b's edited price of 16.
		Assert.Equal(("PlanPrice", "16"), (sheet.Worksheet(1).Cell(1, 4).GetString(), sheet.Worksheet(1).Cell(2, 4).GetString()));
		// With b removed, the plan keeps only a, which gives productsCount 1 below.
		await Ok(admin.DeleteAsync($"{Url}RemoveProductPlan?id={planB}"));

		var (clientId, _, token) = await api.LoggedInClientAsync();
		// The body is an array of website user ids.
		await Ok(admin.PostAsJsonAsync($"{Url}AddPlanUsers?planId={planId}", new[] { clientId }));
		Assert.Equal(clientId, await FirstId(admin, $"{Url}GetPlanUsers?planId={planId}"));
		var plan = await Data(admin, $"{Url}Get?id={planId}");
		Assert.Equal((1, 1), (plan.GetProperty("usersCount").GetInt32(), plan.GetProperty("productsCount").GetInt32()));
		// A page size of 1000 keeps product a on the one page fetched. The plan price 7 shows to
		// the user attached to the plan.
		var seen = (await Data(api.Client(token), "/api/WebsiteProduct/GetAll?pageSize=1000")).EnumerateArray().Single(p => Id(p) == a);
		Assert.Equal(7, seen.GetProperty("planPrice").GetDouble());

		// The second plan is added with a name only and no spreadsheet.
		await Ok(admin.PostAsync(Url + "Add", Form(("Name", name + "2"))));
		var other = await FirstId(admin, $"{Url}GetAll?search={name}2");
		// A user already in a plan is refused without force. With force=true the user moves, and
		// the first plan's user list empties.
		await Expect(BadRequest, admin.PostAsJsonAsync($"{Url}AddPlanUsers?planId={other}", new[] { clientId }));
		await Ok(admin.PostAsJsonAsync($"{Url}AddPlanUsers?planId={other}&force=true", new[] { clientId }));
		Assert.Empty((await Data(admin, $"{Url}GetPlanUsers?planId={planId}")).EnumerateArray());
		// RemoveUserPlan takes the user's id, not a plan id, and the second plan's user count
		// drops to 0.
		await Ok(admin.DeleteAsync($"{Url}RemoveUserPlan?id={clientId}"));
		Assert.Equal(0, (await Data(admin, $"{Url}Get?id={other}")).GetProperty("usersCount").GetInt32());
		await ExpectXlsx(admin, $"{Url}ExportToExcel?search={name}");
		await Ok(admin.DeleteAsync($"{Url}Remove?id={planId}"));
		await Expect(NotFound, admin.GetAsync($"{Url}Get?id={planId}"));
	}
}
