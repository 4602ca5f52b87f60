/*
 * Updates the fate counter on the table, either at once or by counting from the shown value to the
 * new one over a short tween, with a sound that depends on the direction. The node ends when the
 * tween completes, or at once if nothing changes.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Core;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowFateChange : ViewStateNode {

    private readonly int _newValue;
    private readonly bool _immediate;

    public ShowFateChange(int newValue, bool immediate = false) {
        _newValue = newValue;
        _immediate = immediate;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {

        FateDisplay display = Table.Instance.FateDisplay;

        // The immediate path sets the value directly, with no sound or tween.
        if (_immediate) {
            display.Available = _newValue;
            End();
            return;
        }

        // The old value is read from the display, not from the game state, so the tween starts
        // from whatever is currently shown.
        int oldValue = display.Available;
        if (oldValue == _newValue) {
            End();
            return;
        }

        if (oldValue > _newValue) {
            SoundLibrary.Instance.PlayFxSound(FxSound.SpendFate);
        } else {
            SoundLibrary.Instance.PlayFxSound(FxSound.GainFate);
        }

        // Passing true makes any tween already running on the display run its completion callback
        // before it is removed.
        LeanTween.cancel(display.gameObject, true);
        // The tween lasts 0.6 seconds times AnimationScale. The display changes only when the
        // rounded value moves: going from 3 to 5, it is set to 4 and then to 5, once each.
        LeanTween.value(display.gameObject, oldValue, _newValue, 0.6f * AppManager.Instance.AnimationScale).setOnUpdate((float val) => {
            int roundedVal = Mathf.RoundToInt(val);
            if (roundedVal != oldValue) {
                oldValue = roundedVal;
                display.Available = roundedVal;
            }
        }).setOnComplete(End);
    }

    #endregion
}
}
