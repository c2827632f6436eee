/*
 * Drives the catalogue endpoints of the shared api fixture end to end. Categories go through add,
 * update, read, website visibility, export and removal. Products go through expiry batches, item
 * codes, filtered listing, spreadsheet exports and forced removal. The website favourites filter
 * is checked last. Each test makes its own data named from fresh Guids and searches by those
 * names, so rows left by other tests in the "api" collection do not enter its assertions. Later
 * steps reuse ids read back by earlier ones, so the order of calls inside each test matters.
 */
namespace SelviVo.Tests;

[Collection("api")]
public class CatalogueTests(Api api)
{
	/// <summary>
	/// Both prefixes end in a slash, so action names and query strings are appended directly.
	/// </summary>
	private const string ProductUrl = "/api/DashboardProduct/", CategoryUrl = "/api/DashboardCategory/";

	[Fact]
	public async Task Categories_AddUpdateListRemoveExport()
	{
		var admin = await api.AdminAsync();
		// The "N" format gives 32 hex digits with no hyphens. The name is also the search term, so
		// GetAll narrows to this one category.
		var name = Guid.NewGuid().ToString("N");
		var form = Form(("Name", name));
		// A one-byte image lets the round trip below compare the exact stored bytes.
		form.Add(new ByteArrayContent([7]), "Image", "a.png");
		await Ok(admin.PostAsync(CategoryUrl + "Add", form));
		var id = await FirstId(admin, $"{CategoryUrl}GetAll?search={name}");
		await Ok(admin.PutAsync(CategoryUrl + "Update", Form(("Id", id.ToString()), ("Name", name + "x"))));
		var category = await Data(admin, $"{CategoryUrl}Get?id={id}");
		// The image URL from the category is fetched with a client that has no token, and it must
		// return the uploaded byte.
		Assert.Equal([7], await api.Client().GetByteArrayAsync(category.GetProperty("image").GetString()));
		Assert.Equal(name + "x", category.GetProperty("name").GetString());
		var (_, _, token) = await api.LoggedInClientAsync();
		// A logged-in website client searching for the new name gets an empty list.
		Assert.Empty((await Data(api.Client(token), $"/api/WebsiteCategory/GetAll?search={name}")).EnumerateArray());

		await ExpectXlsx(admin, $"{CategoryUrl}ExportToExcel?search={name}");
		await Ok(admin.DeleteAsync($"{CategoryUrl}Remove?id={id}"));
		// Once removed, the category answers Get with 404.
		await Expect(NotFound, admin.GetAsync($"{CategoryUrl}Get?id={id}"));
	}

	[Fact]
	public async Task Products_StockBatchesRemovalAndExports()
	{
		var admin = await api.AdminAsync();
		// A product whose category id is a random Guid is refused with 400.
		await Expect(BadRequest, admin.PostAsync(ProductUrl + "Add", Form(("Name", "x"), ("CategoryId", Guid.NewGuid().ToString()))));
		var id = await api.ProductAsync(10, -1, "expired");
		var product = await Data(admin, $"{ProductUrl}Get?id={id}");
		var categoryId = product.GetProperty("categoryId").GetString()!;
		var batch = product.GetProperty("expireDates")[0].GetProperty("id").GetString()!;
		// The product comes back with a single batch and a quantity of 0.
		Assert.Equal(0, product.GetProperty("quantity").GetInt32());
		// Moving the batch expiry far ahead is needed before its items count toward quantity.
		await Ok(admin.PutAsync($"{ProductUrl}UpdateProductExpireDate?productExpireDateId={batch}&newExpireDate=2100-01-01", null));
		await Ok(admin.PostAsync(ProductUrl + "AddItems", Codes(("productExpireId", batch), ("x", ""), "A", "B")));
		// The same AddItems call with no code entries is refused.
		await Expect(BadRequest, admin.PostAsync(ProductUrl + "AddItems", Codes(("productExpireId", batch), ("x", ""))));
		await Ok(admin.PutAsync(ProductUrl + "Update", Form(("Id", id.ToString()), ("Name", "Renamed " + id), ("Price", "12"), ("CategoryId", categoryId))));
		var listed = (await Data(admin, $"{ProductUrl}GetAll?search={id}&fromPrice=11&productSort=From&categoryIds={categoryId}"))[0];
		// Quantity 3 is the item from creation plus A and B, all on the now-unexpired batch. The
		// price 12 comes from the update, so the fromPrice=11 filter keeps the row.
		Assert.Equal((3, 12.0), (listed.GetProperty("quantity").GetInt32(), listed.GetProperty("price").GetDouble()));
		// A category that still holds a product cannot be removed.
		await Expect(BadRequest, admin.DeleteAsync($"{CategoryUrl}Remove?id={categoryId}"));
		Assert.NotEmpty((await Data(api.Client((await api.LoggedInClientAsync()).Token), "/api/WebsiteCategory/GetAll")).EnumerateArray());

		// Downloads an export and reads one cell of its first worksheet as text.
		async Task<string> Cell(string url, int row, int column) => new XLWorkbook(await admin.GetStreamAsync(ProductUrl + url)).Worksheet(1).Cell(row, column).GetString();
		Assert.Equal("Code", await Cell("ExportProductGuideImportExcelFile", 1, 1));
		// Both the per-product and per-batch item exports put code B in row 4, column 1.
		Assert.Equal("B", await Cell($"ExportAllProductItem?productId={id}", 4, 1));
		Assert.Equal("B", await Cell($"ExportProductItem?productExpireId={batch}", 4, 1));
		Assert.Equal(id.ToString(), await Cell($"ExportProductPlanGuideImportExcelFile?search={id}", 2, 1));

		// Without force, removal is refused while the product still has stock. Force removes it
		// even after a new batch is added by product id.
		await Expect(BadRequest, admin.DeleteAsync($"{ProductUrl}Remove?id={id}"));
		await Ok(admin.DeleteAsync($"{ProductUrl}RemoveProductExpireDate?productExpireDateId={batch}"));
		// AddItemsByProductId takes an expiry date instead of a batch id, and adds code C under
		// that date.
		await Ok(admin.PostAsync(ProductUrl + "AddItemsByProductId", Codes(("productId", id.ToString()), ("expireDate", "2100-02-01"), "C")));
		await Ok(admin.DeleteAsync($"{ProductUrl}Remove?id={id}&force=true"));
		await Expect(NotFound, admin.GetAsync($"{ProductUrl}Get?id={id}"));
	}

	[Fact]
	public async Task Website_FavoritesFilter()
	{
		var id = await api.ProductAsync(5, 30, "F1");
		var client = api.Client((await api.LoggedInClientAsync()).Token);
		await Ok(client.PutAsync($"/api/WebsiteProduct/AddToFavorite?productId={id}", null));
		var favorites = await Data(client, "/api/WebsiteProduct/GetAll?getAllFavorite=true");
		// One tuple comparison checks the id, the favourite flag, and that this fresh client's
		// favourites list holds exactly one product.
		Assert.Equal((id, true, 1), (Id(favorites[0]), favorites[0].GetProperty("isFavorite").GetBoolean(), favorites.GetArrayLength()));
		await Ok(client.DeleteAsync($"/api/WebsiteProduct/RemoveFromFavorite?productId={id}"));
		// After the product is removed from favourites, the list is empty, because this client
		// marked nothing else.
		Assert.Empty((await Data(client, "/api/WebsiteProduct/GetAll?getAllFavorite=true")).EnumerateArray());
	}
}
