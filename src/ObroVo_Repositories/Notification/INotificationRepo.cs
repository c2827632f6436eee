/*
 * A caller-scoped notification contract: list, mark read, unread counts, and setting the caller's
 * FCM token and language. The user and employee variants share one implementation.
 */
using ObroVo_DTO.Notification;

namespace ObroVo_Repositories.Notification;

public interface INotificationRepo
{
	Task<CommonResponseDto<List<NotificationDto>>> GetAllAsync(int pageSize, int pageNum);
	Task ReadOneAsync(Guid id);
	Task ReadAllAsync();
	Task ChangeUserFcmTokenAsync(string fcmToken);
	Task ChangeUserLanguageAsync(string language);
	Task<CommonResponseDto<int>> GetUnReadCountForUserAsync();
	Task ChangeEmployeeFcmTokenAsync(string fcmToken);
	Task ChangeEmployeeLanguageAsync(string language);
	Task<CommonResponseDto<int>> GetUnReadCountForEmployeeAsync();
}
