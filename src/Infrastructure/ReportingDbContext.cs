/*
 * The EF Core context for the reporting entities. Each DbSet property calls Set<T>() to return the
 * context's set for that type. OnModelCreating seeds the role, department and leave type rows with
 * fixed ids, and the example relies on those ids.
 */
using Microsoft.EntityFrameworkCore;
using ReportingApp.Domain.Entities;

namespace ReportingApp.Infrastructure;

public class ReportingDbContext : DbContext
{
    public ReportingDbContext(DbContextOptions<ReportingDbContext> options) : base(options)
    {
    }

    public DbSet<User> Users => Set<User>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<Department> Departments => Set<Department>();
    public DbSet<UserDocument> UserDocuments => Set<UserDocument>();
    public DbSet<UserEducation> UserEducation => Set<UserEducation>();
    public DbSet<UserSalaryDetails> UserSalaryDetails => Set<UserSalaryDetails>();
    public DbSet<LeaveApplication> LeaveApplications => Set<LeaveApplication>();
    public DbSet<LeaveType> LeaveTypes => Set<LeaveType>();
    public DbSet<LeaveBalance> LeaveBalances => Set<LeaveBalance>();
    public DbSet<LeaveApproval> LeaveApprovals => Set<LeaveApproval>();
    public DbSet<Payslip> Payslips => Set<Payslip>();

    /// <summary>
    /// HasData needs explicit Id values; EnsureCreated or a migration inserts these rows.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Rows that the services read and nothing creates. The services know an admin by a role
        // name that contains "admin".
        modelBuilder.Entity<Role>().HasData(
            new Role { Id = 1, RoleName = "Administrator" },
            new Role { Id = 2, RoleName = "Manager" },
            new Role { Id = 3, RoleName = "Employee" });

        // Department ids 1 to 3, which CreateUserRequest.DepartmentId refers to.
        modelBuilder.Entity<Department>().HasData(
            new Department { Id = 1, DepartmentName = "Human Resources" },
            new Department { Id = 2, DepartmentName = "Engineering" },
            new Department { Id = 3, DepartmentName = "Finance" });

        // DefaultDays per leave type: 12 casual, 10 sick, 15 earned.
        modelBuilder.Entity<LeaveType>().HasData(
            new LeaveType { Id = 1, TypeName = "Casual Leave", DefaultDays = 12 },
            new LeaveType { Id = 2, TypeName = "Sick Leave", DefaultDays = 10 },
            new LeaveType { Id = 3, TypeName = "Earned Leave", DefaultDays = 15 });
    }
}
