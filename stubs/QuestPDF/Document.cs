// Stand-in for the QuestPDF package, which no registry here serves: only the members that
// PayslipGenerationService calls. It lays the pages out itself and draws them into a PDF with
// SkiaSharp. See README.md.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public class Document
{
    private readonly List<PageDescriptor> _pages = new();

    public static Document Create(Action<Document> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    public void Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    public void GeneratePdf(string filePath)
    {
        if (Settings.License is null)
            throw new InvalidOperationException("Set QuestPDF.Settings.License before generating a document.");

        using var stream = File.Create(filePath);
        using var pdf = SKDocument.CreatePdf(stream);
        foreach (var page in _pages)
            page.Draw(pdf);
        pdf.Close();
    }
}

/// <summary>
/// One page: the header at the top of the area inside the margins, the content below it.
/// Content that runs past the bottom margin is not carried to another page.
/// </summary>
public class PageDescriptor
{
    private PageSize _size = PageSizes.A4;
    private float _margin;
    private string _color = Colors.White;
    private readonly Container _header;
    private readonly Container _content;

    internal TextStyle DefaultStyle { get; private set; } = new();

    internal PageDescriptor()
    {
        _header = new Container(this);
        _content = new Container(this);
    }

    public void Size(PageSize size) => _size = size;
    public void Margin(float value, Unit unit) => _margin = value.ToPoints(unit);
    public void PageColor(string color) => _color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => DefaultStyle = handler(new TextStyle());
    public Container Header() => _header;
    public Container Content() => _content;

    internal void Draw(SKDocument pdf)
    {
        var canvas = pdf.BeginPage(_size.Width, _size.Height);
        canvas.Clear(SKColor.Parse(_color));

        var area = new SKRect(_margin, _margin, _size.Width - _margin, _size.Height - _margin);
        var headerHeight = _header.Measure(area.Width).Height;
        _header.Draw(canvas, new SKRect(area.Left, area.Top, area.Right, area.Top + headerHeight));
        _content.Draw(canvas, new SKRect(area.Left, area.Top + headerHeight, area.Right, area.Bottom));

        pdf.EndPage();
    }
}
