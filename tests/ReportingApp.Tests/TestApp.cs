/*
 * Wires the real services over an in-memory SQLite database that is created with its seed rows,
 * plus a temporary upload folder, for one test at a time. The constructor opens the connection,
 * builds the schema and then hands one unit of work to the user, leave and payslip services, so
 * every service and every test check share one context. Dispose releases the context, the
 * connection and the folder.
 */
using AutoMapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.DTOs.Response;
using ReportingApp.Application.Mappings;
using ReportingApp.Application.Services;
using ReportingApp.Infrastructure;

namespace ReportingApp.Tests;

/// <summary>
/// The services wired as the example wires them, on a fresh in-memory SQLite database with its
/// seed rows, and a temporary upload folder.
/// </summary>
public sealed class TestApp : IDisposable
{
    // Seeded role ids
    public const int Administrator = 1, Manager = 2, Employee = 3;

    /// <summary>
    /// An in-memory SQLite database lives only while its connection stays open, so the connection
    /// is opened once and kept until Dispose.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");

    public TestApp()
    {
        _connection.Open();
        Context = new ReportingDbContext(new DbContextOptionsBuilder<ReportingDbContext>().UseSqlite(_connection).Options);
        // Creates the tables and seed data on the empty database. Role ids 1 to 3 and the
        // department names the tests expect come from it.
        Context.Database.EnsureCreated();
        UnitOfWork = new UnitOfWork(Context);
        Users = new UserService(UnitOfWork, new MapperConfiguration(cfg => cfg.AddProfile<UserMappingProfile>()).CreateMapper());
        Leaves = new LeaveService(UnitOfWork);
        // UploadPath is already set here, because auto-property initialisers run before the
        // constructor body.
        Payslips = new PayslipGenerationService(UnitOfWork, UploadPath);
    }

    public ReportingDbContext Context { get; }
    public UnitOfWork UnitOfWork { get; }
    public UserService Users { get; }
    public LeaveService Leaves { get; }
    public PayslipGenerationService Payslips { get; }
    /// <summary>
    /// Each instance gets its own uniquely named temporary folder, so tests never share payslip
    /// files.
    /// </summary>
    public string UploadPath { get; } = Directory.CreateTempSubdirectory("reportingapp-tests-").FullName;

    /// <summary>
    /// FirstName is the username and LastName is "Test", which gives display names such as "name
    /// Test". The password is known so password tests can check it.
    /// </summary>
    public Task<UserResponse> CreateUser(string username, int roleId, int? managerId = null, decimal? basicSalary = null) =>
        Users.CreateAsync(new CreateUserRequest
        {
            Username = username, Email = $"{username}@example.com", Password = "Secret@123",
            FirstName = username, LastName = "Test", RoleId = roleId, DepartmentId = 2, ManagerId = managerId, BasicSalary = basicSalary
        });

    public void Dispose()
    {
        // The context is disposed before the connection it uses. The folder is deleted recursively
        // along with any payslips written into it.
        Context.Dispose();
        _connection.Dispose();
        Directory.Delete(UploadPath, true);
    }
}
