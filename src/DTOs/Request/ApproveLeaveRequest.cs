/*
 * Carries an approver's decision on one leave application: its id, the new status and optional
 * comments.
 */
using ReportingApp.Domain.Enums;

namespace ReportingApp.Application.DTOs.Request;

public class ApproveLeaveRequest
{
    public int LeaveApplicationId { get; set; }
    public LeaveStatus Status { get; set; }
    public string? Comments { get; set; }
}
