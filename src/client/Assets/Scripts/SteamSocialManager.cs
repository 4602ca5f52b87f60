/*
 * Component holding only a serialized Steam app id; Unity allows one per GameObject.
 */
using UnityEngine;

namespace MIMELIO.Core
{
    [DisallowMultipleComponent]
    public class SteamSocialManager : MonoBehaviour
    {
        #region Serialized fields
        
        [SerializeField] private uint _steamAppId;
        #endregion
    }
}
