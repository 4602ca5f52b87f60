/*
 * Component with no members, so other code can use only its type.
 */
using UnityEngine;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Card;

namespace MIMELIO.View
{
    public class ObstacleCardView : MonoBehaviour
    {
    }
}
