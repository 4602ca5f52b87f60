/*
 * Shows the showdown roll dialog with the chosen option, roll, target and damage to a session with
 * a local player, and ends when it closes. With no local player index it ends at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowdownRollResult : ViewStateNode {

    #region private state
    private readonly ShowdownOption _showdownOption;
    private readonly List<int> _roll;
    private readonly int _targetId;
    private readonly int _damage;
    #endregion
    
    public ShowdownRollResult(ShowdownOption showdownOption, List<int> roll, int targetId, int damage) {
        _showdownOption = showdownOption;
        // The roll is copied, so later changes to the caller's list do not reach the dialog.
        _roll = new List<int>(roll);
        _targetId = targetId;
        _damage = damage;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        if (Session.Instance.CurrentLocalPlayerIdx >= 0) {
            OverlayManager.Instance.ShowShowdownRollDialog(_showdownOption, _roll, _targetId, _damage, End);
        } else {
            End();
        }
    }

    #endregion
}
}
