namespace SMSO.Net;

/// <summary>
/// Pure routing policy for stage moves when the title / pause mission
/// tables leave <c>episode</c> at <c>0xFF</c> (unset). Keeps move-stage
/// transitions by default and reserves episode-select for hops between
/// worlds.
/// </summary>
public static class EclipseMoveStageRouting
{
    /// <summary>
    /// Only these two outcomes exist; every path below returns one of them.
    /// </summary>
    public enum Outcome
    {
        /// <summary>Use game <c>moveStage</c>.</summary>
        MoveStage,
        /// <summary>Apply explicit episode select via <c>LiveManager::setNextStage</c>.</summary>
        EpisodeSelect,
    }

    public const byte UnsetEpisode = 0xFF;
    public const byte TitleOptionsArea = 0x0F;
    public const byte DelfinoPlazaArea = 0x01;
    public const byte EclipseIsleDelfinoArea = 78;

    /// <summary>
    /// Decide transition type when <c>setNextStage</c> defers: episode is
    /// <see cref="UnsetEpisode" />.
    /// </summary>
    public static Outcome ResolveUnsetEpisode(
        byte currentArea,
        byte currentEpisode,
        byte nextArea,
        int currentShineStageId,
        int nextShineStageId,
        bool nextIsSingleEpisodeLoadArea,
        bool forceEpisodeSelectFlag = false)
    {
        // Pause / title option maps own their mission loaders.
        if (nextArea == TitleOptionsArea)
            return Outcome.MoveStage;

        // Leaving an options map keeps moveStage as well.
        if (currentArea == TitleOptionsArea)
            return Outcome.MoveStage;

        // Solo-episode destinations always use moveStage.
        if (nextIsSingleEpisodeLoadArea)
            return Outcome.MoveStage;

        // Delfino Plaza and Eclipse Isle Delfino always use moveStage.
        if (nextArea == DelfinoPlazaArea || nextArea == EclipseIsleDelfinoArea)
            return Outcome.MoveStage;

        // Roof always uses moveStage.
        if (nextArea == (int)StageArea.Roof)
            return Outcome.MoveStage;

        // A negative id means the destination has no shine world, so there is no episode to
        // select.
        if (nextShineStageId < 0)
            return Outcome.MoveStage;

        var sameWorldShine = currentShineStageId == nextShineStageId &&
                             nextShineStageId >= 0;
        var sameArea = currentArea == nextArea;
        // A hop between areas of the same world keeps moveStage unless the caller forces episode
        // select.
        if (sameWorldShine && !sameArea && !forceEpisodeSelectFlag)
            return Outcome.MoveStage;

        // Reached for a change of world, for re-entering the same area, or when forcing is on.
        return Outcome.EpisodeSelect;
    }

    /// <summary>
    /// After an episode-select defer, the game only clears
    /// <c>NextMissionType = 0</c> when <c>episodeID == 0xFF</c> or
    /// <c>getArea() == nextArea</c>; clear it here when the area changes.
    /// </summary>
    public static bool ShouldClearMissionOnSingleEpisodeUnset(
        byte currentArea,
        byte nextArea) =>
        currentArea != nextArea;
}
