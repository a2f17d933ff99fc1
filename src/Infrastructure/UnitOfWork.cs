/*
 * Builds one repository per entity, all over the same context, so their pending changes share one
 * change tracker. A single SaveChangesAsync writes all of them together.
 */
using ReportingApp.Application.Interfaces;
using ReportingApp.Domain.Entities;

namespace ReportingApp.Infrastructure;

public class UnitOfWork : IUnitOfWork
{
    /// <summary>
    /// Kept only for the shared save; the repositories hold their own sets from the same context.
    /// </summary>
    private readonly ReportingDbContext _context;

    public UnitOfWork(ReportingDbContext context)
    {
        _context = context;
        // Each repository is created once here and reused for the life of this unit of work.
        Users = new Repository<User>(context);
        Roles = new Repository<Role>(context);
        Departments = new Repository<Department>(context);
        UserDocuments = new Repository<UserDocument>(context);
        UserEducation = new Repository<UserEducation>(context);
        UserSalaryDetails = new Repository<UserSalaryDetails>(context);
        LeaveApplications = new Repository<LeaveApplication>(context);
        LeaveTypes = new Repository<LeaveType>(context);
        LeaveBalances = new Repository<LeaveBalance>(context);
        LeaveApprovals = new Repository<LeaveApproval>(context);
        Payslips = new Repository<Payslip>(context);
    }

    public IRepository<User> Users { get; }
    public IRepository<Role> Roles { get; }
    public IRepository<Department> Departments { get; }
    public IRepository<UserDocument> UserDocuments { get; }
    public IRepository<UserEducation> UserEducation { get; }
    public IRepository<UserSalaryDetails> UserSalaryDetails { get; }
    public IRepository<LeaveApplication> LeaveApplications { get; }
    public IRepository<LeaveType> LeaveTypes { get; }
    public IRepository<LeaveBalance> LeaveBalances { get; }
    public IRepository<LeaveApproval> LeaveApprovals { get; }
    public IRepository<Payslip> Payslips { get; }

    /// <summary>
    /// Writes every pending change from all the repositories in one call and returns the number of
    /// rows affected.
    /// </summary>
    public Task<int> SaveChangesAsync() => _context.SaveChangesAsync();
}
