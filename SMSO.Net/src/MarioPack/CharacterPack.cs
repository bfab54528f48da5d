namespace SMSO.Net.MarioPack;

/// <summary>
/// Pack model ids and the packs that bring their own body angles.
/// </summary>
public static class CharacterPack
{
	/// <summary>
	/// Display names of the packs that replace BodyAngleFree.prm with their own body params, so
	/// remotes skip the walk lean for them.
	/// </summary>
	public static readonly string[] BodyAngleFreeReplacementDisplayNames =
	[
		"Piantissimo",
		"Shadow Mario",
	];

	/// <summary>Trimmed and lower-case; null gives an empty id.</summary>
	public static string NormalizeModelId(string? modelId) =>
		modelId?.Trim().ToLowerInvariant() ?? "";

	/// <summary>Trimmed, case-insensitive match against <see cref="BodyAngleFreeReplacementDisplayNames"/>.</summary>
	public static bool AllowsBodyAngleFreeReplacement(string displayName) =>
		!string.IsNullOrWhiteSpace(displayName) &&
		BodyAngleFreeReplacementDisplayNames.Contains(displayName.Trim(), StringComparer.OrdinalIgnoreCase);
}
