/*
 * User management as callers see it: create, read, update and delete users, filter them by role or
 * department, check a field for a duplicate value, and change a password.
 */
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;

namespace ReportingApp.Application.Interfaces;

public interface IUserService
{
    Task<UserResponse?> GetByIdAsync(int id);
    Task<IEnumerable<UserResponse>> GetAllAsync();
    Task<UserResponse> CreateAsync(CreateUserRequest request);
    /// <summary>
    /// Returns a nullable result, unlike CreateAsync.
    /// </summary>
    Task<UserResponse?> UpdateAsync(int id, UpdateUserRequest request);
    Task<bool> DeleteAsync(int id);
    Task<IEnumerable<UserResponse>> GetByRoleAsync(int roleId);
    Task<IEnumerable<UserResponse>> GetByDepartmentAsync(int departmentId);
    Task<IEnumerable<UserResponse>> GetSelectableUsersAsync(int userId);
    /// <summary>
    /// The field to check is named by a string, and excludeUserId defaults to null.
    /// </summary>
    Task<bool> CheckDuplicateAsync(string field, string value, int? excludeUserId = null);
    /// <summary>
    /// The request carries both the current and the new password.
    /// </summary>
    Task<bool> ChangePasswordAsync(int id, ChangePasswordRequest request);
}
