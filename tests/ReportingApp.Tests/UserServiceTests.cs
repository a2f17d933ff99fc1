/*
 * Tests the user service for creation, reads, partial updates, deletion, role and department
 * filters, selectable users, duplicate checks and password changes. A full employee with
 * documents, an education list and salary is created through CreateEmployee under a manager, and
 * stored rows are checked through the unit of work. Education travels as a JSON string and is
 * parsed back with ParseEducation for comparison.
 */
using System.Text.Json;
using ReportingApp.Application.DTOs;
using ReportingApp.Application.DTOs.Request;

namespace ReportingApp.Tests;

public class UserServiceTests : IDisposable
{
    /// <summary>
    /// A JSON array of two education entries. Creating the employee is expected to store one
    /// education row for each.
    /// </summary>
    private const string Education = """[{"degree":"B.Tech","tenure":"2016-2020","grade":"8.4","board":"Anna University"},{"degree":"M.Tech","tenure":"2020-2022","grade":"9.1","board":"IIT Madras"}]""";
    private readonly TestApp _app = new();

    public void Dispose() => _app.Dispose();

    private Task<Application.DTOs.Response.UserResponse> CreateEmployee(int managerId) =>
        _app.Users.CreateAsync(new CreateUserRequest
        {
            Username = "priya", Email = "priya@example.com", Password = "Secret@123", FirstName = "Priya", LastName = "Sharma",
            PhoneNumber = "9876543210", RoleId = TestApp.Employee, DepartmentId = 2, ManagerId = managerId,
            PAN = "ABCDE1234F", PanImage = "pan.png", AadharCard = "123412341234", Education = Education,
            BasicSalary = 40000, HRA = 16000, PFDeduction = 4800
        });

    /// <summary>
    /// Case-insensitive matching maps the lowercase JSON keys onto the DTO's properties, such as
    /// Degree.
    /// </summary>
    private static List<EducationDto> ParseEducation(string? json) =>
        JsonSerializer.Deserialize<List<EducationDto>>(json!, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

    [Fact]
    public async Task Create_StoresHashedPasswordDocumentsEducationAndSalary()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var created = await CreateEmployee(manager.Id);

        var user = await _app.UnitOfWork.Users.GetByIdAsync(created.Id);
        // The stored value must be a BCrypt hash of the password, not the password itself.
        Assert.NotEqual("Secret@123", user!.PasswordHash);
        Assert.True(BCrypt.Net.BCrypt.Verify("Secret@123", user.PasswordHash));
        var documents = await _app.UnitOfWork.UserDocuments.FindAsync(d => d.UserId == created.Id);
        // The PAN and Aadhar numbers each become a document row, shown as type and number and
        // sorted for a stable comparison.
        Assert.Equal(["AADHAR:123412341234", "PAN:ABCDE1234F"], documents.Select(d => $"{d.DocumentType}:{d.DocumentNumber}").Order());
        Assert.Equal(2, (await _app.UnitOfWork.UserEducation.FindAsync(e => e.UserId == created.Id)).Count());
        var salary = Assert.Single(await _app.UnitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == created.Id));
        // A new salary row is marked as current.
        Assert.True(salary.IsCurrent);
        Assert.Equal(16000, salary.HRA);
    }

    [Fact]
    public async Task CreateAndUpdate_RefuseAnImageWithoutItsNumber()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);

        // An image without its number is refused on create and on update. Only the first user
        // exists afterwards, so nothing was saved.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _app.Users.CreateAsync(new CreateUserRequest
            { Username = "a", Email = "a@example.com", Password = "x", FirstName = "A", LastName = "B", RoleId = 3, PanImage = "pan.png" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _app.Users.CreateAsync(new CreateUserRequest
            { Username = "b", Email = "b@example.com", Password = "x", FirstName = "A", LastName = "B", RoleId = 3, AadharImage = "aadhar.png" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _app.Users.UpdateAsync(user.Id, new UpdateUserRequest { PanImage = "pan.png" }));
        Assert.Single(await _app.Users.GetAllAsync());
    }

    [Fact]
    public async Task GetById_ReturnsRoleDepartmentManagerDocumentsEducationAndSalary()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var created = await CreateEmployee(manager.Id);

        var user = await _app.Users.GetByIdAsync(created.Id);

        Assert.Equal(("Employee", "Engineering", "vikram Test"), (user!.RoleName, user.DepartmentName, user.ManagerName));
        Assert.Equal(("ABCDE1234F", "pan.png", "123412341234"), (user.PAN, user.PanImage, user.AadharCard));
        Assert.Equal((40000m, 4800m), (user.BasicSalary, user.PFDeduction));
        // The education list comes back as it went in.
        Assert.Equivalent(ParseEducation(Education), ParseEducation(user.Education), strict: true);
        Assert.Null(await _app.Users.GetByIdAsync(999));
    }

    [Fact]
    public async Task GetAll_ListsEveryUserWithDetail()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        await CreateEmployee(manager.Id);

        var users = (await _app.Users.GetAllAsync()).OrderBy(u => u.Id).ToList();

        // Ordered by id, so creation order: the manager first, then the employee.
        Assert.Equal(["vikram", "priya"], users.Select(u => u.Username));
        Assert.Equal(("Manager", "vikram Test", "ABCDE1234F"), (users[0].RoleName, users[1].ManagerName, users[1].PAN));
    }

    [Fact]
    public async Task Update_ChangesGivenFieldsAndKeepsTheOthers()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var created = await CreateEmployee(manager.Id);

        await _app.Users.UpdateAsync(created.Id, new UpdateUserRequest
        {
            LastName = "Verma", PAN = "ZZZZZ9999Z", Education = """[{"degree":"MBA","tenure":"2023-2025","grade":"A","board":"IIM"}]"""
        });

        var user = await _app.Users.GetByIdAsync(created.Id);
        // Fields left null in the update request keep their stored values, so only the last name
        // changes here.
        Assert.Equal(("Priya", "Verma", "priya@example.com", "9876543210"), (user!.FirstName, user.LastName, user.Email, user.PhoneNumber));
        Assert.Equal((TestApp.Employee, 2, manager.Id), (user.RoleId, user.DepartmentId!.Value, user.ManagerId!.Value));
        // Changing the PAN number leaves the stored PAN image as it was.
        Assert.Equal(("ZZZZZ9999Z", "pan.png"), (user.PAN, user.PanImage));
        Assert.Equal("MBA", Assert.Single(ParseEducation(user.Education)).Degree);
        // Updating an unknown id returns null.
        Assert.Null(await _app.Users.UpdateAsync(999, new UpdateUserRequest()));
    }

    [Fact]
    public async Task Update_ChangesTheCurrentSalaryRowOrAddsOne()
    {
        var withSalary = await _app.CreateUser("asha", TestApp.Employee, basicSalary: 30000);
        var withoutSalary = await _app.CreateUser("ravi", TestApp.Employee);

        await _app.Users.UpdateAsync(withSalary.Id, new UpdateUserRequest { BasicSalary = 35000 });
        await _app.Users.UpdateAsync(withoutSalary.Id, new UpdateUserRequest { BasicSalary = 25000, HRA = 5000 });

        // The existing current row is changed in place, so the user still has exactly one salary
        // row.
        var changed = Assert.Single(await _app.UnitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == withSalary.Id));
        Assert.Equal(35000, changed.BasicSalary);
        // A user without salary gets a new row, marked current, holding the given values.
        var added = Assert.Single(await _app.UnitOfWork.UserSalaryDetails.FindAsync(s => s.UserId == withoutSalary.Id));
        Assert.Equal((25000m, 5000m, true), (added.BasicSalary!.Value, added.HRA!.Value, added.IsCurrent));
    }

    [Fact]
    public async Task Delete_RemovesTheUser()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);

        Assert.True(await _app.Users.DeleteAsync(user.Id));
        Assert.Null(await _app.Users.GetByIdAsync(user.Id));
        // A second delete of the same id reports false.
        Assert.False(await _app.Users.DeleteAsync(user.Id));
    }

    [Fact]
    public async Task GetByRole_ListsUsersOfThatRole()
    {
        await _app.CreateUser("vikram", TestApp.Manager);
        await _app.CreateUser("asha", TestApp.Employee);
        await _app.CreateUser("ravi", TestApp.Employee);

        var employees = await _app.Users.GetByRoleAsync(TestApp.Employee);

        Assert.Equal(["asha", "ravi"], employees.Select(u => u.Username).Order());
    }

    [Fact]
    public async Task GetByDepartment_ListsUsersOfThatDepartment()
    {
        await _app.CreateUser("asha", TestApp.Employee);
        // Department 3 is seeded as Finance, while TestApp puts every user in department 2.
        await _app.Users.CreateAsync(new CreateUserRequest
            { Username = "meena", Email = "meena@example.com", Password = "x", FirstName = "Meena", LastName = "Iyer", RoleId = 3, DepartmentId = 3 });

        var finance = Assert.Single(await _app.Users.GetByDepartmentAsync(3));

        Assert.Equal(("meena", "Finance"), (finance.Username, finance.DepartmentName));
    }

    [Fact]
    public async Task GetSelectableUsers_GivesAnAdminEveryNonAdminAndOthersTheirNonAdminReports()
    {
        var admin = await _app.CreateUser("root", TestApp.Administrator);
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        await _app.CreateUser("asha", TestApp.Employee, manager.Id);
        await _app.CreateUser("deputy", TestApp.Administrator, manager.Id);
        await _app.CreateUser("ravi", TestApp.Employee);

        var forAdmin = await _app.Users.GetSelectableUsersAsync(admin.Id);
        var forManager = await _app.Users.GetSelectableUsersAsync(manager.Id);

        // An administrator sees all non-administrators, which leaves out themselves and the
        // deputy.
        Assert.Equal(["asha", "ravi", "vikram"], forAdmin.Select(u => u.Username).Order());
        // A manager sees only direct reports who are not administrators, and not themselves.
        Assert.Equal(["asha"], forManager.Select(u => u.Username));
        Assert.Empty(await _app.Users.GetSelectableUsersAsync(999));
    }

    [Fact]
    public async Task CheckDuplicate_FindsTakenValuesExceptForTheExcludedUser()
    {
        var manager = await _app.CreateUser("vikram", TestApp.Manager);
        var user = await CreateEmployee(manager.Id);

        // The field name is matched without regard to case, and the phone field is addressed as
        // "phone".
        Assert.True(await _app.Users.CheckDuplicateAsync("Username", "priya"));
        Assert.True(await _app.Users.CheckDuplicateAsync("email", "priya@example.com"));
        Assert.True(await _app.Users.CheckDuplicateAsync("phone", "9876543210"));
        Assert.False(await _app.Users.CheckDuplicateAsync("username", "nobody"));
        // Passing the owner's id excludes their own row, so their unchanged email is not a
        // duplicate.
        Assert.False(await _app.Users.CheckDuplicateAsync("email", "priya@example.com", user.Id));
        // The test expects false for "pan" even though the same PAN was stored with the user.
        Assert.False(await _app.Users.CheckDuplicateAsync("pan", "ABCDE1234F"));
    }

    [Fact]
    public async Task ChangePassword_ChecksTheCurrentPassword()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);

        // The new password is stored as a BCrypt hash that verifies against the new value.
        Assert.True(await _app.Users.ChangePasswordAsync(user.Id, new ChangePasswordRequest { CurrentPassword = "Secret@123", NewPassword = "New@456" }));
        Assert.True(BCrypt.Net.BCrypt.Verify("New@456", (await _app.UnitOfWork.Users.GetByIdAsync(user.Id))!.PasswordHash));
        // The old password no longer matches, and a wrong current password throws instead of
        // returning false.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() =>
            _app.Users.ChangePasswordAsync(user.Id, new ChangePasswordRequest { CurrentPassword = "Secret@123", NewPassword = "x" }));
        // An unknown user returns false.
        Assert.False(await _app.Users.ChangePasswordAsync(999, new ChangePasswordRequest { CurrentPassword = "a", NewPassword = "b" }));
    }

    [Fact]
    public async Task ChangePassword_AcceptsALegacyPlainTextPassword()
    {
        var user = await _app.CreateUser("asha", TestApp.Employee);
        var entity = await _app.UnitOfWork.Users.GetByIdAsync(user.Id);
        // Storing a plain value in PasswordHash simulates an account whose password was never
        // hashed.
        entity!.PasswordHash = "legacy-secret";
        await _app.UnitOfWork.SaveChangesAsync();

        Assert.True(await _app.Users.ChangePasswordAsync(user.Id, new ChangePasswordRequest { CurrentPassword = "legacy-secret", NewPassword = "New@456" }));
        // The service works on the same tracked entity, so its PasswordHash now holds the new
        // hash.
        Assert.True(BCrypt.Net.BCrypt.Verify("New@456", entity.PasswordHash));
    }
}
