using UnityEngine;

/// <summary>
/// Static description of an achievement; the save data holds whether and when it was unlocked.
/// </summary>
public class AchievementInfo
{
    public enum AchievementClass
    {
        Silver, Gold, Rainbow
    };

    /// <summary>
    /// Order of achievement in the list of achievements
    /// </summary>
    public int OrderInList;
    /// <summary>
    /// Class of the achievement.
    /// </summary>
    public AchievementClass Class;
    /// <summary>
    /// Translation key of the achievement's text
    /// </summary>
    public string Text;

    /// <summary>
    /// The text is a translation key; the description key is this key plus ".desc".
    /// </summary>
    public AchievementInfo(int order, AchievementClass type, string text)
    {
        OrderInList = order;
        Class = type;
        Text = text;
    }
}
