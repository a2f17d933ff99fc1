/*
 * States of a leave application and of its approvals; Pending, being 0, is the default.
 */
namespace ReportingApp.Domain.Enums;

public enum LeaveStatus
{
    Pending,
    Approved,
    Rejected,
    Cancelled
}
