/*
 * Covers the website wallet, orders and notifications. Transfer posts a bank transaction whose
 * number comes from its value, Balance reads the caller's balance, and Buy orders one product
 * line. The first test follows bank transfers through reject, accept, manual credit, removal and
 * update, checking the balance after each. The second funds a user, stocks a product with two
 * expiry dates, and follows an order through refusal, acceptance, code hand-out,
 * password-protected export, logs and notifications.
 */
namespace SelviVo.Tests;

[Collection("api")]
public class WalletOrderTests(Api api)
{
	private const string Pay = "/api/DashboardPayment/", Order = "/api/WebsiteOrder/", Staff = "/api/DashboardOrder/", Notes = "/api/WebsiteNotification/",
		StaffNotes = "/api/DashboardNotification/", Wallet = "/api/WebsitePayment/";

	/// <summary>
	/// For example, a value of 100 gets the transaction number "T100".
	/// </summary>
	private static Task<HttpResponseMessage> Transfer(HttpClient client, double value) =>
		client.PostAsJsonAsync(Wallet + "AddBankTransaction", new { transactionNumber = $"T{value}", value });

	private static async Task<double> Balance(HttpClient client) => (await Data(client, "/api/WebsiteUser/GetCurrentNormalUser")).GetProperty("balance").GetDouble();

	private static Task<HttpResponseMessage> Buy(HttpClient client, Guid productId, int quantity) => client.PostAsJsonAsync(Order + "Add", new[] { new { productId, quantity } });

	[Fact]
	public async Task BankTransfers_OwnOnly_AnsweredOnce_RemoveAndUpdateInTheBalance()
	{
		var admin = await api.AdminAsync();
		var (id, _, token) = await api.LoggedInClientAsync();
		var client = api.Client(token);
		// A zero-value transfer is refused.
		await Expect(BadRequest, Transfer(client, 0));
		await Ok(Transfer(client, 100));
		await Ok(Transfer(client, 7));
		await Ok(Transfer(api.Client((await api.LoggedInClientAsync()).Token), 5));
		// The other user's transfer of 5 is not listed. Sorted ascending by value, this client's 7
		// comes before 100.
		var own = await Data(client, Wallet + "GetAllBankTransaction?bankTransactionStatus=Pending&bankTransactionSort=Value&isAsc=true");
		Assert.Equal((2, 7.0), (own.GetArrayLength(), own[0].GetProperty("value").GetDouble()));
		var (small, big) = (own[0].GetProperty("id"), own[1].GetProperty("id"));
		await Ok(admin.DeleteAsync($"{Pay}RejectBankTransaction?Id={small}&Message=Unpaid"));
		await Ok(admin.PostAsync($"{Pay}AcceptBankTransaction?Id={big}", null));
		// A transfer already rejected cannot then be accepted.
		await Expect(BadRequest, admin.PostAsync($"{Pay}AcceptBankTransaction?Id={small}", null));
		Assert.Equal("Unpaid", (await Data(admin, $"{Pay}GetAllBankTransaction?userId={id}&bankTransactionStatus=Rejected"))[0].GetProperty("reason").GetString());
		await Ok(admin.PostAsync($"{Pay}AddBalance?UserId={id}&Value=20&transactionNumber=S&paymentDate=2026-01-01", null));
		// The balance is 120: the accepted 100 plus the 20 credited, with the rejected 7 adding
		// nothing.
		Assert.Equal(120, await Balance(client));
		await Ok(admin.DeleteAsync($"{Pay}RemoveBankTransaction?id={big}&reason=Twice"));
		// Removing the accepted 100 leaves 20.
		Assert.Equal(20, await Balance(client));
		await Ok(admin.PutAsync($"{Pay}UpdateBankTransaction?id={big}&transactionNumber=T&paymentDay=2026-01-01&value=30&bankTransactionStatus=Accepted&reason=ok", null));
		// Updating it to an accepted 30 gives 20 + 30 = 50.
		Assert.Equal(50, await Balance(client));
		await ExpectXlsx(admin, $"{Pay}ExportWalletToExcel?userId={id}");
	}

	[Fact]
	public async Task Orders_StockBalanceEarliestExpiry_PasswordExportsLogs_AndNotifications()
	{
		var admin = await api.AdminAsync();
		var (id, email, token) = await api.LoggedInClientAsync();
		var client = api.Client(token);
		await Ok(admin.PostAsync($"{Pay}AddBalance?UserId={id}&Value=25&transactionNumber=S&paymentDate=2026-01-01", null));
		var p = await api.ProductAsync(10, 60, "LATE1", "LATE2");
		// EARLY is added under an expiry five days away, so the product holds three codes across
		// two expiry dates.
		await Ok(admin.PostAsync("/api/DashboardProduct/AddItemsByProductId", Codes(("productId", $"{p}"), ("expireDate", $"{DateTime.UtcNow.AddDays(5):o}"), "EARLY")));
		// Each of quantities 4, 0 and 3 is refused. Four is more than the three codes in stock.
		foreach (var quantity in new[] { 4, 0, 3 }) await Expect(BadRequest, Buy(client, p, quantity));
		// An order of 2 is placed and removed at once, and a new order of 2 then succeeds.
		await Ok(client.DeleteAsync($"{Order}Remove?orderId={await Json(await Buy(client, p, 2))}"));
		var orderId = await Json(await Buy(client, p, 2));
		await Ok(admin.PutAsync($"{Staff}ResponseOnOrder?orderId={orderId}&status=Accepted", null));
		// An order already accepted cannot then be rejected.
		await Expect(BadRequest, admin.PutAsync($"{Staff}ResponseOnOrder?orderId={orderId}&status=Rejected", null));
		// Staff see EARLY among the order's codes, while the buyer's Get shows no codes, and
		// another user gets 403.
		Assert.Contains("EARLY", (await Data(admin, $"{Staff}Get?orderId={orderId}"))[0].GetProperty("codes").ToString());
		Assert.Equal(0, (await Data(client, $"{Order}Get?orderId={orderId}"))[0].GetProperty("codes").GetArrayLength());
		var other = api.Client((await api.LoggedInClientAsync()).Token);
		await Expect(Forbidden, other.GetAsync($"{Order}Get?orderId={orderId}"));
		// The client export needs the order password. After a resend, the latest mail to the user
		// supplies it, and the sheet has three used rows.
		await Expect(BadRequest, client.GetAsync($"{Order}ExportDetailsIntoExcelFile?orderId={orderId}&password=bad"));
		await Ok(client.PutAsync($"{Order}ResendOrderPassword?orderId={orderId}", null));
		using var sheet = new XLWorkbook(await client.GetStreamAsync($"{Order}ExportDetailsIntoExcelFile?orderId={orderId}&password={LastMail(email)}"));
		Assert.Equal(3, sheet.Worksheet(1).RowsUsed().Count());
		await ExpectXlsx(admin, $"{Staff}ExportDetailsIntoExcelFile?orderId={orderId}");
		Assert.Single((await Data(client, $"{Order}GetAll?orderStatus=Accepted")).EnumerateArray());
		Assert.Single((await Data(admin, $"{Staff}GetAll?userId={id}&orderSort=TotalPrice")).EnumerateArray());
		await ExpectXlsx(admin, Staff + "ExportToExcel");
		foreach (var log in new[] { "GetYearLog", "GetYearLog2" })
			Assert.Equal(2, (await Data(admin, $"/api/DashboardLog/{log}?year={DateTime.UtcNow.Year}&search={email}"))[0].GetProperty("quantity").GetInt32());
		Assert.Contains($"{id}", (await Data(admin, "/api/DashboardLog/GetMostUserBuy?pageSize=1000")).ToString());
		Assert.Equal(p, await FirstId(client, "/api/WebsiteProduct/GetAll?previouslyPurchase=true"));
		var note = await Data(client, Notes + "GetAll");
		// Acceptance leaves an "Order Accepted" notification and one unread item for the buyer
		// only.
		Assert.Equal(("Order Accepted", 1), (note[0].GetProperty("title").GetString(), (await Data(client, Notes + "GetUnReadCount")).GetInt32()));
		Assert.DoesNotContain("Order Accepted", (await Data(other, Notes + "GetAll")).ToString());
		Assert.Contains(email, (await Data(admin, StaffNotes + "GetAll?pageSize=1000")).ToString());
		// Staff MarkAsRead answers 404 for the buyer's notification id, while the buyer's own
		// MarkAsRead brings the unread count to 0.
		await Expect(NotFound, admin.PutAsync($"{StaffNotes}MarkAsRead?id={note[0].GetProperty("id")}", null));
		await Ok(client.PutAsync($"{Notes}MarkAsRead?id={note[0].GetProperty("id")}", null));
		Assert.Equal(0, (await Data(client, Notes + "GetUnReadCount")).GetInt32());
		await Ok(admin.PutAsync(StaffNotes + "MarkAllAsRead", null));
		Assert.Equal(0, (await Data(admin, StaffNotes + "GetUnReadCount")).GetInt32());
		await Ok(client.PutAsync(Notes + "ChangeLanguage?language=ar", null));
		await Ok(admin.PutAsync(StaffNotes + "ChangeFcmToken?fcmToken=f1", null));
		// The language change is stored on the user's database row.
		Assert.Equal("ar", api.Db(db => db.Users.Find(id)!.Language));
	}
}
