using UnityEngine;

namespace LanlaLin
{
    // Unlocks achievements by the numbers of the Achievements enum. No platform store is present, so an
    // unlock is recorded in PlayerPrefs and logged, once per achievement.
    public static class AchievementManager
    {
        public enum Achievement
        {
            MONTY_SPACE_WHEELS = (int)Achievements.FullyCharged
        }

        private const string KEY_PREFIX = "RickAndMortySimAchievement-";

        public static void CompleteAchievement(int id)
        {
            string key = KEY_PREFIX + id;
            if (PlayerPrefs.HasKey(key))
            {
                return;
            }
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
            Debug.Log("Achievement unlocked: " + (Achievements)id + " (" + id + ")");
        }

        public static void CompleteAchievement(AchievementData.AchievementID id)
        {
            CompleteAchievement((int)id);
        }

        public static void CompleteAchievement(Achievement achievement)
        {
            CompleteAchievement((int)achievement);
        }
    }
}
