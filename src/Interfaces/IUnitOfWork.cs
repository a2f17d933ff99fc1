/*
 * One repository per entity, plus a single SaveChangesAsync that persists the changes made through
 * all of them.
 */
using ReportingApp.Domain.Entities;

namespace ReportingApp.Application.Interfaces;

public interface IUnitOfWork
{
    IRepository<User> Users { get; }
    IRepository<Role> Roles { get; }
    IRepository<Department> Departments { get; }
    IRepository<UserDocument> UserDocuments { get; }
    IRepository<UserEducation> UserEducation { get; }
    IRepository<UserSalaryDetails> UserSalaryDetails { get; }
    IRepository<LeaveApplication> LeaveApplications { get; }
    IRepository<LeaveType> LeaveTypes { get; }
    IRepository<LeaveBalance> LeaveBalances { get; }
    IRepository<LeaveApproval> LeaveApprovals { get; }
    IRepository<Payslip> Payslips { get; }
    /// <summary>
    /// Nothing added, updated or deleted through the repositories reaches the database until this
    /// is awaited.
    /// </summary>
    Task<int> SaveChangesAsync();
}
