namespace SMSO.Net;

/// <summary>
/// Stage enemy Mario rigs load the retail player Mario models instead of
/// the stage archive's authored body, except for the local player and
/// remote TMario puppets.
/// </summary>
public static class EnemyMarioModelPolicy
{
    /// <summary>True when this asset load must use retail player Mario BMD/BAS, not the stage archive.</summary>
    public static bool MustLoadFromRetailMarioArchive(
        bool isStageEnemyMario,
        bool isLocalPlayer,
        bool isRemoteTMarioPuppet)
    {
        if (!isStageEnemyMario)
            return false;
        // Local player and remote TMario puppets keep the stage archive.
        if (isLocalPlayer || isRemoteTMarioPuppet)
            return false;
        // Only stage enemy Marios that are neither the local player nor a remote puppet get here.
        return true;
    }
}
