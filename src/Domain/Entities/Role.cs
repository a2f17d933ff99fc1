/*
 * A role lookup row; ids 1 to 3 are seeded as Administrator, Manager and Employee.
 */
namespace ReportingApp.Domain.Entities;

public class Role
{
    public int Id { get; set; }
    public string RoleName { get; set; } = null!;
}
