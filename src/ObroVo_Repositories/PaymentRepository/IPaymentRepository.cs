/*
 * Declares the bank transfer operations: recording a transfer, listing and exporting transfers
 * with filters, answering a pending one, and staff edits or removal.
 */
using ObroVo_DTO.Payment;

namespace ObroVo_Repositories.PaymentRepository;

public interface IPaymentRepository
{
	Task AddBankTransaction(BankTransactionFormDto formDto);
	/// <summary>
	/// Every filter is optional, and a null or empty one does not narrow the result.
	/// </summary>
	Task<CommonResponseDto<IEnumerable<BankTransactionDto>>> GetAllBankTransactionAsync(Guid? userId = null, int pageSize = 20, int pageNum = 0,
		List<BankTransactionStatus>? bankTransactionStatus = null, BankTransactionSort? bankTransactionSort = null, bool? isAsc = null,
		string? search = null, double? value = null, DateTime? from = null, DateTime? to = null);
	Task AcceptBankTransaction(Guid id);
	Task RejectBankTransaction(Guid id, string? message);
	Task RemoveAsync(Guid id, string reason);
	Task UpdateAsync(Guid id, string transactionNumber, DateTime paymentDate, double value, BankTransactionStatus status, string reason);
	/// <summary>
	/// Takes the same filters as the listing but has no paging or sort choice.
	/// </summary>
	Task<(FileDto file, MemoryStream stream)> ExportWalletToExcelAsync(Guid? userId, List<BankTransactionStatus>? bankTransactionStatus, string? search, double? value, DateTime? from, DateTime? to);
}
