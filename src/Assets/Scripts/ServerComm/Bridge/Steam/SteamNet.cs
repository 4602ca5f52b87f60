/*
 * A Unity component with an empty constructor and no members.
 */
using UnityEngine;
using MIMELIO.Net.Payload;

namespace MIMELIO.Net
{
    public class SteamNet : MonoBehaviour
    {
        public SteamNet()
        {
        }
    }
}
