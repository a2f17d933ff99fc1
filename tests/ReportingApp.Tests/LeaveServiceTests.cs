/*
 * Tests the leave service against a fresh seeded database for each test, covering applying for
 * leave, overlap and balance limits, approval and its effect on balances, role-based listings and
 * cancellation. The helpers turn day offsets from one base day into requests, so Apply(id, 0, 2)
 * asks for three days that count both ends. Users are built through TestApp, and managers are
 * linked by id. Each test checks the service's responses and also reads rows straight from the
 * unit of work, most often the single balance row for a user and leave type.
 */
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;
using ReportingApp.Application.Exceptions;
using ReportingApp.Domain.Entities;
using ReportingApp.Domain.Enums;

namespace ReportingApp.Tests;

public class LeaveServiceTests : IDisposable
{
    // Seeded leave types
    private const int CasualLeave = 1, SickLeave = 2;
    /// <summary>
    /// Every Apply offset counts from this day. Its Year is the year that a balance row created on
    /// approval is expected to carry.
    /// </summary>
    private static readonly DateTime Monday = new(2030, 3, 4);
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose afterwards, so every test gets
    /// its own database and upload folder.
    /// </summary>
    private readonly TestApp _app = new();

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// Both offsets are inclusive day offsets, so firstDay 0 and lastDay 0 is a one-day leave. The
    /// reason is fixed because only dates, type and user matter to these tests.
    /// </summary>
    private Task<LeaveApplicationResponse> Apply(int userId, int firstDay, int lastDay, int leaveTypeId = CasualLeave) =>
        _app.Leaves.CreateAsync(userId, new CreateLeaveApplicationRequest
        {
            LeaveTypeId = leaveTypeId, StartDate = Monday.AddDays(firstDay), EndDate = Monday.AddDays(lastDay), Reason = "Family function"
        });

    /// <summary>
    /// The service returns null when no leave has the given id, as the last assertion in
    /// Approve_AddsTheDaysToTheBalanceOnce shows.
    /// </summary>
    private Task<LeaveApplicationResponse?> Decide(int approverId, int leaveId, LeaveStatus status) =>
        _app.Leaves.ApproveAsync(approverId, new ApproveLeaveRequest { LeaveApplicationId = leaveId, Status = status, Comments = "ok" });

    /// <summary>
    /// Assert.Single fails when there is no balance row or more than one, so every call also checks
    /// that approvals never create duplicate rows.
    /// </summary>
    private async Task<LeaveBalance> Balance(int userId, int leaveTypeId = CasualLeave) =>
        Assert.Single(await _app.UnitOfWork.LeaveBalances.FindAsync(b => b.UserId == userId && b.LeaveTypeId == leaveTypeId));

    /// <summary>
    /// The names are sorted so that comparisons do not depend on the order in which the service
    /// returns leaves.
    /// </summary>
    private static IEnumerable<string> Owners(IEnumerable<LeaveApplicationResponse> leaves) => leaves.Select(l => l.UserName).Order();

    [Fact]
    public async Task Create_AppliesAPendingLeaveCountingBothEnds()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);

        var leave = await Apply(user.Id, 0, 2);

        // Day 0 to day 2 gives 3 days. The user name is first and last name joined by a space, and
        // TestApp uses "Test" as every last name.
        Assert.Equal((3m, LeaveStatus.Pending, "asha Test", "Casual Leave"), (leave.NumberOfDays, leave.Status, leave.UserName, leave.LeaveTypeName));
        Assert.Equal(3, (await _app.Leaves.GetByIdAsync(leave.Id))!.NumberOfDays);
    }

    [Fact]
    public async Task Create_RefusesBadDatesOverlapsAndUnknownTypes()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);
        var pending = await Apply(user.Id, 0, 1);
        var approved = await Apply(user.Id, 7, 8);
        // The user has no manager and approves their own leave, which the service accepts here.
        await Decide(user.Id, approved.Id, LeaveStatus.Approved);

        Assert.Equal("Start date cannot be after end date", (await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 3, 2))).Message);
        // The range 1 to 3 overlaps the pending range 0 to 1 on day 1.
        Assert.Contains("already have a Pending Casual Leave", (await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 1, 3))).Message);
        // The range 6 to 7 overlaps the approved Casual range 7 to 8 on day 7, so overlaps are
        // checked across leave types. The message names the existing leave's status and type.
        Assert.Contains("already have a Approved Casual Leave", (await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 6, 7, SickLeave))).Message);
        // No seeded leave type has id 99.
        await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 20, 20, 99));

        // A cancelled leave no longer blocks its dates.
        await _app.Leaves.CancelAsync(pending.Id, user.Id);
        Assert.Equal(LeaveStatus.Pending, (await Apply(user.Id, 1, 3)).Status);
    }

    [Fact]
    public async Task Create_LimitsDaysToTheBalanceOrTheTypesDefaultDays()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);
        // Twelve days allocated with ten used leaves two for the year of the base day.
        await _app.UnitOfWork.LeaveBalances.AddAsync(new LeaveBalance
            { UserId = user.Id, LeaveTypeId = CasualLeave, Year = Monday.Year, TotalDays = 12, UsedDays = 10 });
        await _app.UnitOfWork.SaveChangesAsync();

        // Three requested days exceed the two remaining.
        var tooMany = await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 0, 2));
        Assert.Equal("You cannot apply for 3 days of Casual Leave. You have only 2 days remaining out of 12 days allocated.", tooMany.Message);
        // Two days exactly match the remainder, so the limit is inclusive.
        Assert.Equal(2, (await Apply(user.Id, 0, 1)).NumberOfDays);

        // No Sick Leave balance row: its 10 default days are the limit.
        await Assert.ThrowsAsync<ValidationException>(() => Apply(user.Id, 10, 20, SickLeave));
        // Day 10 to day 19 is ten days and passes, while day 10 to day 20 is eleven days and was
        // refused above.
        Assert.Equal(10, (await Apply(user.Id, 10, 19, SickLeave)).NumberOfDays);
    }

    [Fact]
    public async Task Approve_AddsTheDaysToTheBalanceOnce()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var user = await _app.CreateUser("asha", TestApp.Employee, manager.Id);
        var first = await Apply(user.Id, 0, 2);
        var second = await Apply(user.Id, 7, 8);

        // A manager deciding a direct report's leave.
        var approved = await Decide(manager.Id, first.Id, LeaveStatus.Approved);
        Assert.Equal(LeaveStatus.Approved, approved!.Status);
        // No balance row yet: one is created for the leave's year from the leave type's default days.
        var created = await Balance(user.Id);
        // Three days from the first leave (day 0 to day 2) against the twelve default Casual days.
        Assert.Equal((Monday.Year, 12m, 3m), (created.Year, created.TotalDays, created.UsedDays));

        await Decide(manager.Id, second.Id, LeaveStatus.Approved);
        // A second approval of an already approved leave must not add its two days again, so used
        // days stay at 3 + 2 = 5.
        await Decide(manager.Id, second.Id, LeaveStatus.Approved);
        Assert.Equal(5, (await Balance(user.Id)).UsedDays);
        // Rejecting an approved leave gives its days back.
        await Decide(manager.Id, first.Id, LeaveStatus.Rejected);
        // 5 − 3 = 2 after the three-day leave is rejected.
        Assert.Equal(2, (await Balance(user.Id)).UsedDays);
        Assert.Null(await Decide(manager.Id, 999, LeaveStatus.Approved));
    }

    [Fact]
    public async Task Approve_WritesAnApprovalRowForEachDecision()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var user = await _app.CreateUser("asha", TestApp.Employee, manager.Id);
        // Two one-day leaves, so the balance after one approval is easy to predict.
        var first = await Apply(user.Id, 0, 0);
        var second = await Apply(user.Id, 3, 3);

        await Decide(manager.Id, first.Id, LeaveStatus.Approved);
        var rejected = await Decide(manager.Id, second.Id, LeaveStatus.Rejected);

        Assert.Equal(LeaveStatus.Rejected, rejected!.Status);
        var approvals = (await _app.UnitOfWork.LeaveApprovals.GetAllAsync()).OrderBy(a => a.LeaveApplicationId).ToList();
        // One approval row per decision, ordered by leave id so the list comparison is stable.
        Assert.Equal([(first.Id, LeaveStatus.Approved), (second.Id, LeaveStatus.Rejected)], approvals.Select(a => (a.LeaveApplicationId, a.Status)));
        // The manager's comments are stored as given, and the level is Manager for a decision by
        // the owner's manager.
        Assert.All(approvals, a => Assert.Equal((manager.Id, ApprovalLevel.Manager, "ok"), (a.ApproverId, a.ApprovalLevel, a.Comments)));
        // A rejection uses no days.
        Assert.Equal(1, (await Balance(user.Id)).UsedDays);
    }

    [Fact]
    public async Task GetAllAndGetByUser_ListLeaves()
    {
        var asha = await _app.CreateUser("asha", TestApp.Employee);
        var ravi = await _app.CreateUser("ravi", TestApp.Employee);
        await Apply(asha.Id, 0, 0);
        await Apply(asha.Id, 3, 3);
        await Apply(ravi.Id, 0, 0);

        // Lists include every status. Nothing has been decided here, but all three leaves count.
        Assert.Equal(3, (await _app.Leaves.GetAllAsync()).Count());
        Assert.Equal(["ravi Test"], (await _app.Leaves.GetByUserAsync(ravi.Id)).Select(l => l.UserName));
        Assert.Null(await _app.Leaves.GetByIdAsync(999));
    }

    [Fact]
    public async Task GetPendingApprovals_ShowsAnAdminAllAndAManagerTheirReports()
    {
        var admin = await _app.CreateUser("root", TestApp.Administrator);
        var head = await _app.CreateUser("head", TestApp.Manager);
        var lead = await _app.CreateUser("lead", TestApp.Manager, head.Id);
        var asha = await _app.CreateUser("asha", TestApp.Employee, lead.Id);
        var ravi = await _app.CreateUser("ravi", TestApp.Employee, lead.Id);
        await Apply(head.Id, 0, 0);
        await Apply(lead.Id, 0, 0);
        await Apply(asha.Id, 0, 0);
        // This leave is approved at once, so it must not appear in any pending list below.
        await Decide(lead.Id, (await Apply(ravi.Id, 0, 0)).Id, LeaveStatus.Approved);

        // An administrator sees every pending leave whatever the reporting line.
        Assert.Equal(["asha Test", "head Test", "lead Test"], Owners(await _app.Leaves.GetPendingApprovalsAsync(admin.Id)));
        // The head has no manager, so their own leave is theirs to approve; the lead's own is not.
        Assert.Equal(["head Test", "lead Test"], Owners(await _app.Leaves.GetPendingApprovalsAsync(head.Id)));
        // Only direct reports count: the head does not see the leave of the lead's report, and the
        // lead does not see their own.
        Assert.Equal(["asha Test"], Owners(await _app.Leaves.GetPendingApprovalsAsync(lead.Id)));
        // An unknown user gets an empty list rather than an exception.
        Assert.Empty(await _app.Leaves.GetPendingApprovalsAsync(999));
    }

    [Fact]
    public async Task GetTeamLeaves_ShowsAnAdminAllAndOthersTheirOwnAndNonAdminReports()
    {
        var admin = await _app.CreateUser("root", TestApp.Administrator);
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var asha = await _app.CreateUser("asha", TestApp.Employee, manager.Id);
        // An administrator who reports to the manager, used to show that administrators are left
        // out of a manager's team view.
        var deputy = await _app.CreateUser("deputy", TestApp.Administrator, manager.Id);
        var ravi = await _app.CreateUser("ravi", TestApp.Employee);
        foreach (var user in new[] { manager, asha, deputy, ravi })
            await Apply(user.Id, 0, 0);

        Assert.Equal(4, (await _app.Leaves.GetTeamLeavesAsync(admin.Id)).Count());
        // The manager sees their own leave and their non-administrator report. The deputy and the
        // user without a manager are left out.
        Assert.Equal(["asha Test", "vikram Test"], Owners(await _app.Leaves.GetTeamLeavesAsync(manager.Id)));
    }

    [Fact]
    public async Task Cancel_OnlyByTheOwner()
    {
        var asha = await _app.CreateUser("asha", TestApp.Employee);
        var ravi = await _app.CreateUser("ravi", TestApp.Employee);
        var leave = await Apply(asha.Id, 0, 0);

        // Another user cannot cancel, and the call reports false instead of throwing. The status
        // below confirms nothing changed.
        Assert.False(await _app.Leaves.CancelAsync(leave.Id, ravi.Id));
        Assert.Equal(LeaveStatus.Pending, (await _app.Leaves.GetByIdAsync(leave.Id))!.Status);
        Assert.True(await _app.Leaves.CancelAsync(leave.Id, asha.Id));
        Assert.Equal(LeaveStatus.Cancelled, (await _app.Leaves.GetByIdAsync(leave.Id))!.Status);

        // Cancelling an approved leave gives its days back.
        var approved = await Apply(asha.Id, 3, 4);
        // The owner has no manager and approves their own two-day leave, which sets used days to 2
        // before the cancel.
        await Decide(asha.Id, approved.Id, LeaveStatus.Approved);
        Assert.True(await _app.Leaves.CancelAsync(approved.Id, asha.Id));
        Assert.Equal(0, (await Balance(asha.Id)).UsedDays);
    }
}
