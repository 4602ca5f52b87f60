using UnityEngine;
using UnityEngine.EventSystems;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
/// <summary>
/// Shows the showdown intro, sets up the table for the showdown, plays its fanfare, and then ends
/// at once.
/// </summary>
public class SetupShowdown : ViewStateNode {
    public SetupShowdown() {
    }

    public override void Start() {
        PlayScreenManager.Instance.ShowShowdownIntro();

        Table.Instance.SetupShowdown();

        SoundLibrary.Instance.PlayFanfare(Fanfare.Showdown);

        End();
    }
}
}
