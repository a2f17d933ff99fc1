/*
 * One approver's decision on a leave application, linked by LeaveApplicationId; ApprovalLevel has
 * only the Manager value.
 */
using ReportingApp.Domain.Enums;

namespace ReportingApp.Domain.Entities;

public class LeaveApproval
{
    public int Id { get; set; }
    public int LeaveApplicationId { get; set; }
    public int ApproverId { get; set; }
    public LeaveStatus Status { get; set; }
    public string? Comments { get; set; }
    public DateTime ApprovedAt { get; set; }
    public ApprovalLevel ApprovalLevel { get; set; }
    public DateTime CreatedAt { get; set; }
}
