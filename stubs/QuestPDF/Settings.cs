// Stand-in for the QuestPDF package, which no registry here serves: only the members that
// PayslipGenerationService calls. See README.md.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    // Process-wide; a document is generated only once a license type is set.
    public static LicenseType? License { get; set; }
}
