/*
 * Lets website clients record a bank transaction and list bank transactions filtered by status,
 * text, value and date range, with optional sorting, passing everything to the injected payment
 * repository.
 */
using ObroVo_DTO.Payment;
using ObroVo_Repositories.PaymentRepository;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class WebsitePaymentController : ControllerBase
    {
        private readonly IPaymentRepository repository;

		public WebsitePaymentController(IPaymentRepository repository)
		{
			this.repository = repository;
		}

        [HttpPost]
        public async Task<IActionResult> AddBankTransaction(BankTransactionFormDto formDto)
        {
            await repository.AddBankTransaction(formDto);

            return Ok();
        }
		[HttpGet]
		public async Task<IActionResult> GetAllBankTransaction(
					 [FromQuery] List<BankTransactionStatus> bankTransactionStatus,
					 string? search, double? value, DateTime? from, DateTime? to,
						 int pageSize = 20, int pageNum = 0,
						  BankTransactionSort? bankTransactionSort =default,
						   bool? isAsc = default)
		{
			// Named arguments keep each value in its proper slot whatever the repository's
			// parameter order; sort and direction stay null when not given.
			var result = await repository.GetAllBankTransactionAsync(pageSize: pageSize, pageNum: pageNum, bankTransactionStatus: bankTransactionStatus,
						  bankTransactionSort: bankTransactionSort, isAsc: isAsc, search: search,
						  value: value, from: from, to: to);

			return Ok(result);
		}
	}
}
