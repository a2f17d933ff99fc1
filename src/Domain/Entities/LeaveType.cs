/*
 * A leave category with its DefaultDays; ids 1 to 3 are seeded.
 */
namespace ReportingApp.Domain.Entities;

public class LeaveType
{
    public int Id { get; set; }
    public string TypeName { get; set; } = null!;
    public int DefaultDays { get; set; }
}
