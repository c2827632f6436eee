/*
 * Each notification belongs to one user. NotifyStaff is static so other repositories can queue a
 * copy for every super admin and employee on their own context. It reads the staff ids at once but
 * only adds rows, so the caller's SaveChangesAsync stores them. All instance methods work on the
 * caller's own notifications or user record, using the id from the HTTP context.
 */
using ObroVo_DTO.Notification;

namespace ObroVo_Repositories.Notification;

public class NotificationRepo(AppDbContext db, IHttpContextAccessor accessor, IStringLocalizer<SharedResource> localizer) : INotificationRepo
{
	public static void NotifyStaff(AppDbContext db, string title, string body) =>
		db.Notifications.AddRange(db.Users.Where(u => u.UserType == UserRoleType.SuperAdmin || u.UserType == UserRoleType.Employee).Select(u => u.Id).ToList()
			.Select(id => new ObroVo_Models.Notification { UserId = id, Title = title, Body = body }));

	private IQueryable<ObroVo_Models.Notification> Mine()
	{
		var userId = accessor.GetUserId();
		return db.Notifications.Where(n => n.UserId == userId);
	}

	public async Task<CommonResponseDto<List<NotificationDto>>> GetAllAsync(int pageSize, int pageNum) => new()
	{
		Data = await Mine().OrderByDescending(n => n.CreationDate).Page(pageSize, pageNum)
			.Select(n => new NotificationDto { Id = n.Id, Title = n.Title, Body = n.Body, IsRead = n.IsRead, CreationDate = n.CreationDate }).ToListAsync()
	};

	public async Task ReadOneAsync(Guid id)
	{
		// Zero updated rows means the id is unknown or belongs to someone else; both cases give
		// NotFound.
		if (await Mine().Where(n => n.Id == id).ExecuteUpdateAsync(n => n.SetProperty(x => x.IsRead, true)) == 0)
			throw new NotFoundException(localizer[ErrorMessages.NotFound]);
	}

	public Task ReadAllAsync() => Mine().ExecuteUpdateAsync(n => n.SetProperty(x => x.IsRead, true));

	public Task ChangeUserFcmTokenAsync(string fcmToken) => ChangeCallerAsync(u => u.FcmToken = fcmToken);

	public Task ChangeUserLanguageAsync(string language) => ChangeCallerAsync(u => u.Language = language);

	/// <summary>
	/// The employee variants behave the same as the user ones; the caller's id decides which record
	/// changes.
	/// </summary>
	public Task ChangeEmployeeFcmTokenAsync(string fcmToken) => ChangeCallerAsync(u => u.FcmToken = fcmToken);

	public Task ChangeEmployeeLanguageAsync(string language) => ChangeCallerAsync(u => u.Language = language);

	private async Task ChangeCallerAsync(Action<User> change)
	{
		var userId = accessor.GetUserId();
		// FirstAsync throws if the caller's user row is missing.
		change(await db.Users.FirstAsync(u => u.Id == userId));
		await db.SaveChangesAsync();
	}

	public async Task<CommonResponseDto<int>> GetUnReadCountForUserAsync() => new() { Data = await Mine().CountAsync(n => !n.IsRead) };

	public Task<CommonResponseDto<int>> GetUnReadCountForEmployeeAsync() => GetUnReadCountForUserAsync();
}
