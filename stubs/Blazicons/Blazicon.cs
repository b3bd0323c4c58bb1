// Stand-in for the Blazicons packages (not served by the package registry here): the component,
// the icon type and the icons the app uses, each drawn as a blank placeholder.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazicons;

/// <summary>
/// Renders an icon as an inline SVG, 1em square; extra attributes such as class pass through.
/// </summary>
public class Blazicon : ComponentBase
{
    [Parameter] public SvgIcon Svg { get; set; } = default!;

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "width", "1em");
        builder.AddAttribute(3, "height", "1em");
        builder.AddAttribute(4, "viewBox", "0 0 16 16");
        builder.AddAttribute(5, "fill", "currentColor");
        builder.AddAttribute(6, "data-icon", Svg?.Name);
        builder.OpenElement(7, "title");
        builder.AddContent(8, Svg?.Name);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// An icon, known here only by its name.
/// </summary>
public class SvgIcon
{
    public SvgIcon(string name) => Name = name;

    public string Name { get; }
}

public static class FontAwesomeSolidIcon
{
    public static SvgIcon AnglesLeft { get; } = new(nameof(AnglesLeft));
    public static SvgIcon AnglesRight { get; } = new(nameof(AnglesRight));
    public static SvgIcon ArrowLeft { get; } = new(nameof(ArrowLeft));
    public static SvgIcon Display { get; } = new(nameof(Display));
    public static SvgIcon FolderOpen { get; } = new(nameof(FolderOpen));
    public static SvgIcon Link { get; } = new(nameof(Link));
    public static SvgIcon Minus { get; } = new(nameof(Minus));
    public static SvgIcon NoteSticky { get; } = new(nameof(NoteSticky));
    public static SvgIcon Plus { get; } = new(nameof(Plus));
    public static SvgIcon RectangleList { get; } = new(nameof(RectangleList));
    public static SvgIcon Reply { get; } = new(nameof(Reply));
    public static SvgIcon Table { get; } = new(nameof(Table));
    public static SvgIcon TableColumns { get; } = new(nameof(TableColumns));
}

public static class BootstrapIcon
{
    public static SvgIcon PersonFill { get; } = new(nameof(PersonFill));
    public static SvgIcon PersonVcardFill { get; } = new(nameof(PersonVcardFill));
    public static SvgIcon Receipt { get; } = new(nameof(Receipt));
    public static SvgIcon VolumeMuteFill { get; } = new(nameof(VolumeMuteFill));
    public static SvgIcon VolumeUpFill { get; } = new(nameof(VolumeUpFill));
}

public static class GoogleMaterialFilledIcon
{
    public static SvgIcon Fullscreen { get; } = new(nameof(Fullscreen));
    public static SvgIcon FullscreenExit { get; } = new(nameof(FullscreenExit));
    public static SvgIcon Help { get; } = new(nameof(Help));
    public static SvgIcon Refresh { get; } = new(nameof(Refresh));
    public static SvgIcon TableBar { get; } = new(nameof(TableBar));
}
