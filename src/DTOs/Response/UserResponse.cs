/*
 * A user as returned to callers. It carries the User fields except the password hash and the audit
 * fields, plus role, department and manager names. It also carries the KYC, education and salary
 * data from their own tables.
 */
namespace ReportingApp.Application.DTOs.Response;

public class UserResponse
{
    public int Id { get; set; }
    public string Username { get; set; } = null!;
    public string Email { get; set; } = null!;
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? PhoneNumber { get; set; }
    public int RoleId { get; set; }
    /// <summary>
    /// Resolved from RoleId; never null, since every user has a role.
    /// </summary>
    public string RoleName { get; set; } = null!;
    public int? DepartmentId { get; set; }
    /// <summary>
    /// Null when DepartmentId is null.
    /// </summary>
    public string? DepartmentName { get; set; }
    public int? ManagerId { get; set; }
    /// <summary>
    /// Null when ManagerId is null.
    /// </summary>
    public string? ManagerName { get; set; }
    public bool IsActive { get; set; }
    public decimal? Salary { get; set; }
    public DateTime? HireDate { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public DateTime CreatedAt { get; set; }

    // KYC documents
    public string? PAN { get; set; }
    public string? PanImage { get; set; }
    public string? AadharCard { get; set; }
    public string? AadharImage { get; set; }

    // JSON list of EducationDto
    public string? Education { get; set; }

    // Salary components
    public decimal? PerKmCharges { get; set; }
    public decimal? DA { get; set; }
    public decimal? TA { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HRA { get; set; }
    public decimal? MedicalAllowance { get; set; }
    public decimal? OtherAllowances { get; set; }
    public decimal? PFDeduction { get; set; }
    public decimal? OtherDeductions { get; set; }
}
