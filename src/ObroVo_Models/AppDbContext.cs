/*
 * An EF Core context over ASP.NET Identity's user tables with Guid keys, plus one set per domain
 * entity. IdentityUserContext brings users, claims, logins and tokens but no identity roles, so
 * permissions live in the custom Role set.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace ObroVo_Models;

public class AppDbContext(DbContextOptions<AppDbContext> options) : IdentityUserContext<User, Guid>(options)
{
	public DbSet<Session> Sessions => Set<Session>();
	public DbSet<Role> Roles => Set<Role>();
	public DbSet<Category> Categories => Set<Category>();
	public DbSet<Product> Products => Set<Product>();
	public DbSet<ProductExpireDate> ProductExpireDates => Set<ProductExpireDate>();
	public DbSet<ProductItem> ProductItems => Set<ProductItem>();
	public DbSet<Plan> Plans => Set<Plan>();
	public DbSet<PlanProduct> PlanProducts => Set<PlanProduct>();
	public DbSet<Order> Orders => Set<Order>();
	public DbSet<OrderItem> OrderItems => Set<OrderItem>();
	public DbSet<BankTransaction> BankTransactions => Set<BankTransaction>();
	public DbSet<Notification> Notifications => Set<Notification>();

	protected override void OnModelCreating(ModelBuilder builder)
	{
		// This must run first so Identity's own mapping exists before the custom User
		// relationships are added.
		base.OnModelCreating(builder);
		builder.Entity<User>().HasMany(u => u.Roles).WithMany();
		builder.Entity<User>().HasMany(u => u.Favorites).WithMany(p => p.FavoredBy);
		// Deleting a plan clears PlanId on its users instead of deleting them.
		builder.Entity<User>().HasOne(u => u.Plan).WithMany(p => p.Users).OnDelete(DeleteBehavior.SetNull);
	}
}
