/*
 * Handles the account lifecycle on an Identity-backed store. Sign-ups go through CreateAsync,
 * which stores any document and queues staff notifications. Clients then confirm their e-mail and
 * log in, and each log-in is tied to one active Session whose id goes into the token. Rejected
 * clients resubmit with their credentials, and ResetAllSessionAsync frees a session that is still
 * active. The last two methods let other code test a user's Accepted status and a session's
 * activity.
 */
using ObroVo_DTO.Auth;

namespace ObroVo_Repositories.Authentication;

public class AuthenticationRepository(AppDbContext db, UserManager<User> userManager, IConfiguration configuration,
	IHttpContextAccessor accessor, IWebHostEnvironment environment, IStringLocalizer<SharedResource> localizer) : IAuthenticationRepository
{
	/// <summary>
	/// Only allowed while no super admin exists, so the first call creates the single one and later
	/// calls fail with NoAccess. That account starts accepted, active and confirmed.
	/// </summary>
	public async Task<IdentityResult> SignUpSuperAdmin(SuperAdminFormDto formDto)
	{
		if (await db.Users.AnyAsync(u => u.UserType == UserRoleType.SuperAdmin))
			return IdentityResult.Failed(new IdentityError { Description = localizer[ErrorMessages.NoAccess] });
		return await CreateAsync(new User { Email = formDto.Email, FullName = formDto.FullName, UserType = UserRoleType.SuperAdmin,
			AccountStatus = AccountStatus.Accepted, IsActive = true, EmailConfirmed = true }, formDto.Password, null);
	}

	/// <summary>
	/// Clients start with no AccountStatus set, IsActive false and an unconfirmed e-mail, so they
	/// must confirm the e-mail before LogInUser accepts them.
	/// </summary>
	public Task<IdentityResult> SignUpNormalUser(NormalUserFormDto formDto) =>
		CreateAsync(new User { Email = formDto.Email, FullName = formDto.FullName, PhoneNumber = formDto.PhoneNumber,
			UserType = UserRoleType.NormalUser }, formDto.Password, formDto.Document);

	public Task<IdentityResult> SignUpCompany(CompanyFormDto formDto) =>
		CreateAsync(new User { Email = formDto.Email, CompanyName = formDto.CompanyName, PhoneNumber = formDto.PhoneNumber,
			UserType = UserRoleType.Company }, formDto.Password, formDto.Document);

	/// <summary>
	/// The Identity user name mirrors the e-mail, so Identity's user-name rules apply to it. A
	/// document, if given, is saved under the web root and its path is stored. Staff notifications
	/// are only added to the context at this step, not saved.
	/// </summary>
	private async Task<IdentityResult> CreateAsync(User user, string password, IFormFile? document)
	{
		user.UserName = user.Email;
		user.Document = await document.SaveFileAsync(environment.WebRootPath);
		if (user.UserType != UserRoleType.SuperAdmin) NotificationRepo.NotifyStaff(db, "New sign-up", $"{user.Email} waits for review.");
		return await userManager.CreateAsync(user, password);
	}

	/// <summary>
	/// The order of checks matters: credentials, then a confirmed e-mail, then the
	/// one-active-session rule. The session is saved before the token is built, so its Id exists
	/// and CheckIfUserSignInAsync can find it.
	/// </summary>
	public async Task<UserDto> LogInUser(LogInFormDto formDto)
	{
		var user = await FindClientAsync(formDto.Email, formDto.Password);
		if (!user.EmailConfirmed) throw new NotConfirmAccountException(localizer[ErrorMessages.NotConfirmed]);
		if (await db.Sessions.AnyAsync(s => s.UserId == user.Id && s.IsActive))
			throw new AlreadySignInException(localizer[ErrorMessages.AlreadySignIn]);
		var session = db.Sessions.Add(new Session { UserId = user.Id, IsActive = true }).Entity;
		await db.SaveChangesAsync();
		var dto = await db.Users.Where(u => u.Id == user.Id).Select(UserRepository.ToDto).FirstAsync();
		dto.Token = TokenHelper.CreateToken(configuration, user.Id, user.UserType, session.Id);
		return dto;
	}

	private async Task<User> FindClientAsync(string email, string password)
	{
		var user = await userManager.FindByEmailAsync(email);
		// A missing user gives a null UserType, which fails the pattern. Unknown e-mails, staff
		// accounts and wrong passwords therefore all get the same WrongCredentials error.
		if (user?.UserType is not (UserRoleType.NormalUser or UserRoleType.Company) || !await userManager.CheckPasswordAsync(user, password))
			throw new ValidException(localizer[ErrorMessages.WrongCredentials]);
		return user;
	}

	public async Task LogOutAsync()
	{
		// Without a parsable sessionid claim nothing happens. Otherwise the update runs directly
		// in the database, without SaveChangesAsync.
		if (Guid.TryParse(accessor.HttpContext?.User.FindFirst("sessionid")?.Value, out var sessionId))
			await db.Sessions.Where(s => s.Id == sessionId).ExecuteUpdateAsync(s => s.SetProperty(x => x.IsActive, false));
	}

	/// <summary>
	/// Needs the password, then deactivates every session of the user so that LogInUser's
	/// active-session check passes again.
	/// </summary>
	public async Task ResetAllSessionAsync(string email, string password)
	{
		var user = await FindClientAsync(email, password);
		await db.Sessions.Where(s => s.UserId == user.Id).ExecuteUpdateAsync(s => s.SetProperty(x => x.IsActive, false));
	}

	public Task ReSubmitNormalUserAsync(NormalUserFormDto formDto) => ReSubmitAsync(formDto.Email, formDto.Password, formDto.Document, user =>
	{
		user.FullName = formDto.FullName;
		user.PhoneNumber = formDto.PhoneNumber;
	});

	public Task ReSubmitCompanyAsync(CompanyFormDto formDto) => ReSubmitAsync(formDto.Email, formDto.Password, formDto.Document, user =>
	{
		user.CompanyName = formDto.CompanyName;
		user.PhoneNumber = formDto.PhoneNumber;
	});

	/// <summary>
	/// Only Rejected accounts may resubmit. A new document replaces the old path, and with none the
	/// old one stays. The account returns to Waiting with its reason cleared, and a failed Identity
	/// update throws through ThrowIfFailed.
	/// </summary>
	private async Task ReSubmitAsync(string email, string password, IFormFile? document, Action<User> update)
	{
		var user = await FindClientAsync(email, password);
		if (user.AccountStatus != AccountStatus.Rejected) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		update(user);
		user.Document = await document.SaveFileAsync(environment.WebRootPath) ?? user.Document;
		user.AccountStatus = AccountStatus.Waiting;
		user.RejectReason = null;
		NotificationRepo.NotifyStaff(db, "Resubmission", $"{user.Email} sent its form again.");
		(await userManager.UpdateAsync(user)).ThrowIfFailed();
	}

	public async Task ChangePasswordAsync(ResetPasswordDto formDto)
	{
		var user = await userManager.FindByIdAsync(accessor.GetUserId().ToString()) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);
		(await userManager.ChangePasswordAsync(user, formDto.OldPassword, formDto.NewPassword)).ThrowIfFailed();
	}

	public async Task RequestResetPasswordAsync(string email)
	{
		var user = await FindByEmailAsync(email);
		// The raw reset token is the mail body; ResetPasswordAsync takes it back together with the
		// e-mail.
		await MailHelper.SendEmailAsync(configuration, email, "Reset password", await userManager.GeneratePasswordResetTokenAsync(user));
	}

	public async Task ResetPasswordAsync(string email, string token, string newPassword) =>
		(await userManager.ResetPasswordAsync(await FindByEmailAsync(email), token, newPassword)).ThrowIfFailed();

	public async Task RequestConfirmEmailAsync(string email)
	{
		var user = await FindByEmailAsync(email);
		await MailHelper.SendEmailAsync(configuration, email, "Confirm e-mail", await userManager.GenerateEmailConfirmationTokenAsync(user));
	}

	public async Task ConfirmEmailAsync(string email, string token) =>
		(await userManager.ConfirmEmailAsync(await FindByEmailAsync(email), token)).ThrowIfFailed();

	private async Task<User> FindByEmailAsync(string email) =>
		await userManager.FindByEmailAsync(email) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public Task<string> RefreshToken(string oldToken)
	{
		// Only the old token is validated. Its sessionid claim, when present, is copied into the
		// new token without checking whether the session is still active.
		var principal = TokenHelper.ReadToken(configuration, oldToken) ?? throw new ValidException(localizer[ErrorMessages.InvalidToken]);
		var sessionId = principal.FindFirst("sessionid")?.Value;
		return Task.FromResult(TokenHelper.CreateToken(configuration, principal.GetUserId(), principal.GetUserRole()!.Value,
			sessionId == null ? null : Guid.Parse(sessionId)));
	}

	/// <summary>
	/// Active here means AccountStatus Accepted; IsActive is not consulted.
	/// </summary>
	public Task<bool> CheckIfUserActiveAsync(Guid userId) =>
		db.Users.AnyAsync(u => u.Id == userId && u.AccountStatus == AccountStatus.Accepted);

	public Task<bool> CheckIfUserSignInAsync(Guid sessionId) => db.Sessions.AnyAsync(s => s.Id == sessionId && s.IsActive);
}
