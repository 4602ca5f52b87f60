/*
 * Adds nothing to CardStackView; all of its behaviour comes from the base class.
 */
using UnityEngine;

namespace MIMELIO.View
{
    public class DiscardStackView : CardStackView
    {
    }
}
