/*
 * A user account row: login identity, name, role, optional department and manager, and audit
 * fields. KYC, education and salary components live in tables of their own, keyed by UserId.
 */
namespace ReportingApp.Domain.Entities;

public class User
{
    public int Id { get; set; }
    public string Username { get; set; } = null!;
    public string Email { get; set; } = null!;
    /// <summary>
    /// Only a hash is stored; requests carry the plain password.
    /// </summary>
    public string PasswordHash { get; set; } = null!;
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? PhoneNumber { get; set; }
    public int RoleId { get; set; }
    public int? DepartmentId { get; set; }
    /// <summary>
    /// Id of another User row, or null when the user has no manager.
    /// </summary>
    public int? ManagerId { get; set; }
    public bool IsActive { get; set; } = true;
    public decimal? Salary { get; set; }
    public DateTime? HireDate { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// User ids, not names.
    /// </summary>
    public int? CreatedBy { get; set; }
    public int? UpdatedBy { get; set; }
}
