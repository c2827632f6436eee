/*
 * Exception types that only carry a message. Repositories throw NotFoundException with a localized
 * text when a record is missing or is of the wrong kind.
 */
namespace ObroVo_SharedKernal.Exceptions;

public class ValidException(string message) : Exception(message);
public class NotFoundException(string message) : Exception(message);
public class UnauthorizedException(string message) : Exception(message);
public class MethodNotAllowedException(string message) : Exception(message);
public class NotConfirmAccountException(string message) : Exception(message);
public class AlreadySignInException(string message) : Exception(message);
