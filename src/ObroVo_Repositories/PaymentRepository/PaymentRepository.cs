/*
 * Stores bank transfers reported by users and lets staff answer, edit or remove them. Every read
 * goes through Filter, which narrows the query by optional criteria and forces normal and company
 * users onto their own rows, then projects with ToDto inside the query. Each write loads the row
 * with FindAsync, changes it in memory and persists it with one SaveChangesAsync. Accepting and
 * rejecting share AnswerAsync, which also queues a notification for the owner.
 */
using ObroVo_DTO.Payment;

namespace ObroVo_Repositories.PaymentRepository;

public class PaymentRepository(AppDbContext db, IHttpContextAccessor accessor, IStringLocalizer<SharedResource> localizer) : IPaymentRepository
{
	/// <summary>
	/// Kept as an expression so EF translates it into the SELECT; the user name falls back to
	/// CompanyName when FullName is null.
	/// </summary>
	private static readonly Expression<Func<BankTransaction, BankTransactionDto>> ToDto = t => new BankTransactionDto
	{
		Id = t.Id, UserId = t.UserId, UserName = t.User!.FullName ?? t.User.CompanyName, TransactionNumber = t.TransactionNumber, PaymentDate = t.PaymentDate,
		Value = t.Value, Status = t.Status, Reason = t.Reason, CreationDate = t.CreationDate
	};

	public async Task AddBankTransaction(BankTransactionFormDto formDto)
	{
		// Zero and negative amounts are rejected before anything is tracked, so nothing is saved
		// for them.
		if (formDto.Value <= 0) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		db.BankTransactions.Add(new() { UserId = accessor.GetUserId(), TransactionNumber = formDto.TransactionNumber, PaymentDate = formDto.PaymentDate, Value = formDto.Value });
		// Runs before SaveChangesAsync, so whatever it adds to db is persisted in the same save as
		// the transfer.
		NotificationRepo.NotifyStaff(db, "New bank transfer", $"A transfer of {formDto.Value} ({formDto.TransactionNumber}) waits for review.");
		await db.SaveChangesAsync();
	}

	public async Task<CommonResponseDto<IEnumerable<BankTransactionDto>>> GetAllBankTransactionAsync(Guid? userId = null, int pageSize = 20, int pageNum = 0,
		List<BankTransactionStatus>? bankTransactionStatus = null, BankTransactionSort? bankTransactionSort = null, bool? isAsc = null,
		string? search = null, double? value = null, DateTime? from = null, DateTime? to = null)
	{
		var transactions = Filter(userId, bankTransactionStatus, search, value, from, to);
		// Null or unknown sort values fall back to creation date; sorting happens before Page so
		// page boundaries follow the chosen order.
		transactions = bankTransactionSort switch
		{
			BankTransactionSort.PaymentDate => transactions.SortBy(t => t.PaymentDate, isAsc),
			BankTransactionSort.Value => transactions.SortBy(t => t.Value, isAsc),
			_ => transactions.SortBy(t => t.CreationDate, isAsc)
		};
		return new() { Data = await transactions.Page(pageSize, pageNum).Select(ToDto).ToListAsync() };
	}

	private IQueryable<BankTransaction> Filter(Guid? userId, List<BankTransactionStatus>? statuses, string? search, double? value, DateTime? from, DateTime? to)
	{
		// Normal and company users get their own id here whatever userId was passed, so they can
		// list or export only their own transfers; other roles keep the argument, where null means
		// all users.
		if (accessor.GetUserRole() is UserRoleType.NormalUser or UserRoleType.Company) userId = accessor.GetUserId();
		return db.BankTransactions.Where(t => userId == null || t.UserId == userId)
			.Where(t => statuses == null || statuses.Count == 0 || statuses.Contains(t.Status))
			.Where(t => string.IsNullOrEmpty(search) || t.TransactionNumber.Contains(search))
			.Where(t => value == null || t.Value == value)
			.Where(t => from == null || t.PaymentDate >= from)
			.Where(t => to == null || t.PaymentDate <= to);
	}

	public Task AcceptBankTransaction(Guid id) => AnswerAsync(id, BankTransactionStatus.Accepted, null);

	public Task RejectBankTransaction(Guid id, string? message) => AnswerAsync(id, BankTransactionStatus.Rejected, message);

	private async Task AnswerAsync(Guid id, BankTransactionStatus status, string? reason)
	{
		var transaction = await FindAsync(id);
		// Only pending transfers can be answered, so accepting twice or rejecting an accepted
		// transfer throws NotPending.
		if (transaction.Status != BankTransactionStatus.Pending) throw new ValidException(localizer[ErrorMessages.NotPending]);
		transaction.Status = status;
		transaction.Reason = reason;
		// The status enum name goes into the text, for example "Bank transfer Rejected"; a null
		// reason interpolates as empty.
		db.Notifications.Add(new() { UserId = transaction.UserId, Title = $"Bank transfer {status}", Body = $"Your transfer {transaction.TransactionNumber} was {status}. {reason}" });
		await db.SaveChangesAsync();
	}

	private async Task<BankTransaction> FindAsync(Guid id) =>
		await db.BankTransactions.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task RemoveAsync(Guid id, string reason)
	{
		var transaction = await FindAsync(id);
		// Marks the row Removed rather than deleting it, and unlike AnswerAsync it does not check
		// the current status.
		transaction.Status = BankTransactionStatus.Removed;
		transaction.Reason = reason;
		await db.SaveChangesAsync();
	}

	public async Task UpdateAsync(Guid id, string transactionNumber, DateTime paymentDate, double value, BankTransactionStatus status, string reason)
	{
		var transaction = await FindAsync(id);
		transaction.TransactionNumber = transactionNumber;
		transaction.PaymentDate = paymentDate;
		transaction.Value = value;
		transaction.Status = status;
		transaction.Reason = reason;
		await db.SaveChangesAsync();
	}

	public async Task<(FileDto file, MemoryStream stream)> ExportWalletToExcelAsync(Guid? userId, List<BankTransactionStatus>? bankTransactionStatus, string? search,
		double? value, DateTime? from, DateTime? to) =>
		ExcelHelper.Export(await Filter(userId, bankTransactionStatus, search, value, from, to).OrderByDescending(t => t.CreationDate).Select(ToDto).ToListAsync(), "Wallet");
}
