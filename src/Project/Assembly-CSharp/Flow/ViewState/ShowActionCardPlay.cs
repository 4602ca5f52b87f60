/*
 * Shows a dialog describing an action card's effect: on a whole row, on one target, on several
 * targets with the same damage, or with damage split among targets. Each constructor fills only
 * the fields for its case and sets _isRowAction. Start then chooses the dialog from which fields
 * are set and passes End as its close callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowActionCardPlay : ViewStateNode {

    private CharacterId _characterId;
    private TargetRow _targetRow;
    private List<int> _targetIds;
    private List<TargetAndDamage> _targetSpecs;
    private int _actionId;
    private int _targetId;
    private int _damage;
    private bool _isRowAction;

    public ShowActionCardPlay(CharacterId characterId, int actionId, int targetId, int damage) {
        _characterId = characterId;
        _actionId = actionId;
        _targetId = targetId;
        _damage = damage;
        _isRowAction = false;
    }

    public ShowActionCardPlay(CharacterId characterId, int actionId, TargetRow targetRow, List<int> targetIds, int damage) {
        _characterId = characterId;
        _actionId = actionId;
        _targetRow = targetRow;
        _targetIds = targetIds;
        _damage = damage;
        _isRowAction = true;
    }

    /// <summary>
    /// Expects at least one id. A one-element list is stored in _targetId, so Start shows the
    /// single-target dialog instead of the multiple-targets one.
    /// </summary>
    public ShowActionCardPlay(CharacterId characterId, int actionId, List<int> targetIds, int damage) {
        _characterId = characterId;
        _actionId = actionId;

        if (targetIds.Count > 1) {
            _targetIds = targetIds;
        } else {
            _targetId = targetIds[0];
        }
        _damage = damage;
        _isRowAction = false;
    }

    // for Dean's talent: multiple targets with possibly distributed damage
    public ShowActionCardPlay(CharacterId characterId, int actionId, List<TargetAndDamage> targets) {
        _characterId = characterId;
        _actionId = actionId;

        // A single spec is unpacked into _targetId and _damage, so Start shows the plain
        // single-target dialog.
        if (targets.Count > 1) {
            _targetSpecs = targets;
        } else {
            _targetId = targets[0].CardId;
            _damage = targets[0].Damage;
        }
        _isRowAction = false;
    }

    public override void Start() {
        // Modal is true when there is no local player (index below 0), or when neither tutorial
        // mode nor the ConfirmActionNotifications option is on. For example, local player 0 with
        // the option off outside the tutorial gives true.
        bool modal = Session.Instance.CurrentLocalPlayerIdx < 0 ||
            !(Session.Instance.GameState.IsTutorial || AppManager.Instance.Options.ConfirmActionNotifications);

        // The checks run in order, and the row form wins first. The fallback else covers both the
        // single-id and single-spec constructors.
        if (_isRowAction) {
            OverlayManager.Instance.ShowActionToRowDialog(_characterId, _actionId, _targetRow, _targetIds, _damage, End, modal);
        } else if (_targetIds != null && _targetIds.Count > 1) { // multiple off-row targets
            OverlayManager.Instance.ShowActionToMultipleTargetsDialog(_characterId, _actionId, _targetIds, _damage, End, modal);
        } else if (_targetSpecs != null && _targetSpecs.Count > 1) { // all off-row targets
            // every target the same damage means no special distribution (i.e. just a list of target ids, for older iOS db files)
            // it never occurs for Dean and the sole way to earn a distributed action is via Dean's talent, so it's fine to have a special case
            bool sameDamage = true;
            // Specs with damages [2, 2, 2] collapse to a plain id list with damage 2 for the
            // multiple-targets dialog. Damages [3, 1] break out of the loop and use the
            // distributed dialog.
            int damage = _targetSpecs[0].Damage;
            for (int i = 1; i < _targetSpecs.Count; i++) {
                if (_targetSpecs[i].Damage != damage) {
                    sameDamage = false;
                    break;
                }
            }

            if (sameDamage) {
                List<int> targetIds = new List<int>(_targetSpecs.Count);
                for (int i = 0; i < _targetSpecs.Count; i++) {
                    targetIds.Add(_targetSpecs[i].CardId);
                }
                _damage = _targetSpecs[0].Damage;
                OverlayManager.Instance.ShowActionToMultipleTargetsDialog(_characterId, _actionId, targetIds, _damage, End, modal);
            } else {
                OverlayManager.Instance.ShowActionDistributedToTargetsDialog(_characterId, _actionId, _targetSpecs, End, modal);
            }
        } else {
            OverlayManager.Instance.ShowActionToTargetDialog(_characterId, _actionId, _targetId, _damage, End, modal);
        }
    }
}
}
