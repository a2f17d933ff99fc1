/*
 * A leave application as returned to callers: the entity's fields plus the applicant's name and
 * the leave type's name, without UpdatedAt.
 */
using ReportingApp.Domain.Enums;

namespace ReportingApp.Application.DTOs.Response;

public class LeaveApplicationResponse
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// Not a field of LeaveApplication; the service fills it from the applicant's record.
    /// </summary>
    public string UserName { get; set; } = null!;
    public int LeaveTypeId { get; set; }
    public string LeaveTypeName { get; set; } = null!;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal NumberOfDays { get; set; }
    public string? Reason { get; set; }
    public LeaveStatus Status { get; set; }
    public string? RejectionReason { get; set; }
    public DateTime CreatedAt { get; set; }
}
