// Stand-in for the QuestPDF package, which no registry here serves: only the members that
// PayslipGenerationService calls. The layout elements: each measures itself for a given width
// and draws itself into the box its parent gives it. See README.md.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public abstract class Element
{
    // Width is what the element needs, at most the width given; height is what that width takes.
    internal abstract SKSize Measure(float width);
    internal abstract void Draw(SKCanvas canvas, SKRect box);
}

/// <summary>
/// A slot for one element. A call such as Padding or Background fills the slot with a box and
/// returns the slot inside it, so that calls chain from the outside in.
/// </summary>
public class Container : Element
{
    private readonly PageDescriptor _page;
    private Element? _child;

    internal Container(PageDescriptor page) => _page = page;

    public Container Padding(float value) => Decorate(b => b.Left = b.Top = b.Right = b.Bottom = value);
    public Container PaddingVertical(float value, Unit unit) => Decorate(b => b.Top = b.Bottom = value.ToPoints(unit));
    public Container PaddingTop(float value) => Decorate(b => b.Top = value);
    public Container PaddingBottom(float value) => Decorate(b => b.Bottom = value);
    public Container BorderTop(float value) => Decorate(b => b.BorderTop = value);
    public Container BorderBottom(float value) => Decorate(b => b.BorderBottom = value);
    public Container Background(string color) => Decorate(b => b.Background = color);
    public Container AlignRight() => Decorate(b => b.AlignRight = true);

    public TextStyle Text(string text)
    {
        var block = new TextBlock(text, _page);
        _child = block;
        return block.Style;
    }

    public void Column(Action<ColumnDescriptor> handler) => Fill(new ColumnDescriptor(_page), handler);
    public void Row(Action<RowDescriptor> handler) => Fill(new RowDescriptor(_page), handler);
    public void Table(Action<TableDescriptor> handler) => Fill(new TableDescriptor(_page), handler);

    private Container Decorate(Action<Box> set)
    {
        var box = new Box(new Container(_page));
        set(box);
        _child = box;
        return box.Inner;
    }

    private void Fill<T>(T element, Action<T> handler) where T : Element
    {
        handler(element);
        _child = element;
    }

    internal override SKSize Measure(float width) => _child?.Measure(width) ?? SKSize.Empty;
    internal override void Draw(SKCanvas canvas, SKRect box) => _child?.Draw(canvas, box);
}

/// <summary>Padding, borders, a background or right alignment around one inner slot.</summary>
internal sealed class Box : Element
{
    internal readonly Container Inner;
    internal float Left, Top, Right, Bottom, BorderTop, BorderBottom;
    internal string? Background;
    internal bool AlignRight;

    internal Box(Container inner) => Inner = inner;

    internal override SKSize Measure(float width)
    {
        var size = Inner.Measure(Math.Max(0, width - Left - Right));
        return new SKSize(size.Width + Left + Right, size.Height + Top + Bottom);
    }

    internal override void Draw(SKCanvas canvas, SKRect box)
    {
        if (Background is not null)
        {
            using var fill = new SKPaint { Color = SKColor.Parse(Background) };
            canvas.DrawRect(box, fill);
        }

        // Borders are drawn inside the box, along its whole width.
        using var line = new SKPaint { Color = SKColors.Black };
        if (BorderTop > 0) canvas.DrawRect(box.Left, box.Top, box.Width, BorderTop, line);
        if (BorderBottom > 0) canvas.DrawRect(box.Left, box.Bottom - BorderBottom, box.Width, BorderBottom, line);

        var inner = new SKRect(box.Left + Left, box.Top + Top, box.Right - Right, box.Bottom - Bottom);
        if (AlignRight) inner.Left = inner.Right - Inner.Measure(inner.Width).Width;
        Inner.Draw(canvas, inner);
    }
}

/// <summary>The style of a text, or a page's default for every text on it.</summary>
public class TextStyle
{
    internal float? Size;
    internal string? Color;
    internal bool IsSemiBold, IsItalic;

    public TextStyle FontSize(float value) { Size = value; return this; }
    public TextStyle FontColor(string color) { Color = color; return this; }
    public TextStyle SemiBold() { IsSemiBold = true; return this; }
    public TextStyle Italic() { IsItalic = true; return this; }
}

/// <summary>Text wrapped at spaces onto as many lines as the width needs.</summary>
internal sealed class TextBlock : Element
{
    // Debian's DejaVu Sans, found through fontconfig, has the rupee sign.
    private const string FontFamily = "DejaVu Sans";
    private readonly string _text;
    private readonly PageDescriptor _page;
    internal readonly TextStyle Style = new();

    internal TextBlock(string text, PageDescriptor page)
    {
        _text = text;
        _page = page;
    }

    private SKFont CreateFont()
    {
        var defaults = _page.DefaultStyle;
        var typeface = SKTypeface.FromFamilyName(FontFamily,
            Style.IsSemiBold || defaults.IsSemiBold ? SKFontStyleWeight.SemiBold : SKFontStyleWeight.Normal,
            SKFontStyleWidth.Normal,
            Style.IsItalic || defaults.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
        return new SKFont(typeface, Style.Size ?? defaults.Size ?? 12);
    }

    private List<string> Lines(SKFont font, float width)
    {
        var lines = new List<string>();
        var line = "";
        foreach (var word in _text.Split(' '))
        {
            var longer = line.Length == 0 ? word : $"{line} {word}";
            if (line.Length > 0 && font.MeasureText(longer) > width)
            {
                lines.Add(line);
                line = word;
            }
            else
            {
                line = longer;
            }
        }
        lines.Add(line);
        return lines;
    }

    internal override SKSize Measure(float width)
    {
        using var font = CreateFont();
        var lines = Lines(font, width);
        return new SKSize(Math.Min(width, lines.Max(l => font.MeasureText(l))), lines.Count * font.Spacing);
    }

    internal override void Draw(SKCanvas canvas, SKRect box)
    {
        using var font = CreateFont();
        using var paint = new SKPaint { Color = SKColor.Parse(Style.Color ?? _page.DefaultStyle.Color ?? "#000000") };
        var baseline = box.Top - font.Metrics.Ascent;
        foreach (var line in Lines(font, box.Width))
        {
            canvas.DrawText(line, box.Left, baseline, SKTextAlign.Left, font, paint);
            baseline += font.Spacing;
        }
    }
}

/// <summary>Items one below another, with the spacing between them.</summary>
public class ColumnDescriptor : Element
{
    private readonly PageDescriptor _page;
    private readonly List<Container> _items = new();
    private float _spacing;

    internal ColumnDescriptor(PageDescriptor page) => _page = page;

    public void Spacing(float value) => _spacing = value;

    public Container Item()
    {
        var item = new Container(_page);
        _items.Add(item);
        return item;
    }

    internal override SKSize Measure(float width)
    {
        var sizes = _items.Select(i => i.Measure(width)).ToList();
        return new SKSize(sizes.Select(s => s.Width).DefaultIfEmpty().Max(),
            sizes.Sum(s => s.Height) + _spacing * Math.Max(0, sizes.Count - 1));
    }

    internal override void Draw(SKCanvas canvas, SKRect box)
    {
        var top = box.Top;
        foreach (var item in _items)
        {
            var height = item.Measure(box.Width).Height;
            item.Draw(canvas, new SKRect(box.Left, top, box.Right, top + height));
            top += height + _spacing;
        }
    }
}

/// <summary>Column widths: constant ones as given, the width left over shared by relative size.</summary>
public class ColumnsDescriptor
{
    private readonly List<(float Size, bool Constant)> _sizes = new();

    public void RelativeColumn(float size = 1) => _sizes.Add((size, false));
    public void ConstantColumn(float size) => _sizes.Add((size, true));

    internal float[] Widths(float width)
    {
        var left = Math.Max(0, width - _sizes.Where(s => s.Constant).Sum(s => s.Size));
        var relative = _sizes.Where(s => !s.Constant).Sum(s => s.Size);
        return _sizes.Select(s => s.Constant ? s.Size : relative > 0 ? left * s.Size / relative : 0).ToArray();
    }
}

/// <summary>
/// Cells laid out left to right in rows of one cell a column; a row is as high as its highest
/// cell, and every cell of it gets that height.
/// </summary>
public abstract class Grid : Element
{
    private readonly PageDescriptor _page;
    private protected readonly ColumnsDescriptor Columns = new();
    private readonly List<Container> _cells = new();

    private protected Grid(PageDescriptor page) => _page = page;

    private protected Container AddCell()
    {
        var cell = new Container(_page);
        _cells.Add(cell);
        return cell;
    }

    private List<float> RowHeights(float[] widths)
    {
        var heights = new List<float>();
        for (var i = 0; i < _cells.Count; i++)
        {
            var height = _cells[i].Measure(widths[i % widths.Length]).Height;
            if (i % widths.Length == 0) heights.Add(height);
            else heights[^1] = Math.Max(heights[^1], height);
        }
        return heights;
    }

    internal override SKSize Measure(float width) => new(width, RowHeights(Columns.Widths(width)).Sum());

    internal override void Draw(SKCanvas canvas, SKRect box)
    {
        var widths = Columns.Widths(box.Width);
        var heights = RowHeights(widths);
        var top = box.Top;
        for (var row = 0; row < heights.Count; row++)
        {
            var left = box.Left;
            for (var column = 0; column < widths.Length && row * widths.Length + column < _cells.Count; column++)
            {
                _cells[row * widths.Length + column].Draw(canvas, new SKRect(left, top, left + widths[column], top + heights[row]));
                left += widths[column];
            }
            top += heights[row];
        }
    }
}

/// <summary>One row of items, each item a column of its own.</summary>
public class RowDescriptor : Grid
{
    internal RowDescriptor(PageDescriptor page) : base(page) { }

    public Container RelativeItem(float size = 1)
    {
        Columns.RelativeColumn(size);
        return AddCell();
    }

    public Container ConstantItem(float size)
    {
        Columns.ConstantColumn(size);
        return AddCell();
    }
}

public class TableDescriptor : Grid
{
    internal TableDescriptor(PageDescriptor page) : base(page) { }

    public void ColumnsDefinition(Action<ColumnsDescriptor> handler) => handler(Columns);
    public Container Cell() => AddCell();
}
