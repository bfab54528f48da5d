/*
 * Holds one model library entry: its ID, display name, pack file, Eclipse role and target
 * character, with the role defaulting to Unsupported.
 */
using System.Text.Json;

namespace SMSO.Net.MarioPack;





public sealed class ModelLibraryEntry
{
	public string Id { get; set; } = "";

	public string DisplayName { get; set; } = "";

	public string PackFileName { get; set; } = "";

	public EclipsePackRole EclipseRole { get; set; } = EclipsePackRole.Unsupported;


	public byte EclipseTargetCharacterId { get; set; }


	/// <summary>
	/// Returns the display name when it has visible text; otherwise returns the ID.
	/// </summary>
	public override string ToString()
		{
			if (!string.IsNullOrWhiteSpace(DisplayName))
			{
				return DisplayName;
			}

			return Id;
		}
}
