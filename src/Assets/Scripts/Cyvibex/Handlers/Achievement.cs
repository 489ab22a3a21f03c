/*
 * Holds one achievement's identifiers, progress, unlocked flag, reward values and unlock date.
 * Progress can only grow through its setter. The unlock date can be written only while it still
 * equals DateTime.MinValue, so the first date assigned, by the constructor, Unlock or the setter,
 * is the one kept. Title and description are fixed placeholder text set in the constructor.
 */
using System;

namespace Cyvibex.Handlers
{
    public class Achievement
    {
        readonly string achievement_id;
        readonly string achievement_google_id;
        float achivement_progress = 0f;
        bool unclocked = false;
        readonly string title;
        readonly string description;
        readonly int reward;
        int google_reward = 0;
        DateTime unlockDate;

        /// <summary>
        /// Omitting date passes default(DateTime), which equals DateTime.MinValue and counts as not
        /// yet dated. unclocked always starts false, so a progress of 100 passed here does not make
        /// State true; only Unlock does.
        /// </summary>
        public Achievement(string id, string google_id, float progress = 0f, int reward_count = 0, DateTime date = default(DateTime))
        {
            achievement_id = id;
            achievement_google_id = google_id;
            achivement_progress = progress;
            unclocked = false;
            title = "Achievement title";
            description = "Achievement description";
            reward = reward_count;
            google_reward = 0;
            unlockDate = date;
        }

        public void Unlock()
        {
            unclocked = true;
            // Writes the field directly, bypassing the Progress setter, so progress becomes
            // exactly 100 even if a larger value was stored.
            achivement_progress = 100f;

            if (unlockDate == DateTime.MinValue)
            {
                unlockDate = DateTime.Now;
            }
        }

        public bool State
        {
            get
            {
                return unclocked;
            }
        }

        public string Id
        {
            get
            {
                return achievement_id;
            }
        }

        public string GoogleId
        {
            get
            {
                return achievement_google_id;
            }
        }

        public float Progress
        {
            get
            {
                return achivement_progress;
            }
            // Only a larger value is stored. At 40, setting 30 or 40 leaves 40, and setting 55
            // stores 55.
            set
            {
                if (value > achivement_progress)
                {
                    achivement_progress = value;
                }
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public DateTime UnlockDate
        {
            get
            {
                return unlockDate;
            }
            // Ignored once a date is set. After Unlock stamped DateTime.Now, a later assignment
            // here changes nothing.
            set
            {
                if (unlockDate == DateTime.MinValue)
                {
                    unlockDate = value;
                }
            }
        }

        public int Reward
        {
            get
            {
                return reward;
            }
        }

        public int GoogleReward
        {
            get
            {
                return google_reward;
            }
            set
            {
                google_reward = value;
            }
        }
    }
}
