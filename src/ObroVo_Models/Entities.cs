/*
 * The persistence model for a store of card codes. A Product belongs to a Category and holds stock
 * as ProductExpireDate batches of ProductItem codes. A code counts as sold once OrderItemId is
 * set, which OrderRepository does when an order is accepted. Plans set per-product prices through
 * PlanProduct. Orders hold OrderItems priced at order time. Users also have sessions, bank
 * transactions and notifications. Every CreationDate defaults to UTC now at construction.
 */
namespace ObroVo_Models;

/// <summary>
/// UserType decides the sign-in path: only NormalUser and Company pass LogInUser. AccountStatus is
/// the review state, and CheckIfUserActiveAsync treats only Accepted as active, regardless of
/// IsActive.
/// </summary>
public class User : IdentityUser<Guid>
{
	public UserRoleType UserType { get; set; }
	public AccountStatus AccountStatus { get; set; }
	public string? FullName { get; set; }
	public string? CompanyName { get; set; }
	public string? Document { get; set; }
	public string? RejectReason { get; set; }
	public bool IsActive { get; set; }
	public Guid? PlanId { get; set; }
	public Plan? Plan { get; set; }
	/// <summary>
	/// Set by the caller through NotificationRepo's Change* methods.
	/// </summary>
	public string? FcmToken { get; set; }
	public string? Language { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
	public List<Role> Roles { get; set; } = [];
	public List<Product> Favorites { get; set; } = [];
	public List<BankTransaction> BankTransactions { get; set; } = [];
	public List<Order> Orders { get; set; } = [];
}

/// <summary>
/// One sign-in. LogInUser refuses a new one while any session of the user is active. Log-out and
/// ResetAllSessionAsync clear IsActive, and the token carries Id as its sessionid claim.
/// </summary>
public class Session
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public bool IsActive { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Permission flags that are linked to users through the many-to-many join set up in AppDbContext.
/// </summary>
public class Role
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public bool HasLog { get; set; }
	public bool HasUser { get; set; }
	public bool HasPlan { get; set; }
	public bool HasOrder { get; set; }
	public bool HasProduct { get; set; }
	public bool HasEmployee { get; set; }
	public bool HasCategory { get; set; }
	public bool HasWaitingBoard { get; set; }
	public bool HasBankTransaction { get; set; }
}

public class Category
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public string? Image { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
	public List<Product> Products { get; set; } = [];
}

public class Product
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public string? Description { get; set; }
	public double Price { get; set; }
	public string? Image { get; set; }
	public Guid CategoryId { get; set; }
	public Category? Category { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
	public List<ProductExpireDate> ExpireDates { get; set; } = [];
	public List<PlanProduct> PlanProducts { get; set; } = [];
	public List<User> FavoredBy { get; set; } = [];
}

// A stock batch of a product's codes that expire on one date.
public class ProductExpireDate
{
	public Guid Id { get; set; }
	public Guid ProductId { get; set; }
	public Product? Product { get; set; }
	public DateTime ExpireDate { get; set; }
	public List<ProductItem> Items { get; set; } = [];
}

// One card code; sold once it has an order item.
public class ProductItem
{
	public Guid Id { get; set; }
	public Guid ProductExpireDateId { get; set; }
	public ProductExpireDate? ProductExpireDate { get; set; }
	public string Code { get; set; } = "";
	public Guid? OrderItemId { get; set; }
}

public class Plan
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
	public List<User> Users { get; set; } = [];
	public List<PlanProduct> PlanProducts { get; set; } = [];
}

/// <summary>
/// A plan-specific price for one product, tied by PlanId and ProductId.
/// </summary>
public class PlanProduct
{
	public Guid Id { get; set; }
	public Guid PlanId { get; set; }
	public Guid ProductId { get; set; }
	public Product? Product { get; set; }
	public double Price { get; set; }
}

public class Order
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public User? User { get; set; }
	public OrderStatus Status { get; set; }
	public double TotalPrice { get; set; }
	public string? Note { get; set; }
	/// <summary>
	/// Null until the order is accepted; it is then eight hex characters, mailed to the owner and
	/// required from clients to export the codes.
	/// </summary>
	public string? Password { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
	public DateTime? PayDate { get; set; }
	public List<OrderItem> Items { get; set; } = [];
}

public class OrderItem
{
	public Guid Id { get; set; }
	public Guid OrderId { get; set; }
	public Order? Order { get; set; }
	public Guid ProductId { get; set; }
	public Product? Product { get; set; }
	public int Quantity { get; set; }
	/// <summary>
	/// The unit price fixed when the order is placed: the plan price if there is one, otherwise the
	/// product price.
	/// </summary>
	public double Price { get; set; }
	/// <summary>
	/// Codes are assigned here on acceptance, earliest expiry first.
	/// </summary>
	public List<ProductItem> ProductItems { get; set; } = [];
}

public class BankTransaction
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public User? User { get; set; }
	public string TransactionNumber { get; set; } = "";
	public DateTime PaymentDate { get; set; }
	public double Value { get; set; }
	public BankTransactionStatus Status { get; set; }
	public string? Reason { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
}

public class Notification
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public string Title { get; set; } = "";
	public string Body { get; set; } = "";
	public bool IsRead { get; set; }
	public DateTime CreationDate { get; set; } = DateTime.UtcNow;
}
