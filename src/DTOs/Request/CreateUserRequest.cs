/*
 * Input for creating a user, with a plain password, and the KYC, education and salary data kept
 * outside the User row. AutoMapper copies only the members whose names match User onto it.
 */
namespace ReportingApp.Application.DTOs.Request;

public class CreateUserRequest
{
    public string Username { get; set; } = null!;
    public string Email { get; set; } = null!;
    /// <summary>
    /// User has only PasswordHash, so mapping by name does not copy this value.
    /// </summary>
    public string Password { get; set; } = null!;
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public string? PhoneNumber { get; set; }
    public int RoleId { get; set; }
    public int? DepartmentId { get; set; }
    public int? ManagerId { get; set; }
    /// <summary>
    /// Defaults to true, so a new user is active unless the request says otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public decimal? Salary { get; set; }
    public DateTime? HireDate { get; set; }
    public DateTime? DateOfBirth { get; set; }
    /// <summary>
    /// Id of the creating user, as in the example, which passes the admin's id.
    /// </summary>
    public int? CreatedBy { get; set; }

    // KYC documents: an image needs its number
    public string? PAN { get; set; }
    public string? PanImage { get; set; }
    public string? AadharCard { get; set; }
    public string? AadharImage { get; set; }

    // JSON list of EducationDto
    public string? Education { get; set; }

    // Salary components
    public decimal? PerKmCharges { get; set; }
    /// <summary>
    /// These names match UserSalaryDetails rather than User.
    /// </summary>
    public decimal? DA { get; set; }
    public decimal? TA { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HRA { get; set; }
    public decimal? MedicalAllowance { get; set; }
    public decimal? OtherAllowances { get; set; }
    public decimal? PFDeduction { get; set; }
    public decimal? OtherDeductions { get; set; }
}
