/*
 * One line of the yearly sales log: an item of an accepted order, where TotalPrice is Quantity
 * times Price as GetLogByYearAsync projects it.
 */
namespace ObroVo_DTO.Log;

public class OrderLogDto
{
	public Guid OrderId { get; set; }
	public DateTime? PayDate { get; set; }
	public string? UserName { get; set; }
	public string? ProductName { get; set; }
	public string? CategoryName { get; set; }
	public int Quantity { get; set; }
	public double Price { get; set; }
	public double TotalPrice { get; set; }
}
