// One short pass through the services, wired as a host would wire them: users, a leave and its
// approval, and a payslip. Each run starts a fresh SQLite database.
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Application.Mappings;
using ReportingApp.Application.Services;
using ReportingApp.Domain.Enums;
using ReportingApp.Infrastructure;

// Builds the services by hand over one SQLite file in a data folder beside the binaries, then runs
// the steps in order, each feeding ids to the next. The admin's id goes into CreatedBy. The
// manager's id goes into the employee's ManagerId and into the pending and approve calls. The
// leave's id goes into the approval. Reordering the steps breaks these references.
var dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
Directory.CreateDirectory(dataFolder);
var options = new DbContextOptionsBuilder<ReportingDbContext>()
    .UseSqlite($"Data Source={Path.Combine(dataFolder, "reporting.db")}")
    .Options;

// The context is disposed when the program ends, and every object below uses this one instance and
// its change tracker.
using var context = new ReportingDbContext(options);
// Dropping and recreating the schema on each run leaves the seeded roles, departments and leave
// types as the only rows, so the hard-coded ids 1 to 3 below match them; EnsureCreated applies no
// migrations.
context.Database.EnsureDeleted();
context.Database.EnsureCreated();

// The unit of work wraps the same context, so every service reads and saves through one change
// tracker.
var unitOfWork = new UnitOfWork(context);
// Only the user mapping profile is registered, and UserService is the only service given the
// mapper.
var mapper = new MapperConfiguration(cfg => cfg.AddProfile<UserMappingProfile>()).CreateMapper();
var userService = new UserService(unitOfWork, mapper);
var leaveService = new LeaveService(unitOfWork);
// Uploads go under the data folder, so the files of each run sit beside its database.
var payslipService = new PayslipGenerationService(unitOfWork, Path.Combine(dataFolder, "uploads"));

// Roles 1 to 3 and departments come from the database's seed rows.
var admin = await userService.CreateAsync(new CreateUserRequest
{
    Username = "asha.admin", Email = "asha@example.com", Password = "Admin@123",
    FirstName = "Asha", LastName = "Rao", RoleId = 1, DepartmentId = 1
});
// CreatedBy takes the admin's id, so the admin must be created first.
var manager = await userService.CreateAsync(new CreateUserRequest
{
    Username = "vikram.manager", Email = "vikram@example.com", Password = "Manager@123",
    FirstName = "Vikram", LastName = "Mehta", RoleId = 2, DepartmentId = 2, CreatedBy = admin.Id
});
// ManagerId ties the employee to the manager created just above. Education is a JSON array string,
// and the salary figures are the monthly components.
var employee = await userService.CreateAsync(new CreateUserRequest
{
    Username = "priya.sharma", Email = "priya@example.com", Password = "Employee@123",
    FirstName = "Priya", LastName = "Sharma", PhoneNumber = "9876543210",
    RoleId = 3, DepartmentId = 2, ManagerId = manager.Id, CreatedBy = admin.Id,
    PAN = "ABCDE1234F",
    Education = """[{"degree":"B.Tech","tenure":"2016-2020","grade":"8.4 CGPA","board":"Anna University"}]""",
    BasicSalary = 40000, HRA = 16000, DA = 4000, TA = 2000, OtherAllowances = 1500, PFDeduction = 4800
});
foreach (var created in new[] { admin, manager, employee })
    Console.WriteLine($"User {created.Id}: {created.FirstName} {created.LastName} ({created.Username}), {created.RoleName}");

// Reading back by id shows the department and manager names resolved for the user. The
// null-forgiving operator assumes the user just created is found.
var saved = await userService.GetByIdAsync(employee.Id);
Console.WriteLine($"  {saved!.Username}: department {saved.DepartmentName}, manager {saved.ManagerName}, PAN {saved.PAN}, basic salary {saved.BasicSalary}");
Console.WriteLine($"  education {saved.Education}");

// The leave runs from seven to nine days after today. The service sets NumberOfDays, which is
// printed below.
var leave = await leaveService.CreateAsync(employee.Id, new CreateLeaveApplicationRequest
{
    LeaveTypeId = 1, StartDate = DateTime.Today.AddDays(7), EndDate = DateTime.Today.AddDays(9), Reason = "Family function"
});
Console.WriteLine($"Leave {leave.Id}: {leave.UserName}, {leave.LeaveTypeName}, {leave.StartDate:dd MMM yyyy} to {leave.EndDate:dd MMM yyyy}, {leave.NumberOfDays} days, {leave.Status}");

var pending = (await leaveService.GetPendingApprovalsAsync(manager.Id)).ToList();
Console.WriteLine($"Pending for {manager.FirstName}: {string.Join(", ", pending.Select(p => $"leave {p.Id} of {p.UserName}"))}");

// The manager approves with Status Approved. The result is nullable, which is why approved! is
// used below.
var approved = await leaveService.ApproveAsync(manager.Id, new ApproveLeaveRequest
{
    LeaveApplicationId = leave.Id, Status = LeaveStatus.Approved, Comments = "Approved"
});
Console.WriteLine($"Leave {approved!.Id} is now {approved.Status}");

// Generates the employee's payslip for the current month and year, with the admin recorded as the
// generator.
var payslip = await payslipService.GeneratePayslipAsync(employee.Id, DateTime.Today.Month, DateTime.Today.Year, admin.Id);
Console.WriteLine($"Payslip {payslip.Month}/{payslip.Year} for {employee.Username}: gross {payslip.GrossSalary:N2}, tax {payslip.TaxDeduction:N2}, " +
    $"PF {payslip.PFDeduction:N2}, net {payslip.NetSalary:N2}");
// Prints FilePath as stored, next to the path on disk rebuilt from the uploads folder, a payslips
// subfolder and the stored file name.
Console.WriteLine($"  stored as {payslip.FilePath}, written to {Path.Combine(dataFolder, "uploads", "payslips", Path.GetFileName(payslip.FilePath))}");
