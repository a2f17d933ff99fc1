/*
 * The stage at which a leave decision is made; Manager is the only level.
 */
namespace ReportingApp.Domain.Enums;

public enum ApprovalLevel
{
    Manager
}
