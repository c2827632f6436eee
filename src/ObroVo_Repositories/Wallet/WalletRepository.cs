/*
 * Credits a client's wallet by storing a bank transaction that is already Accepted, so the balance
 * in UserRepository.ToDto counts it at once. Staff or unknown ids raise NotFound before anything
 * is added.
 */
namespace ObroVo_Repositories.Wallet;

public class WalletRepository(AppDbContext db, IStringLocalizer<SharedResource> localizer) : IWalletRepository
{
	public async Task AddBalance(Guid userId, double value, string transactionNumber, DateTime paymentDate)
	{
		if (!await db.Users.AnyAsync(u => u.Id == userId && (u.UserType == UserRoleType.NormalUser || u.UserType == UserRoleType.Company)))
			throw new NotFoundException(localizer[ErrorMessages.NotFound]);
		db.BankTransactions.Add(new() { UserId = userId, Value = value, TransactionNumber = transactionNumber, PaymentDate = paymentDate, Status = BankTransactionStatus.Accepted });
		await db.SaveChangesAsync();
	}
}
