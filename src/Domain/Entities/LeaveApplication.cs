/*
 * A user's request for leave of one LeaveType from StartDate to EndDate, with its current
 * LeaveStatus and an optional rejection reason.
 */
using ReportingApp.Domain.Enums;

namespace ReportingApp.Domain.Entities;

public class LeaveApplication
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int LeaveTypeId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Reason { get; set; }
    public LeaveStatus Status { get; set; }
    /// <summary>
    /// Stored as a decimal, so it can hold fractional days.
    /// </summary>
    public decimal NumberOfDays { get; set; }
    public string? RejectionReason { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
