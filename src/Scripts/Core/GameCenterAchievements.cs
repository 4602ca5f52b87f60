/*
 * An empty MonoBehaviour with no members; attaching it has no runtime effect.
 */
using MIMELIO.Customer;
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.Core
{
    public class GameCenterAchievements : MonoBehaviour
    {
    }
}
