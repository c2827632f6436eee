/*
 * Order shapes. AddOrderFormDto is one requested line, and AddAsync takes a list of them. OrderDto
 * is an order summary, and OrderDetailsDto is one item whose Codes list is filled for staff and
 * left empty for the website.
 */
namespace ObroVo_DTO.Order;

public class AddOrderFormDto
{
	public Guid ProductId { get; set; }
	public int Quantity { get; set; }
}

public class OrderDto
{
	public Guid Id { get; set; }
	public Guid UserId { get; set; }
	public string? UserName { get; set; }
	public OrderStatus Status { get; set; }
	public double TotalPrice { get; set; }
	public string? Note { get; set; }
	public DateTime CreationDate { get; set; }
	public DateTime? PayDate { get; set; }
}

public class OrderDetailsDto
{
	public Guid ProductId { get; set; }
	public string? ProductName { get; set; }
	public int Quantity { get; set; }
	public double Price { get; set; }
	public List<string> Codes { get; set; } = [];
}
