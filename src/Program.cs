/*
 * Configures the web API with MariaDB through EF Core, Identity user storage, JWT bearer
 * authentication, localization and one scoped repository per area. It then builds the middleware
 * pipeline and runs it. The database schema is created at startup when missing.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using ObroVo_Repositories.Authentication;
using ObroVo_Repositories.Category;
using ObroVo_Repositories.Order;
using ObroVo_Repositories.PaymentRepository;
using ObroVo_Repositories.Permission;
using ObroVo_Repositories.Plan;
using ObroVo_Repositories.Settings;
using ObroVo_Repositories.Wallet;
using SelviVo.Middleware;

var builder = WebApplication.CreateBuilder(args);

// Non-nullable reference properties are not treated as implicitly required, so requests may leave
// them out.
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddDbContext<AppDbContext>(options =>
	options.UseMySql(builder.Configuration.GetConnectionString("Default"), new MariaDbServerVersion(new Version(10, 11))));
// Unique e-mails make a second sign-up with a taken address fail.
builder.Services.AddIdentityCore<User>(options => options.User.RequireUniqueEmail = true)
	.AddEntityFrameworkStores<AppDbContext>()
	.AddDefaultTokenProviders();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
	.AddJwtBearer(options => options.TokenValidationParameters = TokenHelper.Parameters(builder.Configuration));
builder.Services.AddLocalization();
builder.Services.AddMemoryCache();
builder.Services.AddHttpContextAccessor();
builder.Services.AddHttpClient();
builder.Services.AddSingleton<ErrorHandlerMiddleware>();
builder.Services.AddSingleton<AuthorizationMiddleware>();

builder.Services.AddScoped<IAuthenticationRepository, AuthenticationRepository>();
builder.Services.AddScoped<IPermissionRepo, PermissionRepo>();
builder.Services.AddScoped<ICategoryRepository, CategoryRepository>();
builder.Services.AddScoped<IProductRepository, ProductRepository>();
builder.Services.AddScoped<INotificationRepo, NotificationRepo>();
builder.Services.AddScoped<IPlanRepo, PlanRepo>();
builder.Services.AddScoped<IPaymentRepository, PaymentRepository>();
builder.Services.AddScoped<IWalletRepository, WalletRepository>();
builder.Services.AddScoped<IOrderRepository, OrderRepository>();
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<ISettingsRepo, SettingsRepo>();

var app = builder.Build();

// EnsureCreated builds tables only when the database has none; it does not change an existing
// schema.
using (var scope = app.Services.CreateScope())
	scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();

// First in the pipeline, so exceptions from every later step pass through it.
app.UseMiddleware<ErrorHandlerMiddleware>();
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
// Runs after UseAuthentication, so the request's user is already set from the bearer token.
app.UseMiddleware<AuthorizationMiddleware>();
app.MapControllers();

app.Run();

public partial class Program;
