namespace LanlaLin
{
    // A second achievement-id scheme; each id is the number of the matching Achievements member.
    public class AchievementData
    {
        public enum AchievementID
        {
            Troy1000Years = (int)Achievements.OneThousandYearsTroyAndMorty
        }
    }
}
