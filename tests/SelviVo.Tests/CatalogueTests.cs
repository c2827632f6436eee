using System.Net;
using ClosedXML.Excel;
using Xunit;

namespace SelviVo.Tests;

[Collection("api")]
public class CatalogueTests(Api api)
{
	[Fact]
	public async Task Categories_AddUpdateListRemoveExport()
	{
		var admin = await api.AdminAsync();
		var name = Guid.NewGuid().ToString("N");
		var form = Api.Form(("Name", name));
		form.Add(new ByteArrayContent([7]), "Image", "a.png");
		await Api.Ok(admin.PostAsync("/api/DashboardCategory/Add", form));
		var id = (await Api.Data(admin.GetAsync($"/api/DashboardCategory/GetAll?search={name}")))[0].GetProperty("id").GetGuid();
		await Api.Ok(admin.PutAsync("/api/DashboardCategory/Update", Api.Form(("Id", id.ToString()), ("Name", name + "x"))));
		var category = await Api.Data(admin.GetAsync($"/api/DashboardCategory/Get?id={id}"));
		Assert.Equal([7], await api.Client().GetByteArrayAsync(category.GetProperty("image").GetString()));
		Assert.Equal(name + "x", category.GetProperty("name").GetString());
		var (_, _, token) = await api.LoggedInClientAsync();
		Assert.Empty((await Api.Data(api.Client(token).GetAsync($"/api/WebsiteCategory/GetAll?search={name}"))).EnumerateArray());

		Assert.Equal(Api.Xlsx, await Api.ContentType(admin.GetAsync($"/api/DashboardCategory/ExportToExcel?search={name}")));
		await Api.Ok(admin.DeleteAsync($"/api/DashboardCategory/Remove?id={id}"));
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"/api/DashboardCategory/Get?id={id}")));
	}

	[Fact]
	public async Task Products_StockBatchesRemovalAndExports()
	{
		var admin = await api.AdminAsync();
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.PostAsync("/api/DashboardProduct/Add", Api.Form(("Name", "x"), ("CategoryId", Guid.NewGuid().ToString())))));
		var id = await api.ProductAsync(10, -1, "expired");
		var product = await Api.Data(admin.GetAsync($"/api/DashboardProduct/Get?id={id}"));
		var categoryId = product.GetProperty("categoryId").GetString()!;
		var batch = product.GetProperty("expireDates")[0].GetProperty("id").GetString()!;
		Assert.Equal(0, product.GetProperty("quantity").GetInt32());
		await Api.Ok(admin.PutAsync($"/api/DashboardProduct/UpdateProductExpireDate?productExpireDateId={batch}&newExpireDate=2100-01-01", null));
		await Api.Ok(admin.PostAsync("/api/DashboardProduct/AddItems", Api.Codes(("productExpireId", batch), ("x", ""), "A", "B")));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.PostAsync("/api/DashboardProduct/AddItems", Api.Codes(("productExpireId", batch), ("x", "")))));
		await Api.Ok(admin.PutAsync("/api/DashboardProduct/Update", Api.Form(("Id", id.ToString()), ("Name", "Renamed " + id), ("Price", "12"), ("CategoryId", categoryId))));
		var listed = (await Api.Data(admin.GetAsync($"/api/DashboardProduct/GetAll?search={id}&fromPrice=11&productSort=From&categoryIds={categoryId}")))[0];
		Assert.Equal((3, 12.0), (listed.GetProperty("quantity").GetInt32(), listed.GetProperty("price").GetDouble()));
		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.DeleteAsync($"/api/DashboardCategory/Remove?id={categoryId}")));
		Assert.NotEmpty((await Api.Data(api.Client((await api.LoggedInClientAsync()).Token).GetAsync($"/api/WebsiteCategory/GetAll"))).EnumerateArray());

		async Task<string> Cell(string url, int row, int column) => new XLWorkbook(await admin.GetStreamAsync("/api/DashboardProduct/" + url)).Worksheet(1).Cell(row, column).GetString();
		Assert.Equal("Code", await Cell("ExportProductGuideImportExcelFile", 1, 1));
		Assert.Equal("B", await Cell($"ExportAllProductItem?productId={id}", 4, 1));
		Assert.Equal("B", await Cell($"ExportProductItem?productExpireId={batch}", 4, 1));
		Assert.Equal(id.ToString(), await Cell($"ExportProductPlanGuideImportExcelFile?search={id}", 2, 1));

		Assert.Equal(HttpStatusCode.BadRequest, await Api.Code(admin.DeleteAsync($"/api/DashboardProduct/Remove?id={id}")));
		await Api.Ok(admin.DeleteAsync($"/api/DashboardProduct/RemoveProductExpireDate?productExpireDateId={batch}"));
		await Api.Ok(admin.PostAsync("/api/DashboardProduct/AddItemsByProductId", Api.Codes(("productId", id.ToString()), ("expireDate", "2100-02-01"), "C")));
		await Api.Ok(admin.DeleteAsync($"/api/DashboardProduct/Remove?id={id}&force=true"));
		Assert.Equal(HttpStatusCode.NotFound, await Api.Code(admin.GetAsync($"/api/DashboardProduct/Get?id={id}")));
	}

	[Fact]
	public async Task Website_FavoritesFilter()
	{
		var id = await api.ProductAsync(5, 30, "F1");
		var client = api.Client((await api.LoggedInClientAsync()).Token);
		await Api.Ok(client.PutAsync($"/api/WebsiteProduct/AddToFavorite?productId={id}", null));
		var favorites = await Api.Data(client.GetAsync("/api/WebsiteProduct/GetAll?getAllFavorite=true"));
		Assert.Equal((id, true, 1), (favorites[0].GetProperty("id").GetGuid(), favorites[0].GetProperty("isFavorite").GetBoolean(), favorites.GetArrayLength()));
		await Api.Ok(client.DeleteAsync($"/api/WebsiteProduct/RemoveFromFavorite?productId={id}"));
		Assert.Empty((await Api.Data(client.GetAsync("/api/WebsiteProduct/GetAll?getAllFavorite=true"))).EnumerateArray());
	}
}
