/*
 * One education entry of a user, keyed by UserId; Degree and Institution are required, the other
 * details optional.
 */
namespace ReportingApp.Domain.Entities;

public class UserEducation
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Degree { get; set; } = null!;
    public string Institution { get; set; } = null!;
    public string? BoardUniversity { get; set; }
    public string? Tenure { get; set; }
    public string? Grade { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
