using ElneRa.Shared;

namespace ElneRa.Blazor.Models;

/// <summary>
/// Wraps a <see cref="KitchenOrder"/> with the state needed to render it as a card.
/// </summary>
public record RenderCard(
    KitchenOrder Order,
    string Half)
{
    /// <summary>CSS class applied to the card.</summary>
    public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// Optional maximum height of the items container, in pixels.
    /// </summary>
    public int? ItemsMaxHeightPx { get; set; }

    /// <summary>
    /// Column index from the previous render.
    /// </summary>
    public int? PreviousColumn { get; set; }

    /// <summary>
    /// Row index from the previous render.
    /// </summary>
    public int? PreviousRow { get; set; }
}
