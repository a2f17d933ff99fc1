/*
 * Tests payslip generation: gross and slab tax, net pay, the stored row, the PDF written under the
 * upload folder, and refusals. Employees are created through the user service with fixed DA, TA
 * and other deductions. HRA and PF are optional, so gross is basic + HRA + 6000. The PDF is opened
 * with PdfPig, and its text is searched for name, department and formatted net pay.
 */
using ReportingApp.Application.DTOs.Request;
using UglyToad.PdfPig;

namespace ReportingApp.Tests;

public class PayslipGenerationServiceTests : IDisposable
{
    private readonly TestApp _app = new();

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// Fixed DA 4000, TA 2000 and other deductions 200. Leaving HRA and PF null makes gross equal
    /// basic + 6000.
    /// </summary>
    private Task<Application.DTOs.Response.UserResponse> CreateEmployee(string username, decimal basicSalary, decimal? hra = null, decimal? pf = null) =>
        _app.Users.CreateAsync(new CreateUserRequest
        {
            Username = username, Email = $"{username}@example.com", Password = "Secret@123", FirstName = "Priya", LastName = "Sharma",
            RoleId = TestApp.Employee, DepartmentId = 2, BasicSalary = basicSalary, HRA = hra, DA = 4000, TA = 2000, PFDeduction = pf, OtherDeductions = 200
        });

    [Fact]
    public async Task Generate_WritesThePdfAndStoresThePayslip()
    {
        var user = await CreateEmployee("priya", 40000, hra: 16000, pf: 4800);

        // The last argument is stored as GeneratedBy on the payslip row.
        var payslip = await _app.Payslips.GeneratePayslipAsync(user.Id, 3, 2026, generatedByUserId: 1);

        // Gross 62000 is 744000 a year: (12500 + 244000 x 20%) / 12 = 5108.33 tax a month.
        Assert.Equal((62000m, 5108.33m), (payslip.GrossSalary, Math.Round(payslip.TaxDeduction, 2)));
        // 62000 = 40000 + 16000 + 4000 + 2000. Net subtracts tax, PF 4800 and other deductions
        // 200.
        Assert.Equal(62000 - payslip.TaxDeduction - 4800 - 200, payslip.NetSalary);
        // The file name is built from the three-letter month name, the year and the username. The
        // returned path is relative to the web root.
        Assert.Equal("/uploads/payslips/payslip-Mar-2026-priya.pdf", payslip.FilePath);
        var stored = Assert.Single(await _app.UnitOfWork.Payslips.FindAsync(p => p.UserId == user.Id));
        Assert.Equal((3, 2026, payslip.NetSalary, 1), (stored.Month, stored.Year, stored.NetSalary, stored.GeneratedBy));

        // The file is read back from disk in the payslips subfolder of the test's upload folder.
        using var pdf = PdfDocument.Open(Path.Combine(_app.UploadPath, "payslips", "payslip-Mar-2026-priya.pdf"));
        var text = string.Join("\n", pdf.GetPages().Select(p => p.Text));
        Assert.Contains("Priya Sharma", text);
        Assert.Contains("Engineering", text);
        // Net pay appears with two decimals after the rupee sign, formatted as the service formats
        // it under the current culture.
        Assert.Contains($"₹{payslip.NetSalary:N2}", text);
    }

    [Theory]
    [InlineData(14000, 0)]              // 240000 a year: no tax
    [InlineData(24000, 458.33)]         // 360000: 5% above 250000
    [InlineData(44000, 2708.33)]        // 600000: 12500 + 20% above 500000
    [InlineData(94000, 14375)]          // 1200000: 112500 + 30% above 1000000
    public async Task Generate_TaxesTheGrossBySlab(double basicSalary, double monthlyTax)
    {
        // DA and TA add 6000 to the basic salary.
        var user = await CreateEmployee("priya", (decimal)basicSalary);

        // Without HRA or PF, the second row's basic 24000 gives gross 30000, or 360000 a year.
        // Five percent of the 110000 above 250000 is 5500, and 5500 / 12 ≈ 458.333.
        var payslip = await _app.Payslips.GeneratePayslipAsync(user.Id, 4, 2026, 1);

        // Tax is compared after rounding to two places because the monthly division rarely ends
        // evenly.
        Assert.Equal((decimal)monthlyTax, Math.Round(payslip.TaxDeduction, 2));
    }

    [Fact]
    public async Task Generate_RefusesASecondSlipAnUnknownUserAndAUserWithoutSalary()
    {
        var user = await CreateEmployee("priya", 40000);
        // Created without a basic salary, so no salary row is expected.
        var unpaid = await _app.CreateUser("ravi", TestApp.Employee);
        await _app.Payslips.GeneratePayslipAsync(user.Id, 5, 2026, 1);

        // xUnit's ThrowsAsync<Exception> matches only that exact type, so the service must throw a
        // plain Exception.
        Assert.Contains("already exists", (await Assert.ThrowsAsync<Exception>(() => _app.Payslips.GeneratePayslipAsync(user.Id, 5, 2026, 1))).Message);
        Assert.Equal("User not found", (await Assert.ThrowsAsync<Exception>(() => _app.Payslips.GeneratePayslipAsync(999, 5, 2026, 1))).Message);
        Assert.Equal("User salary details not found", (await Assert.ThrowsAsync<Exception>(() => _app.Payslips.GeneratePayslipAsync(unpaid.Id, 5, 2026, 1))).Message);
        // The failed calls stored nothing: only the first payslip exists, and no file was written
        // for the user without salary.
        Assert.Single(await _app.UnitOfWork.Payslips.GetAllAsync());
        Assert.False(File.Exists(Path.Combine(_app.UploadPath, "payslips", "payslip-May-2026-ravi.pdf")));
    }
}
