// Stand-in for the QuestPDF package, which no registry here serves: only the members that
// PayslipGenerationService calls. See README.md.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community
}

public enum Unit
{
    Centimetre
}

internal static class UnitExtensions
{
    // PDF pages are measured in points: 72 to the inch, 2.54 centimetres to the inch.
    internal static float ToPoints(this float value, Unit unit) => unit switch
    {
        Unit.Centimetre => value * 72f / 2.54f,
        _ => throw new ArgumentOutOfRangeException(nameof(unit))
    };
}
