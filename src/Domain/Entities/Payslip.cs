/*
 * One generated payslip for a user and a Month/Year. It stores the salary components, deductions
 * and totals as they were at generation, so later salary changes leave it as it was. FilePath
 * points to the written document, and GeneratedBy is the id of the user who ran the generation.
 */
namespace ReportingApp.Domain.Entities;

public class Payslip
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }
    public decimal BasicSalary { get; set; }
    public decimal HRA { get; set; }
    public decimal DA { get; set; }
    public decimal TA { get; set; }
    public decimal OtherAllowances { get; set; }
    public decimal GrossSalary { get; set; }
    public decimal TaxDeduction { get; set; }
    public decimal PFDeduction { get; set; }
    public decimal OtherDeductions { get; set; }
    public decimal NetSalary { get; set; }
    /// <summary>
    /// Kept as stored, which can differ from the full path on disk, as the example's output shows.
    /// </summary>
    public string FilePath { get; set; } = null!;
    public int GeneratedBy { get; set; }
    public DateTime GeneratedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
