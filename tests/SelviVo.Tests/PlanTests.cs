using System.Net;
using System.Net.Http.Json;
using ClosedXML.Excel;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class PlanTests(Api api)
{
	private static MultipartFormDataContent PlanForm(string name, Guid? id, params object[] rows)
	{
		var form = Api.Form(("Name", name));
		if (id != null) form.Add(new StringContent(id.ToString()!), "Id");
		form.Add(Api.Sheet(rows), "File", "plan.xlsx");
		return form;
	}

	[Fact]
	public async Task Plans_ImportPricesUsersAndExports()
	{
		var admin = await api.AdminAsync();
		var (a, b) = (await api.ProductAsync(10), await api.ProductAsync(20));
		var name = Guid.NewGuid().ToString("N");
		await Api.Ok(admin.PostAsync("/api/DashboardPlan/Add", PlanForm(name, null, new { ProductId = a, PlanPrice = "7" }, new { ProductId = b, PlanPrice = "" })));
		var planId = (await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetAll?search={name}&planSort=Name")))[0].GetProperty("id").GetGuid();
		var products = await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetPlanProducts?planId={planId}"));
		Assert.Equal((a, 7.0, 1), (products[0].GetProperty("id").GetGuid(), products[0].GetProperty("planPrice").GetDouble(), products.GetArrayLength()));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.PutAsync("/api/DashboardPlan/Update", PlanForm(name, planId, new { ProductId = Guid.NewGuid(), PlanPrice = "1" }))));
		await Api.Ok(admin.PutAsync("/api/DashboardPlan/Update", PlanForm(name, planId, new { ProductId = b, PlanPrice = "15" })));
		var planB = (await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetPlanProducts?planId={planId}&fromPlanPrice=9")))[0].GetProperty("planProductId");
		await Api.Ok(admin.PutAsync($"/api/DashboardPlan/UpdateProductPlanPrice?id={planB}&price=16", null));
		using var sheet = new XLWorkbook(await admin.GetStreamAsync($"/api/DashboardPlan/ExportProductPlanExcelFileByPlanId?planId={planId}&fromPlanPrice=9"));
		Assert.Equal(("PlanPrice", "16"), (sheet.Worksheet(1).Cell(1, 4).GetString(), sheet.Worksheet(1).Cell(2, 4).GetString()));
		await Api.Ok(admin.DeleteAsync($"/api/DashboardPlan/RemoveProductPlan?id={planB}"));

		var (clientId, _, token) = await api.LoggedInClientAsync();
		await Api.Ok(admin.PostAsJsonAsync($"/api/DashboardPlan/AddPlanUsers?planId={planId}", new[] { clientId }));
		Assert.Equal(clientId, (await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetPlanUsers?planId={planId}")))[0].GetProperty("id").GetGuid());
		var plan = await Api.Data(admin.GetAsync($"/api/DashboardPlan/Get?id={planId}"));
		Assert.Equal((1, 1), (plan.GetProperty("usersCount").GetInt32(), plan.GetProperty("productsCount").GetInt32()));
		var seen = (await Api.Data(api.Client(token).GetAsync("/api/WebsiteProduct/GetAll?pageSize=1000"))).EnumerateArray().Single(p => p.GetProperty("id").GetGuid() == a);
		Assert.Equal(7, seen.GetProperty("planPrice").GetDouble());

		await Api.Ok(admin.PostAsync("/api/DashboardPlan/Add", Api.Form(("Name", name + "2"))));
		var other = (await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetAll?search={name}2")))[0].GetProperty("id").GetGuid();
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.PostAsJsonAsync($"/api/DashboardPlan/AddPlanUsers?planId={other}", new[] { clientId })));
		await Api.Ok(admin.PostAsJsonAsync($"/api/DashboardPlan/AddPlanUsers?planId={other}&force=true", new[] { clientId }));
		Assert.Empty((await Api.Data(admin.GetAsync($"/api/DashboardPlan/GetPlanUsers?planId={planId}"))).EnumerateArray());
		await Api.Ok(admin.DeleteAsync($"/api/DashboardPlan/RemoveUserPlan?id={clientId}"));
		Assert.Equal(0, (await Api.Data(admin.GetAsync($"/api/DashboardPlan/Get?id={other}"))).GetProperty("usersCount").GetInt32());
		Assert.Equal(Api.Xlsx, await Api.ContentType(admin.GetAsync($"/api/DashboardPlan/ExportToExcel?search={name}")));
		await Api.Ok(admin.DeleteAsync($"/api/DashboardPlan/Remove?id={planId}"));
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"/api/DashboardPlan/Get?id={planId}")));
	}
}
