/*
 * Input for applying for leave; the applicant's id is passed to CreateAsync separately, not in
 * this request.
 */
namespace ReportingApp.Application.DTOs.Request;

public class CreateLeaveApplicationRequest
{
    public int LeaveTypeId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Reason { get; set; }
}
