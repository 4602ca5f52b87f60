/*
 * Keeps a running game log as localized rich-text lines, plus a small name table for game modules.
 * GameLog is a lazily created singleton component that survives scene loads. Each public Log
 * method looks up a localized format string, picks its plural variant from the actor deck's Number
 * and wraps names in color tags. It then calls Log, which formats the line, appends it and raises
 * OnLogMessage. Card names come from StaticData character decks, while target names come from the
 * current Session's book deck. NetworkLog writes only to the Unity console.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using UnityEngine;
using UnityEngine.Events;

namespace MIMELIO
{
    public sealed class GameModule
    { 
        /// <summary>
        /// Values index Name directly, so None maps to a null name and the enum order must match
        /// the array.
        /// </summary>
        public enum Id
        {
            None,
            Core,
            Tutorial,
        }

        public static string[] Name = { null, "Core", "Tutorial" };
        public static string GetName(Id id)
        {
            return Name[(int)id];
        }
    }
    
    public class GameLog : MonoBehaviour
    {
        static GameLog _instance;
    
        public class LogEvent : UnityEvent<string> { }
    
        /// <summary>
        /// Listeners get the fully formatted entry after it has been appended, so Messages already
        /// contains it.
        /// </summary>
        public LogEvent OnLogMessage = new LogEvent();
    
        /// <summary>
        /// Opening rich-text color tags, indexed by the int value of an action card's Type; each
        /// use is closed with &lt;/color&gt;. TARGET_COLORS follows the same pattern for target
        /// cards.
        /// </summary>
        static string[] ACTION_COLORS = { "<color=#D1232A>", "<color=#60FF6C>", "<color=#FFC20E>", "<color=#8A3DC4>" };
        static string[] TARGET_COLORS = { "<color=#8A3DC4>", "<color=#60FF6C>", "<color=#D1232A>", "<color=#FFC20E>" };
        /// <summary>
        /// Placeholder tokens indexed by dice count, 0 through 6; counts outside that range get no
        /// token.
        /// </summary>
        static string[] DICE_ROLL_STRINGS = { "{BlankDie}", "{OneDie}", "{TwoDice}", "{ThreeDice}", "{FourDice}", "{FiveDice}", "{SixDice}" };

        /// <summary>
        /// The 1000 is only the initial capacity; the list grows past it and keeps every entry
        /// until Clear.
        /// </summary>
        [SerializeField]
        List<string> _log = new List<string>(1000);
        /// <summary>
        /// Returns the live list itself, so callers see later entries, and any changes they make
        /// alter the log.
        /// </summary>
        public List<string> Messages { get { return _log; } }

        public static GameLog Instance
        {
            get
            {
                // Created on first access and marked DontDestroyOnLoad, so the same log outlives
                // scene changes.
                if(_instance == null)
                {
                    _instance = new GameObject("GameLog").AddComponent<GameLog>();
                    GameObject.DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Awake is empty, so a GameLog placed in a scene does not become the instance; only the
        /// Instance getter assigns it.
        /// </summary>
        void Awake()
        {}

        void OnDestroy()
        {
            // Only the current instance clears the static reference. After it is destroyed, the
            // next Instance access builds a new component with an empty log.
            if(_instance == this)
                _instance = null;
        }

        public void Clear()
        {
            _log.Clear();
        }

        /// <summary>
        /// Finds the deck by character id and the card by index, picks the color by card type and
        /// localizes the title. For StringKey Ash and card 3 the key is Ash-Card-3-Title.
        /// </summary>
        string GetActionCardString(CharacterId deckId, int cardId)
        {
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];
            ActionCard card = deck.Cards[cardId];

            string color = ACTION_COLORS[(int)card.Type];
            string cardName = color + LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Card-" + cardId + "-Title") + "</color>";

            return cardName;
        }

        /// <summary>
        /// The actor's localized nickname, found under StringKey plus -Nickname, inside a fixed
        /// color tag.
        /// </summary>
        string GetActorString(CharacterId actorId)
        {
            CharacterDeck actor = StaticData.CharacterDecks[(int)actorId];
            string charName = LocalizationManager.GetString(StringDomain.CharDeck, actor.StringKey + "-Nickname");
            return "<color=\"red\">" + charName + "</color>";
        }

        /// <summary>
        /// Stunt and talent names share one fixed color and differ only in the -Stunt-Title or
        /// -Talent-Title key suffix.
        /// </summary>
        string GetStuntString(CharacterId deckId)
        {
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];

            string cardName = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Stunt-Title");
            return "<color=\"white\">" + cardName + "</color>";
        }

        string GetTalentString(CharacterId deckId)
        {
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];

            string cardName = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Talent-Title");
            return "<color=\"white\">" + cardName + "</color>";
        }

        /// <summary>
        /// Appends -Plural to the UI key when the actor deck's Number is 2 or more.
        /// GameLog-RollDice with Number 3 looks up GameLog-RollDice-Plural, while Number 0 or 1
        /// keeps the base key.
        /// </summary>
        string GetLogFormatString(CharacterId actorId, string baseMessage)
        {
            CharacterDeck actor = StaticData.CharacterDecks[(int)actorId];

            return LocalizationManager.GetString(StringDomain.UI, baseMessage + (actor.Number < 2 ? string.Empty : "-Plural"));
        }

        /// <summary>
        /// Reads the book deck from the current Session, not StaticData. The target value is both
        /// the card index and the number inside the title key.
        /// </summary>
        string GetTargetString(int target)
        {
            BookDeck deck = Session.Instance.GameState.BookDeck;
            TargetCard card = deck.Cards[target];

            return TARGET_COLORS[(int)card.Type] + LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Card-" + target + "-Title") + "</color>";
        }

        /// <summary>
        /// Writes the base amount, a space, then the dice token. The pair (2, 3) gives "2
        /// {ThreeDice}", while (2, 7) gives only "2" and a space.
        /// </summary>
        string GetDiceRollStringFormat(int baseAmount, int numDice)
        {
            string diceRollFormat = baseAmount + " ";

            if(numDice >= 0 && numDice < DICE_ROLL_STRINGS.Length)
                diceRollFormat += DICE_ROLL_STRINGS[numDice];

            return diceRollFormat;
        }

        /// <summary>
        /// Every entry passes through here. string.Format throws FormatException if the format
        /// names a placeholder beyond the supplied args, and nothing is appended in that case.
        /// </summary>
        public void Log(string message, params object[] args)
        {
            _log.Add(string.Format(message, args));
            OnLogMessage.Invoke(_log[_log.Count - 1]);
        }

        public void LogStartGame(int numPlayers, BookId bookId, GameType gameType)
        {
            // The title comes from StaticData.BookDecks by bookId; the format gets the title at
            // {0} and the player count at {1}.
            string logFormat = LocalizationManager.GetString(StringDomain.UI, "GameLog-StartGame");
            BookDeck deck = StaticData.BookDecks[(int)bookId];
            string titleString = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title");
            Log(logFormat, titleString, numPlayers);
        }

        /// <summary>
        /// Actor and deck are separate ids, so the card is named from deckId's deck while the
        /// wording and plural follow actorId.
        /// </summary>
        public void LogAtteptToPlayCard(CharacterId actorId, CharacterId deckId, int cardId)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-PlayCard");
            string actorString = GetActorString(actorId);
            string cardName = GetActionCardString(deckId, cardId);
            Log(logFormatString, actorString, cardName);
        }

        /// <summary>
        /// Same as the attempt entry, with the fate cost added at {2}.
        /// </summary>
        public void LogPlayCardCost(CharacterId actorId, CharacterId deckId, int cardId, int fateCost)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-PlayCardWithCost");
            string actorString = GetActorString(actorId);
            string cardName = GetActionCardString(deckId, cardId);
            Log(logFormatString, actorString, cardName, fateCost);
        }

        /// <summary>
        /// The UI key gets the card type's enum name, then -Plural where it applies. Actor, card,
        /// target and hits fill {0} to {3}.
        /// </summary>
        public void LogPlayCard(CharacterId actorId, CharacterId deckId, int cardId, int targetId, int hits)
        {
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];

            string logFormatString = GetLogFormatString(actorId, "GameLog-PlayCard-" + deck.Cards[cardId].Type.ToString());
            string actorString = GetActorString(actorId);
            string cardName = GetActionCardString(deckId, cardId);
            string targetString = GetTargetString(targetId);
            Log(logFormatString, actorString, cardName, targetString, hits);
        }

        public void LogDiscardForFate(CharacterId actorId, CharacterId deckId, int cardId, int fps)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-DiscardForFate");
            string actorString = GetActorString(actorId);
            string cardName = GetActionCardString(deckId, cardId);
            Log(logFormatString, actorString, cardName, fps);
        }
        
        public void LogUseStunt(CharacterId actorId, CharacterId deckId)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-UseStunt");
            string actorString = GetActorString(actorId);
            string cardName = GetStuntString(deckId);
            Log(logFormatString, actorString, cardName);
        }

        public void LogPlayTalent(CharacterId actorId, CharacterId deckId)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-UseTalent");
            string actorString = GetActorString(actorId);
            string cardName = GetTalentString(deckId);
            Log(logFormatString, actorString, cardName);
        }

        /// <summary>
        /// The roll list is rendered by its ConvertRollToString extension and fills {1}.
        /// </summary>
        public void LogDiceRoll(CharacterId actorId, List<int> dice)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-RollDice");
            string actorString = GetActorString(actorId);
            Log(logFormatString, actorString, dice.ConvertRollToString());
        }

        /// <summary>
        /// Same argument order as playing a card, under the DiscardNoFate key.
        /// </summary>
        public void LogDiscardCard(CharacterId actorId, CharacterId deckId, int cardId)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-DiscardNoFate");
            string cardName = GetActionCardString(deckId, cardId);
            string actorString = GetActorString(actorId);
            Log(logFormatString, actorString, cardName);
        }

        public void LogDrawCards(CharacterId actorId, int count)
        {
            string logFormatString = string.Empty;

            // Exactly one card uses the singular DrawCard key; any other count, including 0, uses
            // DrawCards, and the actor's plural suffix is applied on top.
            if(count == 1)
            {
                logFormatString = GetLogFormatString(actorId, "GameLog-DrawCard");
            }
            else
            {
                logFormatString = GetLogFormatString(actorId, "GameLog-DrawCards");
            }

            string actorString = GetActorString(actorId);
            
            Log(logFormatString, actorString, count);
        }

        public void LogDrawFromDiscards(CharacterId actorId, CharacterId deckId, int cardId)
        {
			string logFormatString = GetLogFormatString(actorId, "GameLog-DrawFromDiscard");
			string cardName = GetActionCardString(deckId, cardId);
			string actorString = GetActorString(actorId);
            Log(logFormatString, actorString, cardName);
        }
        
        /// <summary>
        /// The owner of the discard pile, shown as an actor name, fills {2}.
        /// </summary>
        public void LogDrawFromOtherDiscards(CharacterId actorId, CharacterId discardOwnerId, CharacterId deckId, int cardId)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-DrawFromOtherDiscard");
			string cardName = GetActionCardString(deckId, cardId);
			string actorString = GetActorString(actorId);
			string ownerString = GetActorString(discardOwnerId);
            Log(logFormatString, actorString, cardName, ownerString);
        }

        public void LogModifyDiceRoll(CharacterId actorId, List<int> originalDice, List<int> dice)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-ModifyDiceRoll");
            string actorString = GetActorString(actorId);
            Log(logFormatString, actorString, originalDice.ConvertRollToString(), dice.ConvertRollToString());
        }

        /// <summary>
        /// The key suffix comes from the defeated card's Type in the session's book deck.
        /// </summary>
        public void LogDefeatTarget(CharacterId actorId, int targetCardId)
        {
            BookDeck deck = Session.Instance.GameState.BookDeck;
            TargetCard card = deck.Cards[targetCardId];

            string logFormatString = GetLogFormatString(actorId, "GameLog-DefeatTarget-" + card.Type.ToString());
            string actorString = GetActorString(actorId);
            string cardName = GetTargetString(targetCardId);
            Log(logFormatString, actorString, cardName);
        }

        public void LogDamageTarget(CharacterId actorId, int targetCardId, int damage)
        {
            BookDeck deck = Session.Instance.GameState.BookDeck;
            TargetCard card = deck.Cards[targetCardId];

            string logFormatString = GetLogFormatString(actorId, "GameLog-DamageTarget-" + card.Type.ToString());
            string actorString = GetActorString(actorId);
            string cardName = GetTargetString(targetCardId);
            Log(logFormatString, actorString, cardName, damage);
        }

        /// <summary>
        /// Same shape as LogDamageTarget, but under the HealTarget keys; the damage argument
        /// carries the amount into {2}.
        /// </summary>
        public void LogHealTarget(CharacterId actorId, int targetCardId, int damage)
        {
            BookDeck deck = Session.Instance.GameState.BookDeck;
            TargetCard card = deck.Cards[targetCardId];

            string logFormatString = GetLogFormatString(actorId, "GameLog-HealTarget-" + card.Type.ToString());
            string actorString = GetActorString(actorId);
            string cardName = GetTargetString(targetCardId);
            Log(logFormatString, actorString, cardName, damage);
        }

        /// <summary>
        /// The key is chosen by the source card's Type, not the destination's; source, destination
        /// and damage fill {1} to {3}.
        /// </summary>
        public void LogMoveDamage(CharacterId actorId, int sourceCardId, int targetCardId, int damage)
        {
            BookDeck deck = Session.Instance.GameState.BookDeck;
            TargetCard card = deck.Cards[sourceCardId];

            string logFormatString = GetLogFormatString(actorId, "GameLog-MoveDamage-" + card.Type.ToString());
            string actorString = GetActorString(actorId);
            string sourceName = GetTargetString(sourceCardId);
            string targetName = GetTargetString(targetCardId);
            Log(logFormatString, actorString, sourceName, targetName, damage);
        }

        public void LogMoveCard(CharacterId actorId, int targetCardId, int rangeStart, int rangeEnd)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-MoveTarget");
            string actorString = GetActorString(actorId);
            string cardName = GetTargetString(targetCardId);
            // Positions are stored zero-based and shown one-based: rangeStart 0 and rangeEnd 2 log
            // as 1 and 3.
            Log(logFormatString, actorString, cardName, rangeStart + 1, rangeEnd + 1);
        }

        public void LogSwapCards(CharacterId actorId, int slot)
        {
            string logFormatString = GetLogFormatString(actorId, "GameLog-SwapTargetRow");
            string actorString = GetActorString(actorId);
            // The zero-based slot is shown one-based, so slot 0 logs as 1.
            Log(logFormatString, actorString, slot + 1);
        }

        public void LogShowdownRoll(CharacterId actorId, int targetCardId, int fateSpend, int baseAmount, int damageTotal, List<int> diceRoll)
        {
            string actorString = GetActorString(actorId);
            string targetString = GetTargetString(targetCardId);
            string diceRollString = diceRoll.ConvertRollToString();
            string logFormatString = GetLogFormatString(actorId, "GameLog-ShowdownRoll");
            // The base amount followed by the dice-count token, such as "1 {TwoDice}" for a base
            // of 1 and two dice.
            string diceRollFormatString = GetDiceRollStringFormat(baseAmount, diceRoll.Count);

            logFormatString.Replace("{2}", diceRollFormatString);
            
            // Fills {0} with the actor, {1} with the fate spent, {3} with the target and {4} with
            // the roll text; the null at {2} formats as an empty string.
            Log(logFormatString, actorString, fateSpend, null, targetString, diceRollString);
        }

        /// <summary>
        /// Static and separate from the log list: it writes only to the Unity console and picks the
        /// level by a case-sensitive message prefix.
        /// </summary>
        public static void NetworkLog(string message, params object[] args)
        {
            // ERROR and EXCEPTION both log as errors, WARNING as a warning and anything else as
            // plain info. The prefix stays in the text, and Unity's format call applies the args.
            if(message.StartsWith("ERROR"))
            {
                UnityEngine.Debug.LogErrorFormat(message, args);
            }
            else if(message.StartsWith("WARNING"))
            {
                UnityEngine.Debug.LogWarningFormat(message, args);
            }
            else if(message.StartsWith("EXCEPTION"))
            {
                UnityEngine.Debug.LogErrorFormat(message, args);
            }
            else
            {
                UnityEngine.Debug.LogFormat(message, args);
            }
        }
    }
}
