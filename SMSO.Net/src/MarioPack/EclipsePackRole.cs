namespace SMSO.Net.MarioPack;

/// <summary>How a Mario pack stands beside the Eclipse characters.</summary>
public enum EclipsePackRole
{
	Unsupported = 0,
	NativeConflict,
	Cosmetic,
}
