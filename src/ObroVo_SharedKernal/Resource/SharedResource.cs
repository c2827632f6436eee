/*
 * SharedResource is an empty marker that types IStringLocalizer<SharedResource>, and ErrorMessages
 * holds the lookup keys.
 */
namespace ObroVo_SharedKernal.Resource;

public class SharedResource;

public static class ErrorMessages
{
	public const string UserInActive = nameof(UserInActive);
	public const string SessionEnd = nameof(SessionEnd);
	public const string NoAccess = nameof(NoAccess);
	public const string TimeoutError = nameof(TimeoutError);
	/// <summary>
	/// Each constant equals its own name. For example, localizer[ErrorMessages.NotFound] looks up
	/// the key "NotFound", so renaming a constant renames the resource key it needs.
	/// </summary>
	public const string NotFound = nameof(NotFound);
	public const string WrongCredentials = nameof(WrongCredentials);
	public const string NotConfirmed = nameof(NotConfirmed);
	public const string AlreadySignIn = nameof(AlreadySignIn);
	public const string InvalidToken = nameof(InvalidToken);
	public const string InvalidInput = nameof(InvalidInput);
	public const string ReCaptchaFailed = nameof(ReCaptchaFailed);
	public const string NotEnoughStock = nameof(NotEnoughStock);
	public const string NotEnoughBalance = nameof(NotEnoughBalance);
	public const string NotPending = nameof(NotPending);
}
