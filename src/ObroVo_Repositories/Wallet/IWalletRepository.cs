/*
 * Contract for crediting a client's wallet with a recorded bank payment.
 */
namespace ObroVo_Repositories.Wallet;

public interface IWalletRepository
{
	Task AddBalance(Guid userId, double value, string transactionNumber, DateTime paymentDate);
}
