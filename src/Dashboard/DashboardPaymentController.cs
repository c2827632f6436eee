/*
 * Serves dashboard endpoints for bank transactions and wallet top-ups, splitting work between two
 * injected repositories: the payment repository accepts, rejects, lists, edits, removes and
 * exports bank transactions, while the wallet repository handles adding balance. Every write
 * returns an empty 200 once its repository call completes.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Payment;
using ObroVo_Repositories.PaymentRepository;
using ObroVo_Repositories.Wallet;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardPaymentController : ControllerBase
    {
        private readonly IPaymentRepository repository;
        /// <summary>
        /// Used only by AddBalance; every other action goes through the payment repository.
        /// </summary>
        private readonly IWalletRepository walletRepository;

        public DashboardPaymentController(IPaymentRepository repository, IWalletRepository walletRepository)
        {
            this.repository = repository;
            this.walletRepository = walletRepository;
        }
        [HttpPost]
        public async Task<IActionResult> AcceptBankTransaction(Guid Id)
        {
            await repository.AcceptBankTransaction(Id);
            return Ok();
        }
        [HttpGet]
        public async Task<IActionResult> GetAllBankTransaction(Guid? userId,[FromQuery] List<BankTransactionStatus>? bankTransactionStatus, string? search,
            double? value,DateTime? from,DateTime? to, int pageSize = 20, int pageNum = 0,BankTransactionSort? bankTransactionSort = null,bool? isAsc = null)
        {
            // Omitted paging defaults to 20 rows from page 0, and bankTransactionStatus binds from
            // repeated query keys such as bankTransactionStatus=x&bankTransactionStatus=y; the
            // repository takes userId and paging before the status filter, sort and dates.
            CommonResponseDto<IEnumerable<BankTransactionDto>> res =
            await repository.GetAllBankTransactionAsync(userId, pageSize, pageNum, bankTransactionStatus,bankTransactionSort,isAsc,search ,value , from, to);
            return Ok(res);
        }
        [HttpDelete]
        public async Task<IActionResult> RejectBankTransaction(Guid Id, string? Message)
        {
            await repository.RejectBankTransaction(Id, Message);
            return Ok();
        }
        [HttpPost]
        public async Task<IActionResult> AddBalance(Guid UserId, double Value , string transactionNumber ,DateTime paymentDate)
        {
            // Value arrives as a double from the query string, and a paymentDate that cannot be
            // parsed as a DateTime fails model validation with a 400.
            await walletRepository.AddBalance(UserId, Value,transactionNumber,paymentDate);
            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> RemoveBankTransaction(Guid id,string reason)
        {
            await repository.RemoveAsync(id, reason);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> UpdateBankTransaction(Guid id, string transactionNumber, DateTime paymentDay,
            double value, BankTransactionStatus bankTransactionStatus ,string reason)
        {
            await repository.UpdateAsync(id, transactionNumber, paymentDay, value, bankTransactionStatus, reason);
            return Ok();
        }



        [HttpGet]
        public async Task<IActionResult> ExportWalletToExcel(Guid? userId,[FromQuery] List<BankTransactionStatus>? bankTransactionStatus, string? search,
            double? value,DateTime? from,DateTime? to)
        {
            // Takes the same filters as GetAllBankTransaction without paging or sorting, and
            // streams the repository's spreadsheet back as a download.
            var (file, stream) = await repository.ExportWalletToExcelAsync(userId, bankTransactionStatus, search, value, from, to);
            return File(stream, file.ContentType, file.FileName);

        }



    }
}
