/*
 * A MonoBehaviour with no members; attaching it changes nothing at runtime.
 */
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.Core
{
    public class GameCircleAchievements : MonoBehaviour
    {
    }
}
