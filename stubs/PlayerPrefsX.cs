// Stand-in for the PlayerPrefsX helper script: an int array kept in PlayerPrefs as one
// comma-separated string.
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetIntArray(string key, int[] intArray) => PlayerPrefs.SetString(key, string.Join(",", intArray));

    public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
    {
        string saved = PlayerPrefs.GetString(key, "");
        return saved == "" ? Enumerable.Repeat(defaultValue, defaultSize).ToArray() : saved.Split(',').Select(int.Parse).ToArray();
    }
}
