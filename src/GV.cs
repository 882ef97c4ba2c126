using UnityEngine;
using System.Linq;

/// <summary>
/// The game's shared values. The ones the scripts save are read back from PlayerPrefs, under the
/// same keys, when the game starts, so progress, lives and stars survive a restart.
/// </summary>
public class GV
{
    public static int Lives = PlayerPrefs.GetInt("Lives", 100);
    public static int Deaths = PlayerPrefs.GetInt("Deaths", 0);
    // Episode is the highest level reached, CurrentEpisode the one being played; both are 1-based.
    public static int Episode = PlayerPrefs.GetInt("episode", 1);
    public static int CurrentEpisode;
    public static int Unlock = PlayerPrefs.GetInt("Unlock", 0);

    public static int[] Stars = PlayerPrefsX.GetIntArray("Stars", 0, 45);
    public static int[] DeathsPerEpisode = PlayerPrefsX.GetIntArray("DeathsPerEpisode", 0, 45);
    // Each level's time limit in seconds.
    public static float[] Times = Enumerable.Repeat(10f, 45).ToArray();

    public static int StarsForLevel1 = 20;
    public static int StarsForLevel2 = 50;
    // 2 turns replay recording on.
    public static int VideoReplay = 2;

    public static bool GamesStarts = false;
    public static bool ButtonsEnable = false;
}
