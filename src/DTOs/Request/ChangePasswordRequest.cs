/*
 * Holds the current and new password for a password change; both are required.
 */
namespace ReportingApp.Application.DTOs.Request;

public class ChangePasswordRequest
{
    public string CurrentPassword { get; set; } = null!;
    public string NewPassword { get; set; } = null!;
}
