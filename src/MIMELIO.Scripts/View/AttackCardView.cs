/*
 * Gives attack cards their own ActionCardView type without adding any behavior.
 */
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.View
{
    public class AttackCardView : ActionCardView
    {

    }
}
