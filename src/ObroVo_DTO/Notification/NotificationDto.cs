/*
 * A notification as listed to its owner, with its read flag.
 */
namespace ObroVo_DTO.Notification;

public class NotificationDto
{
	public Guid Id { get; set; }
	public string? Title { get; set; }
	public string? Body { get; set; }
	public bool IsRead { get; set; }
	public DateTime CreationDate { get; set; }
}
