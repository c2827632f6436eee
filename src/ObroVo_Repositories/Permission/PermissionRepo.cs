/*
 * Handles staff accounts for the dashboard: sign-in with a captcha check and token, employee
 * create, update, delete and listing, and role management. Employee accounts go through
 * UserManager, while roles and role links go through db directly. Employee writes share
 * FillEmployeeAsync, which copies form fields and replaces the role set through SetRolesAsync.
 * Lookups for changes use FindEmployeeAsync, which matches only users of type Employee and loads
 * their roles.
 */
using System.Text.Json;
using ObroVo_DTO.Employee;
using ObroVo_DTO.Permission;

namespace ObroVo_Repositories.Permission;

public class PermissionRepo(AppDbContext db, UserManager<User> userManager, IConfiguration configuration, IHttpContextAccessor accessor,
	IHttpClientFactory httpClientFactory, IStringLocalizer<SharedResource> localizer) : IPermissionRepo
{
	private static readonly Expression<Func<Role, RoleDto>> ToRoleDto = r => new RoleDto
	{
		Id = r.Id, Name = r.Name, HasLog = r.HasLog, HasUser = r.HasUser, HasPlan = r.HasPlan, HasOrder = r.HasOrder, HasProduct = r.HasProduct,
		HasEmployee = r.HasEmployee, HasCategory = r.HasCategory, HasWaitingBoard = r.HasWaitingBoard, HasBankTransaction = r.HasBankTransaction
	};

	/// <summary>
	/// Roles are mapped through ToRoleDto via AsQueryable so the stored expression can be reused
	/// inside this query.
	/// </summary>
	private static readonly Expression<Func<User, EmployeeDto>> ToEmployeeDto = u => new EmployeeDto
	{
		Id = u.Id, Email = u.Email, FullName = u.FullName, PhoneNumber = u.PhoneNumber, IsActive = u.IsActive, UserType = u.UserType,
		Roles = u.Roles.AsQueryable().Select(ToRoleDto).ToList()
	};

	public async Task<EmployeeDto> SignInIntoDashboardAsync(string email, string password, string reCaptchaResponse)
	{
		// The captcha is verified first, so no user lookup happens after a failed captcha; the URL
		// and secret come from configuration.
		var check = await httpClientFactory.CreateClient().PostAsync(configuration["ReCaptcha:Url"], new FormUrlEncodedContent(
			new Dictionary<string, string?> { ["secret"] = configuration["ReCaptcha:Secret"], ["response"] = reCaptchaResponse }));
		if (!JsonDocument.Parse(await check.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean())
			throw new ValidException(localizer[ErrorMessages.ReCaptchaFailed]);
		var user = await userManager.FindByEmailAsync(email);
		// An unknown email, a non-staff user type and a wrong password all raise the same error,
		// so the reply does not show which of them failed.
		if (user?.UserType is not (UserRoleType.SuperAdmin or UserRoleType.Employee) || !await userManager.CheckPasswordAsync(user, password))
			throw new ValidException(localizer[ErrorMessages.WrongCredentials]);
		// Checked only after the password, so an inactive account gets its own error only when the
		// credentials are correct.
		if (!user.IsActive) throw new AccessViolationException(localizer[ErrorMessages.UserInActive]);
		var dto = await db.Users.Where(u => u.Id == user.Id).Select(ToEmployeeDto).FirstAsync();
		dto.Token = TokenHelper.CreateToken(configuration, user.Id, user.UserType);
		return dto;
	}

	public async Task AddEmployeeAsync(EmployeeFormDto formDto)
	{
		// New employees are created already accepted and with a confirmed email.
		var user = new User { UserType = UserRoleType.Employee, AccountStatus = AccountStatus.Accepted, EmailConfirmed = true };
		// Fields and roles are filled first; a null password is then passed to CreateAsync as an
		// empty string, so UserManager's password validation decides the outcome.
		await FillEmployeeAsync(user, formDto);
		(await userManager.CreateAsync(user, formDto.Password ?? "")).ThrowIfFailed();
	}

	public async Task UpdateEmployeeAsync(EmployeeFormDto formDto)
	{
		// Only users of type Employee are found here, so super admins cannot be edited through
		// this method.
		var user = await FindEmployeeAsync(formDto.Id ?? Guid.Empty);
		await FillEmployeeAsync(user, formDto);
		(await userManager.UpdateAsync(user)).ThrowIfFailed();
		// The password changes only when a new one is given; a freshly generated reset token lets
		// it be replaced without the old password.
		if (!string.IsNullOrEmpty(formDto.Password))
			(await userManager.ResetPasswordAsync(user, await userManager.GeneratePasswordResetTokenAsync(user), formDto.Password)).ThrowIfFailed();
	}

	private async Task FillEmployeeAsync(User user, EmployeeFormDto formDto)
	{
		// Email and user name are kept equal.
		user.Email = user.UserName = formDto.Email;
		user.FullName = formDto.FullName;
		user.PhoneNumber = formDto.PhoneNumber;
		user.IsActive = formDto.IsActive;
		await SetRolesAsync(user, formDto.RoleIds);
	}

	private async Task SetRolesAsync(User user, List<Guid> roleIds)
	{
		// Clearing removes existing links only because callers load Roles first, as
		// FindEmployeeAsync does; ids matching no role are dropped silently, and a repeated id
		// adds its role once.
		user.Roles.Clear();
		user.Roles.AddRange(await db.Roles.Where(r => roleIds.Contains(r.Id)).ToListAsync());
	}

	private async Task<User> FindEmployeeAsync(Guid id) =>
		await db.Users.Include(u => u.Roles).FirstOrDefaultAsync(u => u.Id == id && u.UserType == UserRoleType.Employee)
		?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	/// <summary>
	/// Uses the same Employee-only lookup as updates, then UserManager deletes the account.
	/// </summary>
	public async Task RemoveEmployeeAsync(Guid employeeId) => (await userManager.DeleteAsync(await FindEmployeeAsync(employeeId))).ThrowIfFailed();

	public async Task<CommonResponseDto<List<EmployeeDto>>> GetAllEmployeeAsync(int pageSize, int pageNum, EmployeeSort? employeeSort, bool? isAsc,
		string? search, bool? isActive, List<Guid>? roleIds)
	{
		var employees = Filter(search, isActive, roleIds);
		employees = employeeSort switch
		{
			EmployeeSort.Name => employees.SortBy(u => u.FullName, isAsc),
			EmployeeSort.Email => employees.SortBy(u => u.Email, isAsc),
			_ => employees.SortBy(u => u.CreationDate, isAsc)
		};
		return new() { Data = await employees.Page(pageSize, pageNum).Select(ToEmployeeDto).ToListAsync() };
	}

	/// <summary>
	/// Search matches name, email or phone; a role list keeps employees holding any of the listed
	/// roles, and a null or empty list disables that filter.
	/// </summary>
	private IQueryable<User> Filter(string? search, bool? isActive, List<Guid>? roleIds) =>
		db.Users.Where(u => u.UserType == UserRoleType.Employee)
			.Where(u => string.IsNullOrEmpty(search) || u.FullName!.Contains(search) || u.Email!.Contains(search) || u.PhoneNumber!.Contains(search))
			.Where(u => isActive == null || u.IsActive == isActive)
			.Where(u => roleIds == null || roleIds.Count == 0 || u.Roles.Any(r => roleIds.Contains(r.Id)));

	public async Task<CommonResponseDto<EmployeeDto>> GetEmployeeAsync(Guid id) => new()
	{
		Data = await db.Users.Where(u => u.Id == id && u.UserType == UserRoleType.Employee).Select(ToEmployeeDto).FirstOrDefaultAsync()
			   ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
	};

	/// <summary>
	/// Exports one flattened row per employee, role names joined by ", ", newest first, with the
	/// listing's filters but no paging.
	/// </summary>
	public async Task<(FileDto file, MemoryStream stream)> ExportEmployeeToExcelAsync(string? search, bool? isActive, List<Guid>? roleIds) =>
		ExcelHelper.Export(await Filter(search, isActive, roleIds).OrderByDescending(u => u.CreationDate)
			.Select(u => new { u.FullName, u.Email, u.PhoneNumber, u.IsActive, Roles = string.Join(", ", u.Roles.Select(r => r.Name)), u.CreationDate })
			.ToListAsync(), "Employees");

	public async Task AddAsync(RoleFormDto formDto)
	{
		db.Roles.Add(Fill(new Role(), formDto));
		await db.SaveChangesAsync();
	}

	public async Task UpdateAsync(RoleFormDto formDto, Guid id)
	{
		Fill(await FindRoleAsync(id), formDto);
		await db.SaveChangesAsync();
	}

	/// <summary>
	/// Returns the role so AddAsync can pass the filled new role straight to Add.
	/// </summary>
	private static Role Fill(Role role, RoleFormDto formDto)
	{
		role.Name = formDto.Name;
		role.HasLog = formDto.HasLog;
		role.HasUser = formDto.HasUser;
		role.HasPlan = formDto.HasPlan;
		role.HasOrder = formDto.HasOrder;
		role.HasProduct = formDto.HasProduct;
		role.HasEmployee = formDto.HasEmployee;
		role.HasCategory = formDto.HasCategory;
		role.HasWaitingBoard = formDto.HasWaitingBoard;
		role.HasBankTransaction = formDto.HasBankTransaction;
		return role;
	}

	private async Task<Role> FindRoleAsync(Guid id) => await db.Roles.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task RemoveAsync(Guid id)
	{
		db.Roles.Remove(await FindRoleAsync(id));
		await db.SaveChangesAsync();
	}

	public async Task<CommonResponseDto<List<RoleDto>>> GetAllAsync(string? search) => new()
	{
		Data = await db.Roles.Where(r => string.IsNullOrEmpty(search) || r.Name.Contains(search)).OrderBy(r => r.Name).Select(ToRoleDto).ToListAsync()
	};

	public async Task<CommonResponseDto<RoleDto>> GetAsync(Guid id) => new()
	{
		Data = await db.Roles.Where(r => r.Id == id).Select(ToRoleDto).FirstOrDefaultAsync() ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
	};

	public async Task ChangeEmployeeRoleAsync(Guid userId, List<Guid> roleIds)
	{
		// Role links are replaced, not merged, so ids left out are unlinked.
		await SetRolesAsync(await FindEmployeeAsync(userId), roleIds);
		await db.SaveChangesAsync();
	}

	public async Task<CommonResponseDto<List<RoleDto>>> GetEmployeeRoleAsync(Guid? userId = null)
	{
		// Without userId this reads the signed-in user's roles, and no user type check is made.
		var id = userId ?? accessor.GetUserId();
		return new() { Data = await db.Users.Where(u => u.Id == id).SelectMany(u => u.Roles).Select(ToRoleDto).ToListAsync() };
	}

	public async Task<CommonResponseDto<EmployeeDto>> GetCurrentUserInfoAsync()
	{
		var id = accessor.GetUserId();
		return new()
		{
			Data = await db.Users.Where(u => u.Id == id && (u.UserType == UserRoleType.SuperAdmin || u.UserType == UserRoleType.Employee))
					   .Select(ToEmployeeDto).FirstOrDefaultAsync() ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
		};
	}

	public Task<bool> CheckIfEmployeeActiveAsync(Guid userId) => db.Users.AnyAsync(u => u.Id == userId && u.IsActive);
}
