/*
 * Builds a monthly salary slip for one user. It first rejects a month that already has a payslip,
 * then reads the user, role, department and current salary details through the unit of work. From
 * those it works out gross pay, tax, deductions and net pay, draws them on an A4 PDF with QuestPDF
 * under the upload folder, and finally saves a Payslip row with the same figures and the PDF's web
 * path. CalculateTax is the only helper, called once the gross is known.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ReportingApp.Application.Interfaces;
using ReportingApp.Domain.Entities;

namespace ReportingApp.Application.Services;

public class PayslipGenerationService
{
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Disk root for uploads; each PDF goes into its "payslips" subfolder.
    /// </summary>
    private readonly string _uploadPath;

    public PayslipGenerationService(IUnitOfWork unitOfWork, string uploadPath)
    {
        _unitOfWork = unitOfWork;
        _uploadPath = uploadPath;
        
        // QuestPDF reads this static license setting when generating, so it is set here, before
        // any GeneratePdf call, for every instance.
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Throws when a payslip for the same user, month and year exists, or when the user or current
    /// salary details are missing. The month must be 1–12 or the DateTime built from it throws.
    /// </summary>
    public async Task<Payslip> GeneratePayslipAsync(int userId, int month, int year, int generatedByUserId)
    {
        // Check if payslip already exists for this month/year/user
        var existingPayslips = await _unitOfWork.Payslips.FindAsync(
            p => p.UserId == userId && p.Month == month && p.Year == year
        );
        // This check runs before any lookup or file write, so a duplicate request leaves no PDF
        // behind.
        if (existingPayslips.Any())
        {
            throw new Exception($"Payslip for {new DateTime(year, month, 1):MMMM yyyy} already exists for this user. Please delete the existing payslip first.");
        }

        var user = await _unitOfWork.Users.GetByIdAsync(userId);
        if (user == null)
        {
            throw new Exception("User not found");
        }

        // Get user's department and role details
        string? departmentName = null;
        if (user.DepartmentId.HasValue)
        {
            var department = await _unitOfWork.Departments.GetByIdAsync(user.DepartmentId.Value);
            departmentName = department?.DepartmentName;
        }
        
        var role = await _unitOfWork.Roles.GetByIdAsync(user.RoleId);
        // A missing role still yields a slip, printed with "N/A" as the designation.
        var roleName = role?.RoleName ?? "N/A";

        // Only rows flagged current are considered; if several match, the first returned is used.
        var salaryDetails = (await _unitOfWork.UserSalaryDetails.FindAsync(
            d => d.UserId == userId && d.IsCurrent
        )).FirstOrDefault();

        if (salaryDetails == null)
        {
            throw new Exception("User salary details not found");
        }

        // Each missing salary component counts as zero, so a partly filled record still produces a
        // slip.
        decimal basicSalary = salaryDetails.BasicSalary ?? 0;
        decimal hra = salaryDetails.HRA ?? 0;
        decimal da = salaryDetails.DA ?? 0;
        decimal ta = salaryDetails.TA ?? 0;
        decimal otherAllowances = salaryDetails.OtherAllowances ?? 0;
        
        decimal grossSalary = basicSalary + hra + da + ta + otherAllowances;
        decimal pfDeduction = salaryDetails.PFDeduction ?? 0;
        decimal otherDeductions = salaryDetails.OtherDeductions ?? 0;
        // Tax is derived from gross pay alone; PF and other deductions do not lower the taxed
        // amount.
        decimal taxDeduction = CalculateTax(grossSalary);
        decimal totalDeductions = taxDeduction + pfDeduction + otherDeductions;
        // Net pay is not clamped, so deductions above gross give a negative figure.
        decimal netSalary = grossSalary - totalDeductions;

        // The abbreviated month and the username make the name, so the same user and month always
        // map to the same file.
        string fileName = $"payslip-{new DateTime(year, month, 1):MMM-yyyy}-{user.Username}.pdf";
        // The stored web path and the disk path below both end in the same file name but have
        // different roots.
        string filePath = $"/uploads/payslips/{fileName}";
        string fullPath = Path.Combine(_uploadPath, "payslips", fileName);

        // Creates the payslips folder if absent, so the first PDF can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(2, Unit.Centimetre);
                page.PageColor(Colors.White);
                page.DefaultTextStyle(x => x.FontSize(11));

                page.Header()
                    .Text($"SALARY SLIP - {new DateTime(year, month, 1):MMMM yyyy}")
                    .SemiBold().FontSize(20).FontColor(Colors.Blue.Medium);

                page.Content()
                    .PaddingVertical(1, Unit.Centimetre)
                    .Column(x =>
                    {
                        x.Spacing(10);

                        x.Item().BorderBottom(1).PaddingBottom(5).Text("Employee Information").SemiBold().FontSize(14);
                        x.Item().Row(row =>
                        {
                            row.RelativeItem().Text($"Name: {user.FirstName} {user.LastName}");
                            row.RelativeItem().Text($"Employee ID: {user.Id}");
                        });
                        x.Item().Row(row =>
                        {
                            row.RelativeItem().Text($"Email: {user.Email}");
                            row.RelativeItem().Text($"Designation: {roleName}");
                        });
                        // The department line is omitted when the user has no department or it has
                        // no name.
                        if (!string.IsNullOrEmpty(departmentName))
                        {
                            x.Item().Text($"Department: {departmentName}");
                        }

                        x.Item().PaddingTop(20).BorderBottom(1).PaddingBottom(5).Text("Earnings").SemiBold().FontSize(14);
                        
                        // Cells fill the two columns left to right, so each label must be followed
                        // by its amount cell to keep rows aligned.
                        x.Item().Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn();
                                columns.ConstantColumn(100);
                            });

                            table.Cell().Text("Basic Salary");
                            table.Cell().AlignRight().Text($"₹{basicSalary:N2}");

                            table.Cell().Text("House Rent Allowance (HRA)");
                            table.Cell().AlignRight().Text($"₹{hra:N2}");

                            table.Cell().Text("Dearness Allowance (DA)");
                            table.Cell().AlignRight().Text($"₹{da:N2}");

                            table.Cell().Text("Travel Allowance (TA)");
                            table.Cell().AlignRight().Text($"₹{ta:N2}");

                            // A zero "other" amount gets no row, though the gross always includes
                            // it.
                            if (otherAllowances > 0)
                            {
                                table.Cell().Text("Other Allowances");
                                table.Cell().AlignRight().Text($"₹{otherAllowances:N2}");
                            }

                            table.Cell().BorderTop(1).PaddingTop(5).Text("Gross Salary").SemiBold();
                            table.Cell().BorderTop(1).PaddingTop(5).AlignRight().Text($"₹{grossSalary:N2}").SemiBold();
                        });

                        x.Item().PaddingTop(20).BorderBottom(1).PaddingBottom(5).Text("Deductions").SemiBold().FontSize(14);

                        x.Item().Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn();
                                columns.ConstantColumn(100);
                            });

                            table.Cell().Text("Tax Deduction");
                            table.Cell().AlignRight().Text($"₹{taxDeduction:N2}");

                            table.Cell().Text("Provident Fund (PF)");
                            table.Cell().AlignRight().Text($"₹{pfDeduction:N2}");

                            if (otherDeductions > 0)
                            {
                                table.Cell().Text("Other Deductions");
                                table.Cell().AlignRight().Text($"₹{otherDeductions:N2}");
                            }

                            table.Cell().BorderTop(1).PaddingTop(5).Text("Total Deductions").SemiBold();
                            table.Cell().BorderTop(1).PaddingTop(5).AlignRight().Text($"₹{totalDeductions:N2}").SemiBold();
                        });

                        x.Item().PaddingTop(20).Background(Colors.Blue.Lighten3).Padding(10).Row(row =>
                        {
                            row.RelativeItem().Text("NET SALARY").FontSize(16).SemiBold();
                            row.ConstantItem(100).AlignRight().Text($"₹{netSalary:N2}").FontSize(16).SemiBold();
                        });

                        // The printed date uses the server's local time, while GeneratedAt below
                        // stores UTC.
                        x.Item().PaddingTop(40).AlignRight().Text($"Generated on: {DateTime.Now:dd MMM yyyy}")
                            .FontSize(10).Italic();
                    });
            });
        });

        // The PDF is written before the record is added and saved, so if saving fails, the file
        // stays on disk with no matching row.
        document.GeneratePdf(fullPath);

        var payslip = new Payslip
        {
            UserId = userId,
            Month = month,
            Year = year,
            BasicSalary = basicSalary,
            HRA = hra,
            DA = da,
            TA = ta,
            OtherAllowances = otherAllowances,
            GrossSalary = grossSalary,
            TaxDeduction = taxDeduction,
            PFDeduction = pfDeduction,
            OtherDeductions = otherDeductions,
            NetSalary = netSalary,
            FilePath = filePath,
            GeneratedBy = generatedByUserId,
            GeneratedAt = DateTime.UtcNow,
            CreatedAt = DateTime.UtcNow
        };

        await _unitOfWork.Payslips.AddAsync(payslip);
        // The row is persisted here; the returned entity carries the values it was saved with.
        await _unitOfWork.SaveChangesAsync();

        return payslip;
    }

    /// <summary>
    /// Monthly gross is annualised, taxed by slab, and the yearly tax is divided by 12 to get a
    /// monthly deduction.
    /// </summary>
    private decimal CalculateTax(decimal grossSalary)
    {
        decimal annualSalary = grossSalary * 12;
        
        // Simplified Indian income tax calculation
        // FY 2024-25 tax slabs (old regime)
        if (annualSalary <= 250000) return 0; // 0% up to 2.5L
        // 5% applies only to the part above 250,000; for example, an annual 400,000 gives 150,000
        // × 0.05 / 12 = 625 a month.
        if (annualSalary <= 500000) return (annualSalary - 250000) * 0.05m / 12; // 5% for 2.5L-5L
        // 12,500 is the full 5% slab tax on 250,000–500,000. For example, a monthly gross of
        // 50,000 gives an annual 600,000, so the tax is (12,500 + 100,000 × 0.20) / 12 ≈ 2,708.33.
        // The final 112,500 base also adds the full 20% slab, 100,000.
        if (annualSalary <= 1000000) return (12500 + (annualSalary - 500000) * 0.20m) / 12; // 20% for 5L-10L
        
        // 30% for above 10L
        return (112500 + (annualSalary - 1000000) * 0.30m) / 12;
    }
}
