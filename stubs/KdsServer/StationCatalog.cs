// Part of the order server stand-in: stations, their sounds and urgency levels, read from a JSON file.
using System.Text.Json;
using ElneRa.Shared;

namespace KdsServer;

public record UrgencyLevel(int MaxMinutes, string Label, string Color);

/// <summary>
/// The stand-in's own shape of the app's UrgencyConfigDto.
/// </summary>
public record UrgencyConfig(string StationAlias, List<UrgencyLevel> Levels, bool IsEnabled, string DefaultColor);

public class StationCatalog
{
    public List<StationDto> Stations { get; set; } = new();
    public UrgencyConfig Urgency { get; set; } = new("", new(), true, "#cccccc");

    public static StationCatalog Load(string path) =>
        JsonSerializer.Deserialize<StationCatalog>(File.ReadAllText(path))!;

    public StationDto? Find(string alias) =>
        Stations.FirstOrDefault(s => s.StationAlias.Equals(alias, StringComparison.OrdinalIgnoreCase));

    public UrgencyConfig UrgencyFor(StationDto station) => Urgency with { StationAlias = station.StationAlias };
}
