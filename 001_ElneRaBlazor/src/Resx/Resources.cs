namespace ElneRa.Blazor.Resx;

/// <summary>
/// Marker type for the UI strings in Resources.resx, asked for through IStringLocalizer&lt;Resources&gt;.
/// </summary>
public class Resources
{
}
