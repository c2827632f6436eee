/*
 * Runs the order lifecycle against balance and code stock. A client places an order priced from
 * the plan-aware product view, and nothing is reserved at that point. Staff later accept or reject
 * a Pending order. Acceptance assigns unsold, unexpired codes to each item, sets the pay date and
 * a random password, and mails it after saving. Clients can then export their codes with that
 * password. Staff list, filter and export orders, view codes, read a yearly log and rank buyers.
 * FindAsync is the common lookup and ownership gate.
 */
using System.Security.Cryptography;
using ObroVo_DTO.Log;
using ObroVo_DTO.Order;

namespace ObroVo_Repositories.Order;

public class OrderRepository(AppDbContext db, IHttpContextAccessor accessor, IConfiguration configuration, IStringLocalizer<SharedResource> localizer) : IOrderRepository
{
	/// <summary>
	/// The user name falls back to the company name for company accounts.
	/// </summary>
	private static readonly Expression<Func<ObroVo_Models.Order, OrderDto>> ToDto = o => new OrderDto
	{
		Id = o.Id, UserId = o.UserId, UserName = o.User!.FullName ?? o.User.CompanyName, Status = o.Status, TotalPrice = o.TotalPrice, Note = o.Note,
		CreationDate = o.CreationDate, PayDate = o.PayDate
	};

	/// <summary>
	/// Decides whether ownership and the order password are enforced in the export and resend
	/// methods.
	/// </summary>
	private bool CallerIsClient => accessor.GetUserRole() is UserRoleType.NormalUser or UserRoleType.Company;

	public async Task<Guid> AddAsync(List<AddOrderFormDto> orderDto)
	{
		var userId = accessor.GetUserId();
		var user = await db.Users.Where(u => u.Id == userId).Select(u => new { u.PlanId, u.Email }).FirstAsync();
		var ids = orderDto.Select(l => l.ProductId).ToList();
		// ProductRepository.ToDto supplies the caller's plan price, if any, and the Quantity used
		// here as stock.
		var products = await db.Products.Where(p => ids.Contains(p.Id)).Select(ProductRepository.ToDto<ProductDto>(user.PlanId, userId)).ToListAsync();
		var order = new ObroVo_Models.Order { UserId = userId };
		foreach (var line in orderDto)
		{
			var product = products.FirstOrDefault(p => p.Id == line.ProductId) ?? throw new ValidException(localizer[ErrorMessages.InvalidInput]);
			if (line.Quantity < 1) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
			// Stock is checked against lines already added for the same product. Example: with
			// Quantity 5, lines of 3 and then 3 fail on the second, since 3 > 5 - 3.
			if (line.Quantity > product.Quantity - order.Items.Where(i => i.ProductId == line.ProductId).Sum(i => i.Quantity))
				throw new ValidException(localizer[ErrorMessages.NotEnoughStock]);
			order.Items.Add(new OrderItem { ProductId = product.Id, Quantity = line.Quantity, Price = product.PlanPrice ?? product.Price });
		}
		// Example: 2 × 10 plus 1 × 5 gives 25.
		order.TotalPrice = order.Items.Sum(i => i.Quantity * i.Price);
		// An empty order also ends here, with NotEnoughBalance. Balance comes from
		// UserRepository.ToDto.
		if (order.Items.Count == 0 || order.TotalPrice > (await db.Users.Where(u => u.Id == userId).Select(UserRepository.ToDto).FirstAsync()).Balance)
			throw new ValidException(localizer[ErrorMessages.NotEnoughBalance]);
		db.Orders.Add(order);
		NotificationRepo.NotifyStaff(db, "New order", $"{user.Email} ordered for {order.TotalPrice}.");
		// The order and the staff notifications are saved together.
		await db.SaveChangesAsync();
		return order.Id;
	}

	private async Task<ObroVo_Models.Order> FindAsync(Guid orderId, bool ownOnly)
	{
		// User is included for the password mail. Ownership is checked only when ownOnly is set;
		// staff paths pass false.
		var order = await db.Orders.Include(o => o.User).FirstOrDefaultAsync(o => o.Id == orderId) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);
		if (ownOnly && order.UserId != accessor.GetUserId()) throw new AccessViolationException(localizer[ErrorMessages.NoAccess]);
		return order;
	}

	public async Task RemoveAsync(Guid orderId)
	{
		var order = await FindAsync(orderId, true);
		// Clients may cancel only their own Pending orders.
		if (order.Status != OrderStatus.Pending) throw new ValidException(localizer[ErrorMessages.NotPending]);
		db.Orders.Remove(order);
		await db.SaveChangesAsync();
	}

	public async Task ResponseOnOrderAsync(Guid orderId, OrderStatus status, string? note)
	{
		var order = await FindAsync(orderId, false);
		// Only a Pending order can be answered, and Pending is not a valid answer.
		if (order.Status != OrderStatus.Pending || status == OrderStatus.Pending) throw new ValidException(localizer[ErrorMessages.NotPending]);
		order.Status = status;
		order.Note = note;
		if (status == OrderStatus.Accepted)
		{
			var today = DateTime.UtcNow.Date;
			foreach (var item in await db.OrderItems.Where(i => i.OrderId == orderId).ToListAsync())
			{
				// Takes unsold codes of the product whose batch expires today or later in UTC,
				// earliest expiry first, so older stock goes out first.
				var codes = await db.ProductItems.Where(i => i.OrderItemId == null && i.ProductExpireDate!.ProductId == item.ProductId && i.ProductExpireDate.ExpireDate >= today)
					.OrderBy(i => i.ProductExpireDate!.ExpireDate).Take(item.Quantity).ToListAsync();
				// Throwing here leaves nothing saved, because SaveChangesAsync has not run; codes
				// marked for earlier items stay unsaved.
				if (codes.Count < item.Quantity) throw new ValidException(localizer[ErrorMessages.NotEnoughStock]);
				codes.ForEach(code => code.OrderItemId = item.Id);
			}
			order.PayDate = DateTime.UtcNow;
			// Four random bytes give an eight-character hex password.
			order.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
		}
		db.Notifications.Add(new() { UserId = order.UserId, Title = $"Order {status}", Body = $"Your order of {order.TotalPrice} was {status}. {note}" });
		await db.SaveChangesAsync();
		// The mail goes out only after the save, so the mailed password is the stored one.
		if (status == OrderStatus.Accepted) await MailPasswordAsync(order);
	}

	private Task MailPasswordAsync(ObroVo_Models.Order order) =>
		MailHelper.SendEmailAsync(configuration, order.User!.Email!, "Order password", order.Password!);

	/// <summary>
	/// Each null or empty argument turns its condition off. search matches the owner's full name,
	/// company name or e-mail, or any item's product name. from and to bound CreationDate
	/// inclusively.
	/// </summary>
	private IQueryable<ObroVo_Models.Order> Filter(OrderStatus? orderStatus, string? search, DateTime? from, DateTime? to, double? fromTotalPrice, double? toTotalPrice, Guid? userId) =>
		db.Orders.Where(o => userId == null || o.UserId == userId)
			.Where(o => orderStatus == null || o.Status == orderStatus)
			.Where(o => string.IsNullOrEmpty(search) || o.User!.FullName!.Contains(search) || o.User.CompanyName!.Contains(search) || o.User.Email!.Contains(search)
						|| o.Items.Any(i => i.Product!.Name.Contains(search)))
			.Where(o => from == null || o.CreationDate >= from)
			.Where(o => to == null || o.CreationDate <= to)
			.Where(o => fromTotalPrice == null || o.TotalPrice >= fromTotalPrice)
			.Where(o => toTotalPrice == null || o.TotalPrice <= toTotalPrice);

	public async Task<CommonResponseDto<List<OrderDto>>> GetAllAsync(OrderStatus? orderStatus, int pageSize, int pageNum, string? search, bool forClient,
		OrderSort? orderSort, bool? isAsc, DateTime? from, DateTime? to, double? fromTotalPrice, double? toTotalPrice = null, Guid? userId = null)
	{
		// Clients always see only their own orders, whatever userId was passed.
		var orders = Filter(orderStatus, search, from, to, fromTotalPrice, toTotalPrice, forClient ? accessor.GetUserId() : userId);
		// Any sort other than TotalPrice falls back to CreationDate.
		orders = orderSort == OrderSort.TotalPrice ? orders.SortBy(o => o.TotalPrice, isAsc) : orders.SortBy(o => o.CreationDate, isAsc);
		return new() { Data = await orders.Page(pageSize, pageNum).Select(ToDto).ToListAsync() };
	}

	public Task<CommonResponseDto<List<OrderDetailsDto>>> GetDetailsAsync(Guid orderId) => DetailsAsync(orderId, false);

	public Task<CommonResponseDto<List<OrderDetailsDto>>> GetDetailsForWebsiteAsync(Guid orderId) => DetailsAsync(orderId, true);

	private async Task<CommonResponseDto<List<OrderDetailsDto>>> DetailsAsync(Guid orderId, bool forClient)
	{
		// Runs only for its checks: NotFound, and ownership for the website.
		await FindAsync(orderId, forClient);
		// Website callers get empty Codes; they reach codes only through the password-guarded
		// Excel export.
		return new()
		{
			Data = await db.OrderItems.Where(i => i.OrderId == orderId).Select(i => new OrderDetailsDto
			{
				ProductId = i.ProductId, ProductName = i.Product!.Name, Quantity = i.Quantity, Price = i.Price,
				Codes = forClient ? new List<string>() : i.ProductItems.Select(c => c.Code).ToList()
			}).ToListAsync()
		};
	}

	public async Task<(FileDto file, MemoryStream stream)> ExportOrderToExcelFileAsync(Guid orderId, string? password)
	{
		var order = await FindAsync(orderId, CallerIsClient);
		// Only accepted orders can be exported. Clients must also give the order password; staff
		// need none.
		if (order.Status != OrderStatus.Accepted || CallerIsClient && order.Password != password) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		// The rows are the codes linked to any item of this order, with the product name and the
		// batch expiry.
		return ExcelHelper.Export(await db.ProductItems.Where(c => c.OrderItemId != null && db.OrderItems.Any(i => i.Id == c.OrderItemId && i.OrderId == orderId))
			.Select(c => new { Product = c.ProductExpireDate!.Product!.Name, c.Code, c.ProductExpireDate.ExpireDate }).ToListAsync(), "Order");
	}

	public async Task ResendOrderPasswordAsync(Guid orderId)
	{
		var order = await FindAsync(orderId, CallerIsClient);
		// Password stays null until acceptance, so pending or rejected orders cannot have it
		// resent.
		if (order.Password == null) throw new ValidException(localizer[ErrorMessages.NotPending]);
		await MailPasswordAsync(order);
	}

	/// <summary>
	/// Uses the same filter as the list, newest first, without paging.
	/// </summary>
	public async Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(OrderStatus? orderStatus, string? search, DateTime? from, DateTime? to,
		double? fromTotalPrice, double? toTotalPrice, Guid? userId) =>
		ExcelHelper.Export(await Filter(orderStatus, search, from, to, fromTotalPrice, toTotalPrice, userId).OrderByDescending(o => o.CreationDate)
			.Select(ToDto).ToListAsync(), "Orders");

	public async Task<CommonResponseDto<List<OrderLogDto>>> GetLogByYearAsync(int year, string? search, int pageSize, int pageNum, Guid? categoryId,
		OrderLogSort orderLogSort, bool isAsc)
	{
		// Selects lines of accepted orders paid in the given year, optionally limited to one
		// category and searched by product or buyer name.
		var lines = db.OrderItems.Where(i => i.Order!.Status == OrderStatus.Accepted && i.Order.PayDate!.Value.Year == year)
			.Where(i => categoryId == null || i.Product!.CategoryId == categoryId)
			.Where(i => string.IsNullOrEmpty(search) || i.Product!.Name.Contains(search) || i.Order!.User!.FullName!.Contains(search) || i.Order.User.CompanyName!.Contains(search));
		// The TotalPrice sort uses the line total, for example 3 × 4.5 = 13.5; any other choice
		// sorts by pay date.
		lines = orderLogSort == OrderLogSort.TotalPrice ? lines.SortBy(i => i.Quantity * i.Price, isAsc) : lines.SortBy(i => i.Order!.PayDate, isAsc);
		return new()
		{
			Data = await lines.Page(pageSize, pageNum).Select(i => new OrderLogDto
			{
				OrderId = i.OrderId, PayDate = i.Order!.PayDate, UserName = i.Order.User!.FullName ?? i.Order.User.CompanyName, ProductName = i.Product!.Name,
				CategoryName = i.Product.Category!.Name, Quantity = i.Quantity, Price = i.Price, TotalPrice = i.Quantity * i.Price
			}).ToListAsync()
		};
	}

	/// <summary>
	/// Users with at least one accepted order, ranked by the sum of their accepted order totals,
	/// highest first.
	/// </summary>
	public async Task<CommonResponseDto<List<UserDto>>> GetMostUserBuyAsync(int pageSize, int pageNum) => new()
	{
		Data = await db.Users.Where(u => u.Orders.Any(o => o.Status == OrderStatus.Accepted))
			.OrderByDescending(u => u.Orders.Where(o => o.Status == OrderStatus.Accepted).Sum(o => o.TotalPrice))
			.Page(pageSize, pageNum).Select(UserRepository.ToDto).ToListAsync()
	};
}
