/*
 * Holds one game run: a GameState, a Bridge that carries messages, and a PlaySequencer. First
 * GameState is built, either from the local setup options or from a state received from another
 * machine. Next, one of the Initialize host or guest methods creates the bridge and picks the
 * local seat. StartGame then seeds the random source and either queues game setup or replays the
 * saved state into the view. Every random draw uses the current GameState.RndIdx and then advances
 * it, so draws are keyed by Seed and the running index, which both travel in received states.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using PlayState = MIMELIO.Flow.PlayState;
using ViewState = MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO
{
    public class Session
    {
        /// <summary>
        /// Set by the constructor to the most recently created Session and cleared by Cleanup;
        /// other code reaches the live session through it.
        /// </summary>
        public static Session Instance { get; private set; }

        public GameState GameState { get; private set; }
        public Bridge Bridge { get; private set; }
        public PlaySequencer PlaySequencer => _playSequencer;

        /// <summary>
        /// -1 means no local seat has been chosen yet; the Initialize methods and RecoverGame
        /// assign it.
        /// </summary>
        public int CurrentLocalPlayerIdx { get; set; }
        public int CurrentLocalCharacterIdx { get; set; }
        /// <summary>
        /// Reads GameState, so it needs one of the Initialize methods to have run first.
        /// </summary>
        public CharacterId CurrentLocalCharacterId => GameState.GetCharacterId(CurrentLocalPlayerIdx, CurrentLocalCharacterIdx);

        public bool ActivePlayerIsLocal => CurrentLocalPlayerIdx == GameState.ActivePlayerIdx;

        private XXHash _xxHash;
        /// <summary>
        /// Reused buffer: GetDiceRoll returns this same list, so each call overwrites the result an
        /// earlier caller still holds.
        /// </summary>
        private readonly List<int> _lastDiceRoll = new List<int>(6);
        private readonly PlaySequencer _playSequencer = new PlaySequencer();

        public Session()
        {
            CurrentLocalCharacterIdx = 0;
            CurrentLocalPlayerIdx = -1;
            Instance = this;
        }

        /// <summary>
        /// Builds a fresh GameState from the setup options. Seed and RndIdx are not set here. The
        /// shape of Players depends on the game type, and character ids other than the solitaire
        /// ones stay Undefined until assigned later.
        /// </summary>
        public void InitializeGameState()
        {
            var setup = AppManager.Instance.Options.SetupOptions;

            GameState = new GameState
            {
                GameType = setup.GameType,
                Difficulty = setup.Difficulty,
                BookId = setup.BookId,
                NumberOfPlayers = setup.NumberOfPlayers,
                TableTalkMode = setup.GameType == GameType.Solitaire ? TableTalkMode.AllPlayersCanTalkUntimed : setup.TableTalkMode,
                Password = setup.Password,
                Players = new Player[setup.NumberOfPlayers],
                SolitaireExtraCard = setup.SolitaireExtraCard,
            };

            // Solitaire fills only Players[0], with three characters: Harry first, then the two
            // chosen ones. Setup must supply at least two entries in both Characters and Variants.
            if (GameState.GameType == GameType.Solitaire)
            {
                GameState.Players[0] = new Player
                {
                    Characters = new[]
                    {
                        new Character(CharacterId.HarryDresden)
                        {
                            SelectedVariants = setup.HarryVariants,
                        },
                        new Character(setup.Characters[0])
                        {
                            SelectedVariants = setup.Variants[0].Variants
                        },
                        new Character(setup.Characters[1])
                        {
                            SelectedVariants = setup.Variants[1].Variants
                        },

                    },
                };
            }
            else if (GameState.NumberOfPlayers == 2)
            {
                // With two players, the array is replaced and each player controls two characters.
                GameState.Players = new[]
                {
                    new Player
                    {
                        Characters = new[]
                            {new Character(CharacterId.Undefined), new Character(CharacterId.Undefined)}
                    },
                    new Player
                    {
                        Characters = new[]
                            {new Character(CharacterId.Undefined), new Character(CharacterId.Undefined)}
                    },
                };
            }
            else
            {
                // Any other player count gets one character per player.
                for (var i = 0; i < GameState.NumberOfPlayers; ++i)
                {
                    GameState.Players[i] = new Player
                    {
                        Characters = new[] { new Character(CharacterId.Undefined) }
                    };
                }
            }
        }

        /// <summary>
        /// Builds a new GameState holding the setup-level fields, Seed, RndIdx and the turn fields.
        /// Each character is rebuilt from only its Id and SelectedVariants, so no other
        /// per-character data in the received state is kept.
        /// </summary>
        public void InitializeFromReceivedGameState(GameState receivedState)
        {
            GameState = new GameState
            {
                GameType = receivedState.GameType,
                Difficulty = receivedState.Difficulty,
                Seed = receivedState.Seed,
                RndIdx = receivedState.RndIdx,
                BookId = receivedState.BookId,
                NumberOfPlayers = receivedState.NumberOfPlayers,
                TableTalkMode = receivedState.TableTalkMode,
                TurnIdx = receivedState.TurnIdx,
                TurnOrder = receivedState.TurnOrder,
                Players = new Player[receivedState.NumberOfPlayers],
            };
            for (var i = 0; i < receivedState.NumberOfPlayers; ++i)
            {
                GameState.Players[i] = new Player
                {
                    Characters = new Character[receivedState.Players[i].Characters.Length]
                };

                for (var j = 0; j < receivedState.Players[i].Characters.Length; ++j)
                {
                    GameState.Players[i].Characters[j] = new Character(receivedState.Players[i].Characters[j].Id)
                    {
                        SelectedVariants = new List<int>(receivedState.Players[i].Characters[j].SelectedVariants)
                    };
                }
            }
        }

        /// <summary>
        /// Overwrites the existing GameState in place with the received game progress as well as
        /// the setup fields. The Players arrays themselves are not resized.
        /// </summary>
        public void UpdateFromReceivedGameState(GameState receivedState)
        {
            GameState.GameType = receivedState.GameType;
            GameState.Difficulty = receivedState.Difficulty;
            GameState.Seed = receivedState.Seed;
            GameState.RndIdx = receivedState.RndIdx;
            GameState.BookId = receivedState.BookId;
            GameState.NumberOfPlayers = receivedState.NumberOfPlayers;
            GameState.TableTalkMode = receivedState.TableTalkMode;
            GameState.TurnIdx = receivedState.TurnIdx;
            GameState.TurnOrder = receivedState.TurnOrder;
            GameState.AvailableFate = receivedState.AvailableFate;
            GameState.ActiveCharacterIdx = receivedState.ActiveCharacterIdx;
            GameState.FoesDefeated = receivedState.FoesDefeated;
            GameState.FoesRemaining = receivedState.FoesRemaining;
            GameState.CasesSolved = receivedState.CasesSolved;
            GameState.HarryPlayer = receivedState.HarryPlayer;
            GameState.InProgress = receivedState.InProgress;
            GameState.InShowdown = receivedState.InShowdown;
            GameState.ShowdownIdx = receivedState.ShowdownIdx;
            GameState.SideJobsOptions = receivedState.SideJobsOptions;
            GameState.SpentFate = receivedState.SpentFate;
            GameState.EarlyVictoryCheck = receivedState.EarlyVictoryCheck;
            GameState.InShowdown = receivedState.InShowdown;

            // Requires this state's Players and Characters arrays to be at least as long as the
            // received ones. Otherwise the indexing throws. Each character object is replaced
            // rather than updated.
            for (var i = 0; i < receivedState.NumberOfPlayers; ++i)
            {
                for (var j = 0; j < receivedState.Players[i].Characters.Length; ++j)
                {
                    this.GameState.Players[i].Characters[j] = new Character(receivedState.Players[i].Characters[j].Id)
                    {
                        SelectedVariants = new List<int>(receivedState.Players[i].Characters[j].SelectedVariants)
                    };
                }
            }
        }

        /// <summary>
        /// The hash is created from Seed here, so Seed must be final before this call, and any
        /// random draw made earlier fails because _xxHash is still null.
        /// </summary>
        public void StartGame()
        {
            _xxHash = new XXHash(GameState.Seed);

            // A game marked in progress, or a sequencer already in pre-game planning, is rebuilt
            // from the saved state; anything else starts the setup flow.
            if (GameState.InProgress || PlaySequencer.Instance.CurrentState is PlayState.PreGamePlanning)
            {
                RecoverGame();
            }
            else
            {
                _playSequencer.EnqueueState(new PlayState.SetupGame());
            }
        }

        /// <summary>
        /// Rebuilds the table view from GameState by queuing view states in this order: the
        /// opposition, damage on targets, fate, then the branch for showdown, planning or an
        /// ordinary turn. The play sequencer is restarted only after all of these are queued.
        /// </summary>
        private void RecoverGame()
        {
            var playSequencer = PlaySequencer.Instance;
            var viewSequencer = ViewSequencer.Instance;

            // In a local game the local seat follows whoever is active.
            if (GameState.IsLocalGame)
            {
                CurrentLocalPlayerIdx = GameState.ActivePlayerIdx;
                CurrentLocalCharacterIdx = GameState.ActiveCharacterIdx;
            }

            // One row of card ids per target side, with -1 for an empty slot. Only rows 0 and 1
            // are passed on, so this assumes at least two target rows.
            var oppositions = new int[Constants.TargetRows][];
            for (int side = 0; side < Constants.TargetRows; side++)
            {
                oppositions[side] = new int[GameState.MaxTargetSlots];
                for (int i = 0; i < GameState.MaxTargetSlots; i++)
                {
                    var targetState = GameState.GetTargetState(side, i);
                    oppositions[side][i] = targetState == null ? -1 : targetState.CardId;
                }
            }
            viewSequencer.EnqueueState(new ViewState.RevealOpposition(oppositions[0], oppositions[1], GameState.FoesRemaining,true));

            // Second pass: only occupied slots with damage above zero get a damage view. The card
            // is looked up in BookDeck by its CardId.
            for (int side = 0; side < Constants.TargetRows; side++)
            {
                for (int i = 0; i < GameState.MaxTargetSlots; i++)
                {
                    var targetState = GameState.GetTargetState(side, i);
                    if (targetState != null && targetState.Damage > 0)
                    {
                        viewSequencer.EnqueueState(new ViewState.ChangeTargetDamage(GameState.BookDeck.Cards[targetState.CardId], targetState.Damage, true));
                    }
                }
            }

            viewSequencer.EnqueueState(new ViewState.ShowFateChange(GameState.AvailableFate, true));

            // The counters are written directly rather than queued, so they change before the
            // queued view states play.
            UI.Table.Instance.SolvedCaseCounter.text = GameState.CasesSolved.Count.ToString();
            UI.Table.Instance.DefeatedFoeCounter.text = GameState.FoesRemaining.ToString();

            if (GameState.InShowdown)
            {
                viewSequencer.EnqueueState(new ViewState.SetupShowdown());
            }
            else if (PlaySequencer.Instance.CurrentState is PlayState.PreGamePlanning)
            {
                // During planning, the local seat becomes Harry's player with its first character.
                CurrentLocalPlayerIdx = GameState.HarryPlayer;
                CurrentLocalCharacterIdx = 0;

                ViewSequencer.Instance.EnqueueState(new ViewState.ShowHeroes());

                // Solo needs a character with the HarryDresden id. If there is none, cards stays
                // null and ToArray throws.
                if (GameState.NumberOfPlayers == 1) // Just draw the hand again if we're solo
                {
                    var player = GameState.Players[0];
                    var harryIdx = 0;
                    List<PlayerCardId> cards = null;
                    for (var i = 0; i < player.Characters.Length; ++i)
                    {
                        if (player.Characters[i].Id == CharacterId.HarryDresden)
                        {
                            harryIdx = i;
                            cards = player.Characters[i].Hand;
                            break;
                        }
                    }


                    viewSequencer.EnqueueState(new ViewState.DrawCardsToHand(false, 0, harryIdx, cards.ToArray(), cards.Count));
                }
            }
            else
            {
                // Ordinary turn: show heroes and the active turn. A locked action card is then
                // refocused and its modifiers shown again.
                viewSequencer.EnqueueState(new ViewState.ShowHeroes());
                viewSequencer.EnqueueState(new ViewState.ShowTurnChange(GameState.ActivePlayerIdx, GameState.ActiveCharacterIdx, true));

                if (GameState.ActionCardLocked)
                {
                    viewSequencer.EnqueueState(new ViewState.FocusHandCard(GameState.LockedActionCardDeckId, GameState.LockedActionCardId));
                    viewSequencer.EnqueueState(new ViewState.RollActionCardModifiers(GameState.LockedActionCardDeckId, GameState.LockedActionCardId, false, false));
                }
            }

            playSequencer.ActivateAndRestart();
        }

        /// <summary>
        /// Draws diceCount values, one RndIdx step each; for example, diceCount 4 advances RndIdx
        /// by 4.
        /// </summary>
        public List<int> GetDiceRoll(int diceCount)
        {
            _lastDiceRoll.Clear();
            for (var i = 0; i < diceCount; ++i)
            {
                _lastDiceRoll.Add(_xxHash.Range(-1, 2, GameState.RndIdx++));
            }

            return _lastDiceRoll;
        }

        /// <summary>
        /// One draw, advancing RndIdx by one.
        /// </summary>
        public int GetRandom(int min, int max)
        {
            return _xxHash.Range(min, max, GameState.RndIdx++);
        }

        /// <summary>
        /// Clears values first, then appends count draws, advancing RndIdx by count.
        /// </summary>
        public void GetRandoms(int min, int max, int count, ref List<int> values)
        {
            values.Clear();
            for (var i = 0; i < count; ++i)
            {
                values.Add(_xxHash.Range(min, max, GameState.RndIdx++));
            }
        }

        /// <summary>
        /// Emits a shuffled order of 0 to count-1. Step i picks j from the first count-i live
        /// options, emits it, then moves the last live option into slot j. For example, with count
        /// 3 and j=0, it emits 0 and the live options become [2,1]. This relies on Range(0, n)
        /// giving an index below n. Count 0 yields an empty list and no draws.
        /// </summary>
        public void GetRandomPermutation(int count, ref List<int> values)
        {
            values.Clear();
            var options = new List<int>(count);
            for (var i = 0; i < count; ++i)
            {
                options.Add(i);
            }

            for (var i = 0; i < count; ++i)
            {
                var j = _xxHash.Range(0, count - i, GameState.RndIdx++);
                values.Add(options[j]);
                // When j is already the last live slot, no move is needed.
                if (j != count - i - 1)
                {
                    options[j] = options[count - i - 1];
                }
            }
        }

        /// <summary>
        /// Reopens a local host without assigning Harry or random choices. The local seat is read
        /// from the restored HarryPlayer.
        /// </summary>
        public void ResumeInitialize()
        {
            Bridge = new StandaloneBridge();
            Bridge.InitializeHost();
            CurrentLocalPlayerIdx = this.GameState.HarryPlayer;
        }

        /// <summary>
        /// Standalone host: the host assigns Harry and random choices before the local seat is read
        /// from HarryPlayer, then talents are set up.
        /// </summary>
        public void InitializeSolitaireHost()
        {
            Debug.Log("InitializeSolitaireHost");
            Bridge = new StandaloneBridge();
            var h = Bridge.InitializeHost();

            h.AssignHarry();
            h.AssignRandoms();
            CurrentLocalPlayerIdx = this.GameState.HarryPlayer;
            this.GameState.InitTalents();
        }

        /// <summary>
        /// Same steps as the solitaire host, for players sharing one device.
        /// </summary>
        public void InitializeHotseatHost()
        {
            Debug.Log("InitializeHotseatHost");
            Bridge = new StandaloneBridge();
            var h = Bridge.InitializeHost();

            h.AssignHarry();
            h.AssignRandoms();

            CurrentLocalPlayerIdx = this.GameState.HarryPlayer;
            this.GameState.InitTalents();
        }

        /// <summary>
        /// characterPermissions needs an entry for each player index below NumberOfPlayers. The
        /// local seat comes from the caller rather than from HarryPlayer.
        /// </summary>
        public void InitializeInetDirectHost(int playerIdx, bool[][] characterPermissions, Dictionary<string, int> connectedPlayers, string[] playerNames)
        {
            var netBridge = new NetBridge(connectedPlayers, playerNames);
            Bridge = netBridge;
            var h = Bridge.InitializeHost();

            for (var i = 0; i < GameState.NumberOfPlayers; ++i)
            {
                h.SetCharacterPermissions(i, characterPermissions[i]);
            }
            h.AssignHarry();
            h.AssignRandoms();

            CurrentLocalPlayerIdx = playerIdx;
            this.GameState.InitTalents();
        }

        /// <summary>
        /// Guests make no assignments; the local seat is fixed by the caller.
        /// </summary>
        public void InitializeInetDirectGuest(int playerIdx, string[] playerNames)
        {
            var netBridge = new NetBridge(playerIdx,playerNames);
            Bridge = netBridge;
            Bridge.InitializeGuest();

            CurrentLocalPlayerIdx = playerIdx;
            this.GameState.InitTalents();
        }

        /// <summary>
        /// Creates no bridge; only talents are set up here.
        /// </summary>
        public void InitializeInetHost()
        {
            this.GameState.InitTalents();
        }

        /// <summary>
        /// Creates no bridge; only talents are set up here.
        /// </summary>
        public void InitializeInetGuest()
        {
            this.GameState.InitTalents();
        }

        /// <summary>
        /// Does nothing until a bridge exists. The sequencer advances before incoming messages are
        /// handled, so changes from those messages are seen on the next call.
        /// </summary>
        public void Update()
        {
            if (Bridge == null)
            {
                return;
            }

            _playSequencer.AdvanceIfReady();
            Bridge.HandleIncomingMessages();
        }

        /// <summary>
        /// Tolerates a null Bridge. Instance is cleared so later code cannot reach this session.
        /// </summary>
        public void Cleanup()
        {
            _playSequencer.DiscardInstance();
            Bridge?.Shutdown();
            Bridge = null;
            Session.Instance = null;
        }
    }
}
