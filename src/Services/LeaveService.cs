/*
 * Manages leave applications: creating them after overlap and balance checks, approving or
 * rejecting them, cancelling them, listing them for different viewers, and mapping each one to a
 * response with the user and leave type names. Every read and write goes through the injected unit
 * of work, and each write method stages all its changes before one SaveChangesAsync call. Shared
 * state lives in LeaveBalance rows, keyed by user, leave type and the start date's year. Approval
 * adds a leave's NumberOfDays to UsedDays, and cancelling or revoking an approved leave subtracts
 * them again through RestoreUsedDaysAsync.
 */
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;
using ReportingApp.Application.Exceptions;
using ReportingApp.Application.Interfaces;
using ReportingApp.Domain.Entities;
using ReportingApp.Domain.Enums;

namespace ReportingApp.Application.Services
{
    public class LeaveService : ILeaveService
    {
        /// <summary>
        /// Unit of work that supplies every repository used here and commits staged changes when
        /// SaveChangesAsync is called.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public LeaveService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public async Task<LeaveApplicationResponse?> GetByIdAsync(int id)
        {
            var leave = await _unitOfWork.LeaveApplications.GetByIdAsync(id);
            if (leave == null) return null;
            return await MapToResponse(leave);
        }

        public async Task<IEnumerable<LeaveApplicationResponse>> GetAllAsync()
        {
            var leaves = await _unitOfWork.LeaveApplications.GetAllAsync();
            var responses = new List<LeaveApplicationResponse>();
            foreach (var leave in leaves)
                responses.Add(await MapToResponse(leave));
            return responses;
        }

        public async Task<LeaveApplicationResponse> CreateAsync(int userId, CreateLeaveApplicationRequest request)
        {
            // Calculate number of days including start and end date
            if (request.StartDate > request.EndDate)
                throw new ValidationException("Start date cannot be after end date");

            // Subtracting the dates and adding one counts both ends. For example, 3 Mar to 5 Mar
            // gives a TotalDays of 2, plus 1, so 3 days. The value is stored as a decimal to match
            // the balance fields.
            var numberOfDays = (decimal)(request.EndDate - request.StartDate).TotalDays + 1;

            // CRITICAL VALIDATION 1: Check for overlapping leaves (Pending or Approved only)
            var overlappingLeaves = await _unitOfWork.LeaveApplications
                .FindAsync(la => la.UserId == userId 
                    && (la.Status == LeaveStatus.Pending || la.Status == LeaveStatus.Approved));
            
            // Only Pending and Approved leaves are fetched, so rejected or cancelled leaves never
            // block new dates. The check below is inclusive at both ends. For example, an existing
            // leave from 10 to 12 and a request from 12 to 14 overlap because 12 <= 12 and 14 >=
            // 10.
            foreach (var existing in overlappingLeaves)
            {
                // Check if dates overlap
                if (request.StartDate <= existing.EndDate && request.EndDate >= existing.StartDate)
                {
                    var leaveType = await _unitOfWork.LeaveTypes.GetByIdAsync(existing.LeaveTypeId);
                    var existingLeaveType = leaveType?.TypeName ?? "leave";
                    throw new ValidationException(
                        $"You cannot apply leave for these dates. You already have a {existing.Status} {existingLeaveType} " +
                        $"from {existing.StartDate:dd MMM yyyy} to {existing.EndDate:dd MMM yyyy}. " +
                        $"Please cancel/reject the existing leave first or choose different dates."
                    );
                }
            }

            // CRITICAL VALIDATION 2: Calculate available leave balance
            var leaveYear = request.StartDate.Year;
            // The balance is looked up by the start date's year, so a leave that runs into the
            // next year is counted in full against the year it starts in.
            var balances = await _unitOfWork.LeaveBalances.FindAsync(lb =>
                lb.UserId == userId && lb.LeaveTypeId == request.LeaveTypeId && lb.Year == leaveYear);
            var balance = balances.FirstOrDefault();

            var requestedLeaveType = await _unitOfWork.LeaveTypes.GetByIdAsync(request.LeaveTypeId);
            if (requestedLeaveType == null)
                throw new ValidationException("Invalid leave type selected");

            // With no balance row for that year, the leave type's DefaultDays is the allowance and
            // nothing counts as used. For example, a stored row with TotalDays 12 and UsedDays 4
            // leaves 8 available, so a 9-day request is rejected.
            decimal totalDays = balance?.TotalDays ?? requestedLeaveType.DefaultDays;
            decimal usedDays = balance?.UsedDays ?? 0;
            decimal availableDays = totalDays - usedDays;

            // Check if requested days exceed available days
            if (numberOfDays > availableDays)
            {
                // The allowance is cast to int only for the message, while the available figure
                // keeps its decimal value.
                throw new ValidationException(
                    $"You cannot apply for {numberOfDays} days of {requestedLeaveType.TypeName}. " +
                    $"You have only {availableDays} days remaining out of {(int)totalDays} days allocated."
                );
            }

            // All validations passed - create the leave
            var leave = new LeaveApplication
            {
                UserId = userId,
                LeaveTypeId = request.LeaveTypeId,
                StartDate = request.StartDate,
                EndDate = request.EndDate,
                Reason = request.Reason,
                Status = LeaveStatus.Pending,
                NumberOfDays = numberOfDays,
                CreatedAt = DateTime.UtcNow
            };

            // The new leave starts as Pending and does not touch the balance; days are only
            // deducted when ApproveAsync moves it to Approved.
            var createdLeave = await _unitOfWork.LeaveApplications.AddAsync(leave);
            await _unitOfWork.SaveChangesAsync();
            return await MapToResponse(createdLeave);
        }

        /// <summary>
        /// Applies any status the request carries, not only approval, and returns null when the
        /// leave does not exist.
        /// </summary>
        public async Task<LeaveApplicationResponse?> ApproveAsync(int approverId, ApproveLeaveRequest request)
        {
            var leave = await _unitOfWork.LeaveApplications.GetByIdAsync(request.LeaveApplicationId);
            if (leave == null) return null;

            // The old status is kept so the balance changes only on a transition. Approving an
            // already approved leave adds nothing, and moving a leave away from Approved gives its
            // days back.
            var previousStatus = leave.Status;
            leave.Status = request.Status;
            leave.UpdatedAt = DateTime.UtcNow;

            // Update balance if approved (only if status was changed to Approved)
            if (request.Status == LeaveStatus.Approved && previousStatus != LeaveStatus.Approved)
            {
                var leaveYear = leave.StartDate.Year;
                var balances = await _unitOfWork.LeaveBalances.FindAsync(lb =>
                    lb.UserId == leave.UserId && lb.LeaveTypeId == leave.LeaveTypeId && lb.Year == leaveYear);
                var balance = balances.FirstOrDefault();

                // An existing balance gets the leave's days added. For example, UsedDays 5 plus a
                // 3-day leave becomes 8.
                if (balance != null)
                {
                    // Add to used days
                    balance.UsedDays += leave.NumberOfDays;
                    balance.UpdatedAt = DateTime.UtcNow;
                    await _unitOfWork.LeaveBalances.UpdateAsync(balance);
                }
                else
                {
                    // Create new balance record if it doesn't exist
                    var leaveType = await _unitOfWork.LeaveTypes.GetByIdAsync(leave.LeaveTypeId);
                    // If the leave type is missing as well, no balance row is written, but the
                    // status change and approval record are still saved.
                    if (leaveType != null)
                    {
                        var newBalance = new LeaveBalance
                        {
                            UserId = leave.UserId,
                            LeaveTypeId = leave.LeaveTypeId,
                            Year = leaveYear,
                            TotalDays = leaveType.DefaultDays,
                            UsedDays = leave.NumberOfDays,
                            CreatedAt = DateTime.UtcNow
                        };
                        await _unitOfWork.LeaveBalances.AddAsync(newBalance);
                    }
                }
            }
            // An approved leave that is rejected or cancelled gives its days back
            else if (previousStatus == LeaveStatus.Approved && request.Status != LeaveStatus.Approved)
            {
                // Pending to Rejected skips both branches because no days were ever deducted for a
                // pending leave.
                await RestoreUsedDaysAsync(leave);
            }
            
            // An approval record is added for every call, whatever the status change, and it is
            // always marked at manager level.
            var approval = new LeaveApproval
            {
                LeaveApplicationId = request.LeaveApplicationId,
                ApproverId = approverId,
                Status = request.Status,
                Comments = request.Comments,
                ApprovedAt = DateTime.UtcNow,
                ApprovalLevel = ApprovalLevel.Manager,
                CreatedAt = DateTime.UtcNow
            };
            await _unitOfWork.LeaveApprovals.AddAsync(approval);

            await _unitOfWork.LeaveApplications.UpdateAsync(leave);
            // This single save commits the balance change, the approval record and the leave
            // update together.
            await _unitOfWork.SaveChangesAsync();

            return await MapToResponse(leave);
        }

        public async Task<IEnumerable<LeaveApplicationResponse>> GetByUserAsync(int userId)
        {
            var leaves = await _unitOfWork.LeaveApplications.FindAsync(l => l.UserId == userId);
            var responses = new List<LeaveApplicationResponse>();
            foreach (var leave in leaves)
                responses.Add(await MapToResponse(leave));
            return responses;
        }

        public async Task<IEnumerable<LeaveApplicationResponse>> GetPendingApprovalsAsync(int approverId)
        {
            // Writes trace lines to standard output at each step of the lookup.
            Console.WriteLine($"🔍 GetPendingApprovalsAsync called for approverId: {approverId}");
            
            var approver = await _unitOfWork.Users.GetByIdAsync(approverId);
            Console.WriteLine($"🔍 Approver: {approver?.Id}, RoleId: {approver?.RoleId}, ManagerId: {approver?.ManagerId}");
            
            if (approver == null) 
                return new List<LeaveApplicationResponse>();

            // Check if approver is Administrator (by role name containing "admin")
            var approverRole = await _unitOfWork.Roles.GetByIdAsync(approver.RoleId);
            Console.WriteLine($"🔍 Approver Role: Id={approverRole?.Id}, RoleName='{approverRole?.RoleName}'");
            
            // Administrators are recognised by a case-insensitive "admin" substring in the role
            // name. A missing role or role name counts as not admin.
            var isAdmin = approverRole?.RoleName?.ToLower().Contains("admin") ?? false;
            Console.WriteLine($"🔍 Is Admin: {isAdmin}");

            // Get ALL pending leaves first to see what we have
            var allLeaves = await _unitOfWork.LeaveApplications.GetAllAsync();
            Console.WriteLine($"🔍 Total leaves in database: {allLeaves.Count()}");
            
            // All leaves are loaded and then filtered in memory to Pending. Both branches below
            // work from this list.
            var allPendingLeaves = allLeaves
                .Where(l => l.Status == LeaveStatus.Pending)
                .ToList();
            
            Console.WriteLine($"🔍 Total pending leaves after filtering: {allPendingLeaves.Count()}");

            IEnumerable<LeaveApplication> leaves;
            
            if (isAdmin)
            {
                // Administrator can see ALL pending leaves
                leaves = allPendingLeaves;
            }
            else
            {
                // Managers can only see pending leaves from their team members
                var teamMembers = await _unitOfWork.Users.FindAsync(u => u.ManagerId == approverId);
                // Only direct reports are included, not people further down the reporting chain.
                var teamMemberIds = teamMembers.Select(u => u.Id).ToHashSet();
                
                // If approver has no manager (top-level), include their own pending leaves
                if (approver.ManagerId == null)
                {
                    teamMemberIds.Add(approverId); // Also include the approver themselves (if they have pending leaves)
                }
                
                // For managers, leaves from users outside the direct-report set, including the
                // manager's own when they have a manager, are dropped.
                leaves = allPendingLeaves.Where(l => teamMemberIds.Contains(l.UserId));
            }

            var responses = new List<LeaveApplicationResponse>();
            foreach (var leave in leaves)
            {
                responses.Add(await MapToResponse(leave));
            }
            
            // Log summary
            Console.WriteLine($"🔍 Returning {responses.Count} leave approvals");
            
            return responses;
        }

        /// <summary>
        /// Returns leaves of every status. An unknown user, or a user whose role cannot be found,
        /// gets an empty list.
        /// </summary>
        public async Task<IEnumerable<LeaveApplicationResponse>> GetTeamLeavesAsync(int userId)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(userId);
            if (user == null) return new List<LeaveApplicationResponse>();

            // Check if user is Administrator (by role name containing "admin")
            var userRole = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
            if (userRole == null) return new List<LeaveApplicationResponse>();

            IEnumerable<LeaveApplication> leaves;
            
            // The same "admin" substring test as GetPendingApprovalsAsync decides whether the user
            // sees every leave.
            if (userRole.RoleName?.ToLower().Contains("admin") == true)
            {
                // Administrators can see all leaves
                leaves = await _unitOfWork.LeaveApplications.GetAllAsync();
            }
            else
            {
                // Get team member IDs (users who report to this user)
                var teamMembers = await _unitOfWork.Users.FindAsync(u => u.ManagerId == userId);
                
                // Get all roles to check which ones are Administrators
                var allRoles = await _unitOfWork.Roles.GetAllAsync();
                // Collects the ids of every role whose name contains "admin", so that direct
                // reports who hold such a role are left out of the team view.
                var adminRoleIds = allRoles
                    .Where(r => r.RoleName != null && r.RoleName.ToLower().Contains("admin"))
                    .Select(r => r.Id)
                    .ToHashSet();
                
                // Filter team member IDs to exclude Administrators
                var nonAdminTeamMemberIds = teamMembers
                    .Where(tm => !adminRoleIds.Contains(tm.RoleId))
                    .Select(u => u.Id)
                    .ToList();
                
                // Include the current user themselves
                nonAdminTeamMemberIds.Add(userId);
                
                // Get leaves from non-Administrator team members and the current user
                var allLeaves = await _unitOfWork.LeaveApplications.GetAllAsync();
                // The manager's own leaves were added to the id list just above, so they appear
                // alongside those of non-admin direct reports.
                leaves = allLeaves.Where(la => nonAdminTeamMemberIds.Contains(la.UserId));
            }

            var responses = new List<LeaveApplicationResponse>();
            foreach (var leave in leaves)
                responses.Add(await MapToResponse(leave));
            return responses;
        }

        /// <summary>
        /// Only ownership is checked: it returns false when the leave is missing or belongs to
        /// another user, and otherwise cancels it and returns true.
        /// </summary>
        public async Task<bool> CancelAsync(int id, int userId)
        {
            var leave = await _unitOfWork.LeaveApplications.GetByIdAsync(id);
            if (leave == null || leave.UserId != userId) return false;

            if (leave.Status == LeaveStatus.Approved)
                await RestoreUsedDaysAsync(leave);
            // Days of an approved leave are restored before its status is overwritten, because the
            // restore decision reads the old status.
            leave.Status = LeaveStatus.Cancelled;
            leave.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.LeaveApplications.UpdateAsync(leave);
            await _unitOfWork.SaveChangesAsync();
            return true;
        }

        // Takes an approved leave's days off the used days of its year's balance
        private async Task RestoreUsedDaysAsync(LeaveApplication leave)
        {
            // The year comes from the start date, the same key ApproveAsync uses when deducting,
            // so the days return to the row they were taken from.
            var balances = await _unitOfWork.LeaveBalances.FindAsync(lb =>
                lb.UserId == leave.UserId && lb.LeaveTypeId == leave.LeaveTypeId && lb.Year == leave.StartDate.Year);
            var balance = balances.FirstOrDefault();
            if (balance == null) return;

            // For example, UsedDays 7 minus a 3-day leave leaves 4.
            balance.UsedDays -= leave.NumberOfDays;
            balance.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.LeaveBalances.UpdateAsync(balance);
        }

        /// <summary>
        /// Makes two lookups per leave, one for the user and one for the leave type, so the list
        /// methods issue two lookups for each leave they return.
        /// </summary>
        private async Task<LeaveApplicationResponse> MapToResponse(LeaveApplication leave)
        {
            var user = await _unitOfWork.Users.GetByIdAsync(leave.UserId);
            var leaveType = await _unitOfWork.LeaveTypes.GetByIdAsync(leave.LeaveTypeId);
            
            // A missing user or leave type shows as "Unknown". Otherwise the user's name is built
            // as first name, a space and last name.
            return new LeaveApplicationResponse
            {
                Id = leave.Id,
                UserId = leave.UserId,
                UserName = user != null ? $"{user.FirstName} {user.LastName}" : "Unknown",
                LeaveTypeId = leave.LeaveTypeId,
                LeaveTypeName = leaveType?.TypeName ?? "Unknown",
                StartDate = leave.StartDate,
                EndDate = leave.EndDate,
                NumberOfDays = leave.NumberOfDays,
                Reason = leave.Reason,
                Status = leave.Status,
                RejectionReason = leave.RejectionReason,
                CreatedAt = leave.CreatedAt
            };
        }
    }
}
