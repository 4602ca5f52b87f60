/*
 * Assigns the hero buttons to the current local player and character, then ends at once.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.UI;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowHeroes : ViewStateNode {
    public ShowHeroes() {
    }

    public override void Start() {
        // show the heroes
        Session session = Session.Instance;
        Table table = Table.Instance;
        table.AssignHeroButtons(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx);

        End();
    }
}
}
