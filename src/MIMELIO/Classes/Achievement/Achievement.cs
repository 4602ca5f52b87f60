/*
 * Plain data record pairing an achievement id with its identifier on each platform service and its
 * list of conditions.
 */
using UnityEngine.Serialization;

namespace MIMELIO.Data {
    public class Achievement {
        public AchievementId Id;
        public string SteamId;
        public string GooglePlayId;
        public string GameCircleId;
        public string GameCenterId;
	
        public MIMELIO.Achievement.AchievementCondition[] Conditions;
    }
}
