/*
 * Holds one education entry as four required text values, set after construction.
 */
namespace ReportingApp.Application.DTOs;

public class EducationDto
{
    public string Degree { get; set; } = null!;
    public string Tenure { get; set; } = null!;
    public string Grade { get; set; } = null!;
    public string Board { get; set; } = null!;
}
