namespace SMSO.Net;

/// <summary>The bathtub grip's hip-drop is replayed through <see cref="VisitObjectPolicy.TagBathtubGrip"/>, never smashed.</summary>
public static class BathtubGripPolicy
{
    /// <summary>Hip-drop bathtub grip object.</summary>
    public const uint BathtubGripId = 0x2000_0012;

    public static bool ShouldSkipRemoteSmash(uint objectId) => objectId == BathtubGripId;
}
