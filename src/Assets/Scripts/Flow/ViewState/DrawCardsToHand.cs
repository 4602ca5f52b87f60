/*
 * Shows cards being drawn for one character. If the character belongs to the main hero button, the
 * cards are dealt into the hand view, except in a hotseat game before play starts, when only the
 * main button's counter is animated. Any other character's counter is animated on its ally button,
 * falling back to the main button if that belongs to the same player. Each path ends the node when
 * its animation completes, or at once when no button is found.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class DrawCardsToHand : ViewStateNode
    {
        private readonly bool _gameIsUnderway;
        private readonly int _playerIdx;
        private readonly int _characterIdx;
        private readonly PlayerCardId[] _cards;
        private readonly int _newCardCount;
        
        public DrawCardsToHand(bool gameIsUnderway, int playerIdx, int characterIdx, PlayerCardId[] cards, int newCardCount)
        {
            _gameIsUnderway = gameIsUnderway;
            _playerIdx = playerIdx;
            _characterIdx = characterIdx;
            _cards = cards;
            _newCardCount = newCardCount;
        }
        
        public override void Start()
        {
            HeroButton mainButton = FindMainButton();
            // The main button is the target only when both the player index and the character
            // index match.
            bool toMain = mainButton.PlayerIdx == _playerIdx && mainButton.CharacterIdx == _characterIdx;

            if (toMain)
            {
                DrawToMain();
            }
            else
            {
                DrawToAlly();   
            }
        }

        private void DrawToMain()
        {
            // Cards are dealt to the hand view during play or in any non-hotseat game. In a
            // hotseat game before play starts, only the counter is animated.
            if (_gameIsUnderway || Session.Instance.GameState.GameType != GameType.Hotseat)
            {
                HandView handView = Table.Instance.HandView;
                handView.StartCoroutine(handView.DealCards(_cards, End));
            }

            if (!_gameIsUnderway && Session.Instance.GameState.GameType == GameType.Hotseat)
            {
                DrawToHeroButton(FindMainButton());
            }
        }
        
        private void DrawToAlly()
        {
            // With no ally button, the main button is accepted only if it belongs to the same
            // player; otherwise an error is logged and the node ends so the sequence isn't
            // stalled.
            HeroButton heroButton = HeroButton.FindAllyButton(_playerIdx, _characterIdx);
            if (heroButton == null)
            {
                heroButton = FindMainButton();
                if (heroButton == null || heroButton.PlayerIdx != _playerIdx)
                {
                    Debug.LogErrorFormat("Unable to find hero button for player {0} character {1}", _playerIdx, _characterIdx);
                    End();
                    return;
                }
            }

            DrawToHeroButton(heroButton);
        }
        
        private void DrawToHeroButton(HeroButton heroButton)
        {
            int oldValue = heroButton.CounterValue;

            GameObject gameObj = heroButton.Counter.gameObject;
            
            // The true argument runs the completion of any counter tween already in progress, so
            // an earlier draw on this counter still ends its node.
            LeanTween.cancel(gameObj, true);
            LeanTween.value(gameObj, oldValue, _newCardCount, 0.5f * AppManager.Instance.AnimationScale)
                .setOnUpdate((float val) =>
                {
                    // A sound plays each time the rounded value changes. Example: going from 2 to
                    // 5 plays three sounds, at 3, 4 and 5.
                    int newValue = Mathf.RoundToInt(val);
                    if (newValue != oldValue)
                    {
                        oldValue = newValue;
                        heroButton.CounterValue = newValue;
                        SoundLibrary.Instance.PlayFxSound(FxSound.DrawCard);
                    }
                }).setOnComplete(End);
        }
    }
}
