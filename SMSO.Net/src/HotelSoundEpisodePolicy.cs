namespace SMSO.Net;

/// <summary>
/// Hotel-only BGM/stream episode selection from the director episode and the episode the scene loaded with.
/// </summary>
public static class HotelSoundEpisodePolicy
{
    public const byte SirenaHotelAreaId = 7;

    /// <summary>
    /// Sound episode for the area. In the hotel, the scene-load episode is used when the
    /// director episode would arm the Shadow Mario BGM.
    /// </summary>
    public static byte SoundEpisode(byte areaId, byte directorEpisode, byte sceneLoadEpisode)
    {
        // Outside the hotel the director episode is always used unchanged.
        if (areaId != SirenaHotelAreaId)
        {
            return directorEpisode;
        }

        if (MissionWouldArmShadowMarioBgm(areaId, directorEpisode, sceneLoadEpisode))
        {
            return sceneLoadEpisode;
        }

        return directorEpisode;
    }

    /// <summary>Director episode 3 while a different, known episode was loaded with the scene.</summary>
    public static bool MissionWouldArmShadowMarioBgm(byte areaId, byte directorEpisode, byte sceneLoadEpisode)
    {
        if (areaId != SirenaHotelAreaId)
        {
            return false;
        }

        // 255 marks an unknown scene-load episode, and the director episode is kept in that case.
        return directorEpisode == 3 &&
               sceneLoadEpisode != 3 &&
               sceneLoadEpisode != 255;
    }

    /// <summary>Hotel episode 6 uses the proximity Shadow Mario chase.</summary>
    public static bool UsesProximityShadowMarioChase(byte areaId, byte directorEpisode) =>
        areaId == SirenaHotelAreaId &&
        directorEpisode == 6;
}
