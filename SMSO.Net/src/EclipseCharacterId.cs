namespace SMSO.Net;

/// <summary>Eclipse character slot, in the order of <see cref="EclipseCharacterIds.DisplayNames"/>.</summary>
public enum EclipseCharacterId : byte
{
    Mario = 0,
    Luigi,
    Piantissimo,
    ShadowMario,
}
