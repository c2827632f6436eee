/*
 * Bank transfer shapes. The form holds the transaction number, payment date and amount; the view
 * adds the owner, the review Status, an optional Reason and the creation time.
 */
namespace ObroVo_DTO.Payment;

public class BankTransactionFormDto
{
	public string TransactionNumber { get; set; } = "";
	public DateTime PaymentDate { get; set; }
	public double Value { get; set; }
}

public class BankTransactionDto
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public string? UserName { get; set; }
	public string? TransactionNumber { get; set; }
	public DateTime PaymentDate { get; set; }
	public double Value { get; set; }
	public BankTransactionStatus Status { get; set; }
	public string? Reason { get; set; }
	public DateTime CreationDate { get; set; }
}
