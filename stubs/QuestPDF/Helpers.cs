// Stand-in for the QuestPDF package, which no registry here serves: only the members that
// PayslipGenerationService calls. See README.md.
namespace QuestPDF.Helpers;

/// <summary>Width and height in points.</summary>
public record PageSize(float Width, float Height);

public static class PageSizes
{
    // 210 x 297 mm
    public static readonly PageSize A4 = new(595.28f, 841.89f);
}

/// <summary>Colours as hex strings, from the Material Design palette.</summary>
public static class Colors
{
    public const string White = "#FFFFFF";

    public static class Blue
    {
        public const string Medium = "#2196F3";
        public const string Lighten3 = "#90CAF9";
    }
}
