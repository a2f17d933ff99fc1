namespace ReportingApp.Application.DTOs.Request;

/// <summary>
/// A field left null keeps the user's current value.
/// </summary>
public class UpdateUserRequest
{
    public string? Username { get; set; }
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? PhoneNumber { get; set; }
    public int? RoleId { get; set; }
    public int? DepartmentId { get; set; }
    public int? ManagerId { get; set; }
    public bool? IsActive { get; set; }
    public decimal? Salary { get; set; }
    public DateTime? HireDate { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public int? UpdatedBy { get; set; }

    // KYC documents: an image needs its number
    public string? PAN { get; set; }
    public string? PanImage { get; set; }
    public string? AadharCard { get; set; }
    public string? AadharImage { get; set; }

    // JSON list of EducationDto; when given it replaces the user's education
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
