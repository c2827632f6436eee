/*
 * Shared enums for roles, statuses and list sort keys.
 */
namespace ObroVo_SharedKernal.Enum;

public enum UserRoleType { SuperAdmin, Employee, NormalUser, Company }
/// <summary>
/// Waiting is the zero value, so it is the default of any AccountStatus left unset.
/// </summary>
public enum AccountStatus { Waiting, Accepted, Rejected, DeActive }
public enum OrderStatus { Pending, Accepted, Rejected }
/// <summary>
/// Only Accepted transactions count toward a client's balance.
/// </summary>
public enum BankTransactionStatus { Pending, Accepted, Rejected, Removed }
public enum EmployeeSort { Name, Email, CreationDate }
public enum NormalUserSort { Name, CreationDate }
public enum CompanySort { Name, CreationDate }
public enum PlanSort { Name, CreationDate }
public enum ProductSort { From, CreationDate, Name, Price }
public enum OrderSort { CreationDate, TotalPrice }
public enum OrderLogSort { PayDate, TotalPrice }
public enum BankTransactionSort { PaymentDate, Value, CreationDate }
