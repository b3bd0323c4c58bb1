namespace ElneRa.Blazor.Dtos;

/// <summary>
/// Per-station urgency level configuration.
/// </summary>
public class UrgencyConfigDto
{
    /// <summary>
    /// Station alias.
    /// </summary>
    public string StationAlias { get; set; } = string.Empty;

    /// <summary>
    /// Urgency level definitions.
    /// </summary>
    public List<UrgencyLevelDto> Levels { get; set; } = new();

    /// <summary>
    /// Whether urgency coloring is enabled for this station.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Default color.
    /// </summary>
    public string DefaultColor { get; set; } = "#cccccc";
}

/// <summary>
/// Single urgency level definition.
/// </summary>
public class UrgencyLevelDto
{
    /// <summary>
    /// Maximum elapsed minutes for this level to apply.
    /// </summary>
    public int MaxMinutes { get; set; }

    /// <summary>
    /// Optional label text.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Color (Hex).
    /// </summary>
    public string Color { get; set; } = "#cccccc"; 
}
