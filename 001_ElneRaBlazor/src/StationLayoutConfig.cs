/*
 * Holds a station's alias and its layout mode, which defaults to Classic.
 */
namespace ElneRa.Blazor;

public class StationLayoutConfig
{
    public string StationAlias { get; set; } = string.Empty;
    public string LayoutMode { get; set; } = "Classic"; 
}
