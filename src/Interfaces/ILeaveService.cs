/*
 * The leave workflow as callers see it. A user applies and can cancel. An approver approves and
 * sees pending requests. Lists are available by user and by team. Applicant and approver ids are
 * passed in as arguments.
 */
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;

namespace ReportingApp.Application.Interfaces;

public interface ILeaveService
{
    /// <summary>
    /// GetByIdAsync and ApproveAsync return nullable results.
    /// </summary>
    Task<LeaveApplicationResponse?> GetByIdAsync(int id);
    Task<IEnumerable<LeaveApplicationResponse>> GetAllAsync();
    Task<LeaveApplicationResponse> CreateAsync(int userId, CreateLeaveApplicationRequest request);
    /// <summary>
    /// Takes the approver's id separately from the decision carried in the request.
    /// </summary>
    Task<LeaveApplicationResponse?> ApproveAsync(int approverId, ApproveLeaveRequest request);
    Task<IEnumerable<LeaveApplicationResponse>> GetByUserAsync(int userId);
    Task<IEnumerable<LeaveApplicationResponse>> GetPendingApprovalsAsync(int approverId);
    Task<IEnumerable<LeaveApplicationResponse>> GetTeamLeavesAsync(int userId);
    /// <summary>
    /// Takes the id of the user who asks for the cancellation along with the leave id, and returns
    /// a bool.
    /// </summary>
    Task<bool> CancelAsync(int id, int userId);
}
