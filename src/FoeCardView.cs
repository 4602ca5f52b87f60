/*
 * Component with no members, so other code can use only its type.
 */
using UnityEngine;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Card;
using MIMELIO.Gameplay;

namespace MIMELIO.View
{
    public class FoeCardView : MonoBehaviour
    {
    }
}
