/*
 * Sends plain mail through an SMTP host and port read from configuration, and turns a failed
 * Identity result into a ValidException.
 */
using System.Net.Mail;

namespace ObroVo_SharedKernal.Helper;

public static class MailHelper
{
	public static async Task SendEmailAsync(IConfiguration configuration, string to, string subject, string body)
	{
		using var client = new SmtpClient(configuration["Email:Host"], int.Parse(configuration["Email:Port"]!));
		await client.SendMailAsync(new MailMessage(configuration["Email:From"]!, to, subject, body));
	}
}

public static class IdentityHelper
{
	public static void ThrowIfFailed(this IdentityResult result)
	{
		// All error descriptions are joined by single spaces into one message.
		if (!result.Succeeded) throw new ValidException(string.Join(" ", result.Errors.Select(e => e.Description)));
	}
}
