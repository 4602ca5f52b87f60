/*
 * Shows a splash text for one character's dice roll and plays the dice sound. The text is built
 * from a localized format chosen by whether a total is included and whether the character deck
 * counts as plural. The first constructor keeps a base value and roll total and includes the sum.
 * The second only lists the dice.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MIMELIO;
using MIMELIO.Data;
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
public class ShowDiceRoll : ViewStateNode {

    #region private state
    /// <summary>
    /// Used to find the character deck, which gives the nickname key and the singular or plural
    /// choice.
    /// </summary>
    private readonly CharacterId _character;
    private readonly int _baseValue;
    private readonly int _dice;
    private readonly List<int> _diceRoll;
    /// <summary>
    /// Only set by the first constructor, and only when dice were rolled.
    /// </summary>
    private readonly int _diceRollTotal;
    private readonly bool _includeTotal;
    #endregion

    public ShowDiceRoll(CharacterId character, int baseValue, int dice, List<int> roll, int rollTotal) {
        _character = character;
        _baseValue = baseValue;
        _dice = dice;

        // don't allocate a List if no dice were rolled
        if (_dice != 0) {
            // Copies the caller's list, so later changes to it do not affect what this node shows.
            _diceRoll = new List<int> (roll);
            _diceRollTotal = rollTotal;
        }

        _includeTotal = true;
    }

    public ShowDiceRoll(CharacterId character, int dice, List<int> roll) {
        _character = character;
        _baseValue = 0;
        _dice = dice;

        // don't allocate a List if no dice were rolled
        if (_dice != 0) {
            _diceRoll = new List<int> (roll);
        }

        _includeTotal = false;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        CharacterDeck characterDeck = StaticData.CharacterDecks[(int) _character];
        string charKey = characterDeck.StringKey;
        // A deck whose Number is above 1 uses the Plural format key. For example, Number 2 selects
        // "Play-Show-Dice-Roll-Plural".
        string countKey = ((characterDeck.Number > 1) ? "Plural" : "Singular");        

        string nickname = LocalizationManager.GetString(StringDomain.CharDeck, charKey + "-Nickname");
        string fmtMsg = string.Empty;
        if (_includeTotal) {
            string fmtKey = "Play-Show-Dice-Roll-" + countKey;
            string fmt = LocalizationManager.GetString(StringDomain.UI, fmtKey);
            // Placeholders: {0} nickname, {1} base value with dice, {2} individual roll, {3}
            // total. For example, base 2 with a roll total of 7 fills {3} with 9.
            fmtMsg = string.Format(fmt, nickname, Util.FormatValueWithDice(_baseValue, _dice), Util.ConvertRollToString(_diceRoll),_baseValue + _diceRollTotal);
        } else {
            string fmtKey = "Play-Show-Dice-Roll-NoTotal-" + countKey;
            string fmt = LocalizationManager.GetString(StringDomain.UI, fmtKey);
            fmtMsg = string.Format(fmt, nickname, Util.FormatValueWithDice(_baseValue, _dice), Util.ConvertRollToString(_diceRoll));
        }
        
        // use an informal splash page to minimize distraction
        OverlayManager.Instance.SplashStringMessage(fmtMsg, End);
        // The sound starts right after the splash is requested, and End comes from the splash's
        // callback, not from here.
        SoundLibrary.Instance.PlayFxSound(FxSound.RollDice);
    }

    #endregion
}
}
