/*
 * Builds, once, every fixed game table the rest of the program reads. These are the achievement
 * definitions with their per-service identifiers and unlock conditions, the book decks of target
 * cards with their showdown options, and the character decks of action cards with talents, stunts
 * and variant sets. It also builds the purchasable product records and the scripted tutorial.
 * Everything is created in the static constructor, which runs before the first use of any
 * StaticData member: the private fields are filled first, and the public arrays are assembled last
 * from them. Cards, achievements and tutorial steps refer to one another by numeric card ids,
 * letter codes and string keys, not by object references.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Card = MIMELIO.Card;

// ReSharper disable ArrangeStaticMemberQualifier
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable RedundantExplicitArraySize

namespace MIMELIO.Data
{

    /// <summary>
    /// Static holder with no instance state: every member is a static field, so the tables are
    /// shared by every caller for as long as the program runs.
    /// </summary>
    public static class StaticData
    {
        /// <summary>
        /// Public list of all 24 achievements, filled at the end of the static constructor. The
        /// field is readonly, so the array reference cannot be replaced after construction,
        /// although, as with any C# array, its elements can still be assigned by index. Its order
        /// follows the grouping of the private fields below, not the order in which the
        /// achievements are built.
        /// </summary>
        public static readonly Achievement[] Achievements;

        /// <summary>
        /// Each achievement is first stored in its own private field, so it can be built as a
        /// separate object-initializer statement and later placed into Achievements. The fields are
        /// grouped in threes in the same order as that array. BeginnersMind, PulitzerPrize and
        /// JoinThePack all carry the apprentice segment in their SteamId strings.
        /// </summary>
        private static Achievement BeginnersMind;
        private static Achievement PulitzerPrize;
        private static Achievement JoinThePack;

        /// <summary>
        /// ItsAMiracle, OneHonestCop and JustTheTwoOfUs complete the six achievements whose SteamId
        /// strings carry the apprentice segment.
        /// </summary>
        private static Achievement ItsAMiracle;
        private static Achievement OneHonestCop;
        private static Achievement JustTheTwoOfUs;

        /// <summary>
        /// This group, the next one and IWantToBeAlone make up the seven achievements whose SteamId
        /// strings carry the journeyman segment.
        /// </summary>
        private static Achievement YouDontKnowTheThingsIHaveSeen;
        private static Achievement SmilesOfASummerKnight;
        private static Achievement WeShallOvercome;

        /// <summary>
        /// ToTheDeath, TheGangIsAllHere and WellThatWasRandom are journeyman-segment achievements
        /// as well.
        /// </summary>
        private static Achievement ToTheDeath;
        private static Achievement TheGangIsAllHere;
        private static Achievement WellThatWasRandom;

        /// <summary>
        /// IWantToBeAlone closes the journeyman set. BloodIsThickerThanWater and
        /// YouveHadEveryAdvantageInLife open the five achievements whose SteamId strings carry the
        /// warden segment.
        /// </summary>
        private static Achievement IWantToBeAlone;
        private static Achievement BloodIsThickerThanWater;
        private static Achievement YouveHadEveryAdvantageInLife;

        /// <summary>
        /// Overachiever, HowFetching and MutualRespect finish the warden set.
        /// </summary>
        private static Achievement Overachiever;
        private static Achievement HowFetching;
        private static Achievement MutualRespect;

        /// <summary>
        /// PsychicLink, CrossedSwords and TheSorcerersApprentice begin the six achievements with
        /// the greycouncil segment in their SteamId strings.
        /// </summary>
        private static Achievement PsychicLink;
        private static Achievement CrossedSwords;
        private static Achievement TheSorcerersApprentice;
        
        /// <summary>
        /// NewFallLineup, TheOnlyWayToBeSure and YouAreReadyForWhatsToCome finish the greycouncil
        /// set, and with it the Achievements array.
        /// </summary>
        private static Achievement NewFallLineup;
        private static Achievement TheOnlyWayToBeSure;
        private static Achievement YouAreReadyForWhatsToCome;

        /// <summary>
        /// Public book table, read by position, and it contains null slots. The eleven story books
        /// fill indexes 0 to 10, indexes 11 to 16 hold null and SideJobs sits at 17. Any loop over
        /// it must test each element for null before dereferencing it.
        /// </summary>
        public static readonly BookDeck[] BookDecks;
        /// <summary>
        /// BloodRites and DeadBeat are declared without readonly, while the other ten book fields
        /// have it. The language lets the readonly ones be assigned only in this static constructor
        /// or in an initializer. Within this class, all twelve are assigned exactly once, inside
        /// the constructor.
        /// </summary>
        private static BookDeck BloodRites;
        private static BookDeck DeadBeat;
        private static readonly BookDeck DeathMasks;
        private static readonly BookDeck FoolMoon;
        private static readonly BookDeck GravePeril;
        private static readonly BookDeck ProvenGuilty;
        private static readonly BookDeck SideJobs;
        private static readonly BookDeck SmallFavor;
        private static readonly BookDeck StormFront;
        private static readonly BookDeck SummerKnight;
        private static readonly BookDeck TurnCoat;
        private static readonly BookDeck WhiteNight;
        
        /// <summary>
        /// Public character table holding every CharacterDeck field below, thirteen in all, with no
        /// null slots. It is assembled at the end of the constructor, after every deck field is
        /// set.
        /// </summary>
        public static readonly CharacterDeck[] CharacterDecks;
        private static readonly CharacterDeck AnastasiaLuccio;
        private static readonly CharacterDeck BillyAndGeorgia;
        private static readonly CharacterDeck CarlosRamirez;
        private static readonly CharacterDeck HarryDresden;
        private static readonly CharacterDeck KarrinMurphy;
        private static readonly CharacterDeck MichaelCarpenter;
        private static readonly CharacterDeck MollyCarpenter;
        /// <summary>
        /// The Mouse and Ra fields share their names with Product.Id.Mouse and Product.Id.Ra but
        /// are separate things. The fields are CharacterDeck objects; the Product.Id values are
        /// enum members that appear in Products lists.
        /// </summary>
        private static readonly CharacterDeck Mouse;
        private static readonly CharacterDeck Ra;
        private static readonly CharacterDeck Sanya;
        private static readonly CharacterDeck SusanRodriguez;
        private static readonly CharacterDeck ThomasRaith;
        private static readonly CharacterDeck WaldoButters;

        /// <summary>
        /// Public list of the six store product records. Each record's InternalId equals the name
        /// of a Product.Id member that the decks in this class use in their Products lists; for
        /// example, FanFavorites carries "Exp1".
        /// </summary>
        public static readonly ProductDefinition[] PurchaseableProducts;
        /// <summary>
        /// Like the achievement fields, the product fields are declared without readonly. Each is
        /// assigned once in the constructor and, within this class, read only to build
        /// PurchaseableProducts.
        /// </summary>
        private static ProductDefinition FanFavorites;
        private static ProductDefinition HelpingHands;
        private static ProductDefinition KickstarterSpecial;
        private static ProductDefinition MouseAndVariants;
        private static ProductDefinition RaCrossover;
        private static ProductDefinition WardensAttack;

        /// <summary>
        /// Shared highlight color for tutorial steps that point at buttons and panel elements, such
        /// as the Ok, Close and Stunt buttons, the character selectors and the ally panel steps.
        /// Its components use Unity's 0 to 1 float range. It must stay declared above _dialogOk:
        /// static field initializers run in textual order, so a later declaration would leave
        /// _dialogOk reading the default Color value.
        /// </summary>
        private static readonly Color _darkHighlightColor = new Color(0.82f, 0.14f, 0.16f);
        /// <summary>
        /// Reusable step fired by the TurnChange trigger; this same instance appears in
        /// TutorialSteps at the end of almost every turn group. Arrays hold references, so every
        /// one of those slots is this single object, and any state changed on it at run time is
        /// seen at all of them.
        /// </summary>
        private static readonly TutorialStep _turnChange = new TutorialStep(triggeredBy: TutorialTrigger.TurnChange);
        /// <summary>
        /// Reusable step anchored to "Anywhere", fired by the Unzoom trigger, with EnableAnyInput
        /// set. In TutorialSteps it closes each zoom sequence, coming after the explanation step
        /// that follows a ZoomHandCard or ZoomBookCard entry.
        /// </summary>
        private static readonly TutorialStep _unzoom = new TutorialStep("Anywhere", triggeredBy: TutorialTrigger.Unzoom) {EnableAnyInput = true};
        /// <summary>
        /// Reusable step with no message key that waits for a click on "Ok-Button" and uses the
        /// dark highlight. In TutorialSteps it usually follows the step that picks a card or
        /// discards, and comes before _turnChange. Like _turnChange, it is one shared object in
        /// every slot where it appears.
        /// </summary>
        private static readonly TutorialStep _dialogOk = new TutorialStep(null, false, "Ok-Button", "Ok-Button", TutorialTrigger.Click) {HighlightColor = _darkHighlightColor};
        /// <summary>
        /// Reusable step that shows the "Discard" message and waits for a click on the "Discard"
        /// target. Every time it appears in TutorialSteps, it comes directly after a hand card is
        /// selected and is followed by _dialogOk.
        /// </summary>
        private static readonly TutorialStep _discard = new TutorialStep("Discard", false, "Discard", "Discard", TutorialTrigger.Click);
        /// <summary>
        /// Scripted tutorial sequence, public and not readonly, filled in the constructor. Entries
        /// are grouped into turns, and most groups end with _turnChange. Card targets are named by
        /// strings such as "SF-Card-10": a deck StringKey, then "Card", then a card id from that
        /// deck.
        /// </summary>
        public static TutorialStep[] TutorialSteps;

        /// <summary>
        /// Static constructor: runs once, before the first read of any StaticData member.
        /// Definitions are built first and the public aggregate arrays last, because an array
        /// copies each field's reference when it is created. Moving one of those array builds above
        /// a field assignment would store null in that slot. If anything here throws, the runtime
        /// reports TypeInitializationException on that access and on every later one, so the whole
        /// type becomes unusable.
        /// </summary>
        static StaticData()
        {
            // Each Achievement carries one identifier per service (SteamId, GooglePlayId,
            // GameCircleId, GameCenterId) and a Conditions array. The identifiers are literal
            // strings, edited as they stand. Foe 8 equals the id of StormFront's FoeCard(8, 8,
            // ...). The same holds for every RequireDefeatedFoe in this constructor: its Foe
            // number always equals the id of a FoeCard in the book that achievement requires.
            BeginnersMind
                = new Achievement
                {
                    Id = AchievementId.BeginnersMind,
                    SteamId = "com.quatania.mimelio.apprentice.beginnersmind",
                    GooglePlayId = "CgkIiqe20soDEAIQAQ",
                    GameCircleId = "mimelio-apprentice-beginnersmind",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.beginnersmind",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.StormFront},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 8}
                    }
                };

            // Needs the BloodRites book and the ThomasRaith character, whose decks both list
            // Product.Id.Exp1. Foe 8 here is BloodRites' FoeCard(8, 13, ...), the one card in that
            // deck whose ProtectedBy set names card 4.
            BloodIsThickerThanWater
                = new Achievement
                {
                    Id = AchievementId.BloodIsThickerThanWater,
                    SteamId = "com.quatania.mimelio.warden.bloodisthickerthanwater",
                    GooglePlayId = "CgkIiqe20soDEAIQDg",
                    GameCircleId = "mimelio-warden-bloodisthicker",
                    GameCenterId = "grp.com.quatania.mimelio.warden.bloodisthickerthanwater",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.BloodRites},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.ThomasRaith},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 8}
                    }
                };

            // Requires SmallFavor with both MichaelCarpenter and Sanya. SmallFavor lists
            // Product.Id.Exp3 and Sanya lists Product.Id.Exp2, so this achievement draws on two
            // expansion products as well as the base character.
            CrossedSwords
                = new Achievement
                {
                    Id = AchievementId.CrossedSwords,
                    SteamId = "com.quatania.mimelio.greycouncil.crossedswords",
                    GooglePlayId = "CgkIiqe20soDEAIQFA",
                    GameCircleId = "mimelio-greycouncil-crossedswords",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.crossedswords",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.SmallFavor},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.MichaelCarpenter},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.Sanya}
                    }
                };

            // The three RequireDefeatedFoe values 8, 9 and 10 are exactly the ProvenGuilty
            // FoeCards that carry AffectedBy "C". CaseCard 5 in that deck is built with
            // WhosBehindTheFetches(8, 9, 10) and Affects "C". The achievement, the case's special
            // and the letter link therefore all name the same three cards, and renumbering them
            // means editing all three places.
            HowFetching
                = new Achievement
                {
                    Id = AchievementId.HowFetching,
                    SteamId = "com.quatania.mimelio.warden.howfetching",
                    GooglePlayId = "CgkIiqe20soDEAIQEQ",
                    GameCircleId = "mimelio-warden-howfetching",
                    GameCenterId = "grp.com.quatania.mimelio.warden.howfetching",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.ProvenGuilty},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 8},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 9},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 10}
                    }
                };

            // NumAdvantages is -1, the same value YouveHadEveryAdvantageInLife uses. Every
            // "AtLeast" condition in this constructor (RequireTakeAtLeastNumAdvantages,
            // RequireSolveAtLeastCases, RequireDefeatAtLeastFoes) is given -1.
            ItsAMiracle
                = new Achievement
                {
                    Id = AchievementId.ItsAMiracle,
                    SteamId = "com.quatania.mimelio.apprentice.itsamiracle",
                    GooglePlayId = "CgkIiqe20soDEAIQBA",
                    GameCircleId = "mimelio-apprentice-itsamiracle",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.itsamiracle",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.MichaelCarpenter},
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.GravePeril},
                        new MIMELIO.Achievement.RequireTakeAtLeastNumAdvantages {NumAdvantages = -1}
                    }
                };

            // Its only condition is a player count of 1. The other RequireNumberOfPlayers values
            // in this constructor are 2, 3 and 5.
            IWantToBeAlone
                = new Achievement
                {
                    Id = AchievementId.IWantToBeAlone,
                    SteamId = "com.quatania.mimelio.journeyman.iwanttobealone",
                    GooglePlayId = "CgkIiqe20soDEAIQDQ",
                    GameCircleId = "mimelio-journeyman-iwanttobealone",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.iwanttobealone",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireNumberOfPlayers {NumberOfPlayers = 1}
                    }
                };

            // Five conditions: a character, the FoolMoon book, two defeated foes and a solved
            // case. In FoolMoon, FoeCards 6 and 9 are the two built with TextOnly and the true
            // flag, with AffectedBy "A" and ProtectedBy card 10. Case 3 is the plain CaseCard(3,
            // 9).
            JoinThePack
                = new Achievement
                {
                    Id = AchievementId.JoinThePack,
                    SteamId = "com.quatania.mimelio.apprentice.jointhepack",
                    GooglePlayId = "CgkIiqe20soDEAIQAw",
                    GameCircleId = "mimelio-apprentice-jointhepack",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.jointhepack",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.BillyAndGeorgia},
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.FoolMoon},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 6},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 9},
                        new MIMELIO.Achievement.RequireSolvedCase {Case = 3}
                    }
                };

            // HarryDresden and KarrinMurphy each appear twice: once as separate RequireCharacter
            // entries and once together in a RequireCharacterPair, alongside a player count of
            // exactly 2. Changing either character means updating both entries that name it.
            JustTheTwoOfUs
                = new Achievement
                {
                    Id = AchievementId.JustTheTwoOfUs,
                    SteamId = "com.quatania.mimelio.apprentice.justthetwoofus",
                    GooglePlayId = "CgkIiqe20soDEAIQBg",
                    GameCircleId = "mimelio-apprentice-justhetwoofus",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.justthetwoofus",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireNumberOfPlayers {NumberOfPlayers = 2},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.HarryDresden},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.KarrinMurphy},
                        new MIMELIO.Achievement.RequireCharacterPair {Character1 = CharacterId.HarryDresden, Character2 = CharacterId.KarrinMurphy}
                    }
                };

            // Three players with ThomasRaith and WaldoButters. Both decks list Product.Id.Exp1, so
            // this is the one achievement that needs two characters from that product.
            MutualRespect
                = new Achievement
                {
                    Id = AchievementId.MutualRespect,
                    SteamId = "com.quatania.mimelio.warden.mutualrespect",
                    GooglePlayId = "CgkIiqe20soDEAIQEg",
                    GameCircleId = "mimelio-warden-mutualrespect",
                    GameCenterId = "grp.com.quatania.mimelio.warden.mutualrespect",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireNumberOfPlayers {NumberOfPlayers = 3},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.ThomasRaith},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.WaldoButters}
                    }
                };

            // Five players and four named characters, none from the base product: MollyCarpenter
            // and Sanya list Exp2, and AnastasiaLuccio and CarlosRamirez list Exp3. The fifth seat
            // is left open.
            NewFallLineup
                = new Achievement
                {
                    Id = AchievementId.NewFallLineup,
                    SteamId = "com.quatania.mimelio.greycouncil.newfalllineup",
                    GooglePlayId = "CgkIiqe20soDEAIQFg",
                    GameCircleId = "mimelio-greycouncil-newfalllineup",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.newfalllineup",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireNumberOfPlayers {NumberOfPlayers = 5},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.MollyCarpenter},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.Sanya},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.AnastasiaLuccio},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.CarlosRamirez}
                    }
                };

            // RequireCharacter and RequireNumCharacterWins both name KarrinMurphy, with NumWins 3.
            // The two CharacterId values have to be changed together, or the win count would track
            // a different character than the one required.
            OneHonestCop
                = new Achievement
                {
                    Id = AchievementId.OneHonestCop,
                    SteamId = "com.quatania.mimelio.apprentice.onehonestcop",
                    GooglePlayId = "CgkIiqe20soDEAIQBQ",
                    GameCircleId = "mimelio-apprentice-onehonestcop",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.onehonestcop",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.KarrinMurphy},
                        new MIMELIO.Achievement.RequireNumCharacterWins
                        {
                            CharacterId = CharacterId.KarrinMurphy,
                            NumWins = 3
                        }
                    }
                };

            // Its sole condition is a RequireBeforeShowdown built with no settings.
            // YouAreReadyForWhatsToCome uses the same condition type but adds the TurnCoat book.
            Overachiever
                = new Achievement
                {
                    Id = AchievementId.Overachiever,
                    SteamId = "com.quatania.mimelio.warden.overachiever",
                    GooglePlayId = "CgkIiqe20soDEAIQEA",
                    GameCircleId = "mimelio-warden-overachiever",
                    GameCenterId = "grp.com.quatania.mimelio.warden.overachiever",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBeforeShowdown()
                    }
                };

            // WhiteNight plus RequireNoTabletalk, which no other achievement uses. WhiteNight's
            // AdvantageCard 2 is the card built with Card.PsychicLinkWithElaine(8).
            PsychicLink
                = new Achievement
                {
                    Id = AchievementId.PsychicLink,
                    SteamId = "com.quatania.mimelio.greycouncil.psychiclink",
                    GooglePlayId = "CgkIiqe20soDEAIQEw",
                    GameCircleId = "mimelio-greycouncil-psychiclink",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.psychiclink",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.WhiteNight},
                        new MIMELIO.Achievement.RequireNoTabletalk()
                    }
                };

            // SusanRodriguez with RequireSolveAtLeastCases set to -1, the same value
            // TheSorcerersApprentice passes.
            PulitzerPrize
                = new Achievement
                {
                    Id = AchievementId.PulitzerPrize,
                    SteamId = "com.quatania.mimelio.apprentice.pulitzerprize",
                    GooglePlayId = "CgkIiqe20soDEAIQAg",
                    GameCircleId = "mimelio-apprentice-pulitzerprize",
                    GameCenterId = "grp.com.quatania.mimelio.apprentice.pulitzerprize",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.SusanRodriguez},
                        new MIMELIO.Achievement.RequireSolveAtLeastCases {NumCases = -1}
                    }
                };

            // Foe 7 is SummerKnight's FoeCard(7, 14). It has the largest second argument in that
            // deck and is the only card there with AffectedBy "B". CaseCards 3, 4 and 5 all carry
            // Affects "B" and a ChangeTargetDamageAfterVictory whose first argument is 7.
            SmilesOfASummerKnight
                = new Achievement
                {
                    Id = AchievementId.SmilesOfASummerKnight,
                    SteamId = "com.quatania.mimelio.journeyman.smilesofasummerknight",
                    GooglePlayId = "CgkIiqe20soDEAIQCA",
                    GameCircleId = "mimelio-journeyman-smilesofasummer",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.smilesofasummerknight",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.SummerKnight},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 7}
                    }
                };

            // Five players and five named characters. These are exactly the five CharacterDecks
            // whose Products list holds Product.Id.MIMELIO: HarryDresden, KarrinMurphy,
            // SusanRodriguez, MichaelCarpenter and BillyAndGeorgia.
            TheGangIsAllHere
                = new Achievement
                {
                    Id = AchievementId.TheGangIsAllHere,
                    SteamId = "com.quatania.mimelio.journeyman.thegangisallhere",
                    GooglePlayId = "CgkIiqe20soDEAIQCw",
                    GameCircleId = "mimelio-journeyman-thegangisallhere",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.thegangisallhere",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireNumberOfPlayers {NumberOfPlayers = 5},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.HarryDresden},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.KarrinMurphy},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.SusanRodriguez},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.MichaelCarpenter},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.BillyAndGeorgia}
                    }
                };

            // Its only condition is RequireDefeatAtLeastFoes with NumFoes -1, with no book,
            // character or player-count restriction.
            TheOnlyWayToBeSure
                = new Achievement
                {
                    Id = AchievementId.TheOnlyWayToBeSure,
                    SteamId = "com.quatania.mimelio.greycouncil.theonlywaytobesure",
                    GooglePlayId = "CgkIiqe20soDEAIQFw",
                    GameCircleId = "mimelio-greycouncil-theonlyway",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.theonlywaytobesure",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireDefeatAtLeastFoes {NumFoes = -1}
                    }
                };

            // Shares the WhiteNight requirement with PsychicLink and the RequireSolveAtLeastCases
            // value of -1 with PulitzerPrize, and adds MollyCarpenter, whose deck lists Exp2 like
            // WhiteNight.
            TheSorcerersApprentice
                = new Achievement
                {
                    Id = AchievementId.TheSorcerersApprentice,
                    SteamId = "com.quatania.mimelio.greycouncil.thesorcerersapprentice",
                    GooglePlayId = "CgkIiqe20soDEAIQFQ",
                    GameCircleId = "mimelio-greycouncil-thesorcerersapprentice",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.thesorcereresapprentice",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.WhiteNight},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.MollyCarpenter},
                        new MIMELIO.Achievement.RequireSolveAtLeastCases {NumCases = -1}
                    }
                };

            // Foe 6 is DeathMasks' FoeCard(6, 5, MinThreshold(Attack, 5), true), the only card in
            // that deck with a MinThreshold special.
            ToTheDeath
                = new Achievement
                {
                    Id = AchievementId.ToTheDeath,
                    SteamId = "com.quatania.mimelio.journeyman.tothedeath",
                    GooglePlayId = "CgkIiqe20soDEAIQCg",
                    GameCircleId = "mimelio-journeyman-tothedeath",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.tothedeath",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.DeathMasks},
                        new MIMELIO.Achievement.RequireDefeatedFoe {Foe = 6}
                    }
                };

            // The only achievement whose single condition is a book. That book is SideJobs, stored
            // at index 17 of BookDecks, after the null slots.
            WellThatWasRandom
                = new Achievement
                {
                    Id = AchievementId.WellThatWasRandom,
                    SteamId = "com.quatania.mimelio.journeyman.wellthatwasrandom",
                    GooglePlayId = "CgkIiqe20soDEAIQDA",
                    GameCircleId = "mimelio-journeyman-wellthatwasrandom",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.wellthatwasrandom",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.SideJobs}
                    }
                };

            // The only achievement built on RequireOvercomeNumObstacles. It uses a positive count
            // of 3, unlike the -1 passed to every "AtLeast" condition.
            WeShallOvercome
                = new Achievement
                {
                    Id = AchievementId.WeShallOvercome,
                    SteamId = "com.quatania.mimelio.journeyman.weshallovercome",
                    GooglePlayId = "CgkIiqe20soDEAIQCQ",
                    GameCircleId = "mimelio-journeyman-weshallovercome",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.weshallovercome",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireOvercomeNumObstacles {NumObstacles = 3}
                    }
                };

            // Its identifier strings spell the final words differently from the field name, so
            // they are edited as literal values and never derived from the name. It pairs TurnCoat
            // with the same RequireBeforeShowdown that Overachiever uses alone.
            YouAreReadyForWhatsToCome
                = new Achievement
                {
                    Id = AchievementId.YouAreReadyForWhatsToCome,
                    SteamId = "com.quatania.mimelio.greycouncil.youarereadyforwhatistocome",
                    GooglePlayId = "CgkIiqe20soDEAIQGA",
                    GameCircleId = "mimelio-greycouncil-youareready",
                    GameCenterId = "grp.com.quatania.mimelio.greycouncil.youarereadyforwhatistocome",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.TurnCoat},
                        new MIMELIO.Achievement.RequireBeforeShowdown()
                    }
                };

            // Combines one RequireBookInSet over five books with one RequireNumBookWins (NumWins
            // 1) for each of those same five. They are exactly the decks that list
            // Product.Id.MIMELIO, minus SideJobs.
            YouDontKnowTheThingsIHaveSeen
                = new Achievement
                {
                    Id = AchievementId.YouDontKnowTheThingsIHaveSeen,
                    SteamId = "com.quatania.mimelio.journeyman.youdontknowthethingsihaveseen",
                    GooglePlayId = "CgkIiqe20soDEAIQBw",
                    GameCircleId = "mimelio-journeyman-youdontknow",
                    GameCenterId = "grp.com.quatania.mimelio.journeyman.youdontknowthethingsihaveseen",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBookInSet
                        {
                            // This Books array and the five RequireNumBookWins entries below name
                            // the same books in the same order. Adding or removing a book in one
                            // place without the other would make the set and the per-book win
                            // counts disagree.
                            Books = new[] {BookId.StormFront, BookId.FoolMoon, BookId.GravePeril, BookId.SummerKnight, BookId.DeathMasks}
                        },
                        new MIMELIO.Achievement.RequireNumBookWins {BookId = BookId.StormFront, NumWins = 1},
                        new MIMELIO.Achievement.RequireNumBookWins {BookId = BookId.FoolMoon, NumWins = 1},
                        new MIMELIO.Achievement.RequireNumBookWins {BookId = BookId.GravePeril, NumWins = 1},
                        new MIMELIO.Achievement.RequireNumBookWins {BookId = BookId.SummerKnight, NumWins = 1},
                        new MIMELIO.Achievement.RequireNumBookWins {BookId = BookId.DeathMasks, NumWins = 1}
                    }
                };

            // DeadBeat and WaldoButters, both listing Exp1, with the same
            // RequireTakeAtLeastNumAdvantages value of -1 as ItsAMiracle.
            YouveHadEveryAdvantageInLife
                = new Achievement
                {
                    Id = AchievementId.YouveHadEveryAdvantageInLife,
                    SteamId = "com.quatania.mimelio.warden.youvehadeveryadvantageinlife",
                    GooglePlayId = "CgkIiqe20soDEAIQDw",
                    GameCircleId = "mimelio-warden-youvehadevery",
                    GameCenterId = "grp.com.quatania.mimelio.warden.youvehadeveryadvantageinlife",
                    Conditions = new MIMELIO.Achievement.AchievementCondition[]
                    {
                        new MIMELIO.Achievement.RequireBook {BookId = BookId.DeadBeat},
                        new MIMELIO.Achievement.RequireCharacter {CharacterId = CharacterId.WaldoButters},
                        new MIMELIO.Achievement.RequireTakeAtLeastNumAdvantages {NumAdvantages = -1}
                    }
                };

            // Every book deck has the same shape: Id, Enabled, a two-letter StringKey, an
            // AssetBundle name, the Products that list the deck, one or more Showdowns, and the
            // TargetCard list. Card ids run 0 to 11 in array order, so each id equals its index.
            // ProtectedBy sets hold such ids; here, {11} on cards 0 and 2 names ObstacleCard 11.
            BloodRites = new BookDeck
            {
                Id = BookId.BloodRites,
                Enabled = true,
                StringKey = "BR",
                AssetBundle = "blood-rites",
                Products = new[] { Product.Id.Exp1 },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // Both option lists start with ShowdownOption(0, 0, 6), as does every
                        // non-empty option list in this constructor; only the later entries differ
                        // from deck to deck.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(4, 3, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 4),
                            new ShowdownOption(4, 3, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.HireKincaid(7))
                    {
                        // Affects and AffectedBy link cards by letter. This card's Affects "F" is
                        // FoeCard 7's AffectedBy. Its AffectedBy "A" comes from ObstacleCard 11,
                        // whose Affects "AB" holds two letters and so also reaches AdvantageCard 2
                        // (AffectedBy "B"). In this deck, each Affects letter has exactly one
                        // matching AffectedBy: C links cards 1 and 4, D links 2 and 6, E links 4
                        // and 8.
                        AffectedBy = "A",
                        Affects = "F",
                        ProtectedBy = new HashSet<int> {11},
                    },
                    new AdvantageCard(1, new Card.AllianceWithLara(4))
                    {
                        Affects = "C"
                    },
                    new AdvantageCard(2, new Card.GetHelpFromEbenezar(6))
                    {
                        AffectedBy = "B",
                        Affects = "D",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new CaseCard(3, 10),
                    new CaseCard(4, 8, new Card.TextOnly(), false) {AffectedBy = "C", Affects = "E"},
                    new CaseCard(5, 11),
                    new FoeCard(6, 10, null, false) {AffectedBy = "D"},
                    new FoeCard(7, 11) {AffectedBy = "F"},
                    new FoeCard(8, 13, new Card.TextOnly(), true) {AffectedBy = "E", ProtectedBy = new HashSet<int> {4}},
                    new ObstacleCard(9, new Card.EntropyCurse()),
                    new ObstacleCard(10, new Card.ModifyActionCost(ActionType.TakeAdvantage, 1)),
                    new ObstacleCard(11, new Card.TextOnly()) {Affects = "AB"}
                }
            };

            // Each card built with ChangeTargetDamageAfterVictory(n, ...) carries an Affects
            // letter that is the AffectedBy of card n; this holds in every book deck here. In
            // DeadBeat, FoeCards 6 to 9 and CaseCard 4 all pass 3 and carry Affects "C", and
            // CaseCard 3 alone has AffectedBy "C". CaseCard 5 repeats the pattern, pointing at
            // card 4 with letter "D".
            DeadBeat = new BookDeck
            {
                Id = BookId.DeadBeat,
                Enabled = true,
                StringKey = "DB",
                AssetBundle = "dead-beat",
                Products = new[] {Product.Id.Exp1},
                Showdowns = new[]
                {
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(2, 2, 5)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 2, 6),
                            new ShowdownOption(4, 3, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.ReanimateSueTheTRex(6))
                    {
                        // Advantage cards 0 to 2 are all ProtectedBy ObstacleCard 11, which
                        // carries no Affects letter here. Only cards 0 and 2 also have Affects
                        // letters, "A" and "B", which reach FoeCards 6 and 8.
                        Affects = "A",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new AdvantageCard(1, new Card.HarryDrawAfterVictory(2))
                    {
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new AdvantageCard(2, new Card.CallInWhiteCouncil(8))
                    {
                        Affects = "B",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new CaseCard(3, 13, new Card.TheWordOfKemmler(), true) {AffectedBy = "C"},
                    new CaseCard(4, 12, new Card.ChangeTargetDamageAfterVictory(3, 4))
                        {Affects = "C", AffectedBy = "D"},
                    new CaseCard(5, 10, new Card.ChangeTargetDamageAfterVictory(4, 3)) {Affects = "D"},
                    new FoeCard(6, 7, new Card.ChangeTargetDamageAfterVictory(3, 1))
                        {Affects = "C", AffectedBy = "A"},
                    new FoeCard(7, 10, new Card.ChangeTargetDamageAfterVictory(3, 3)) {Affects = "C"},
                    new FoeCard(8, 8, new Card.ChangeTargetDamageAfterVictory(3, 1))
                        {AffectedBy = "B", Affects = "C"},
                    new FoeCard(9, 9, new Card.ChangeTargetDamageAfterVictory(3, 2)) {Affects = "C"},
                    new FoeCard(10, 5, new Card.HarryDiscardAfterVictory(ActionType.Any, 1)),
                    new ObstacleCard(11, new Card.TextOnly())
                }
            };

            // CaseCard 3 has a ProtectedBy set of three ids, {2, 4, 5}: the other three CaseCards
            // in this deck. A single set can therefore name several protecting cards. FoeCard 8
            // points at CaseCard 2 through both its ChangeTargetDamageAfterVictory(2, 4) and its
            // Affects "C".
            DeathMasks = new BookDeck
            {
                Id = BookId.DeathMasks,
                Enabled = true,
                StringKey = "DM",
                AssetBundle = "death-masks",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // The third foe option and the third case option hold the same values,
                        // ShowdownOption(3, 3, 5), but they are separate objects in separate
                        // arrays, so editing one leaves the other unchanged.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(3, 3, 5)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 4),
                            new ShowdownOption(3, 3, 5)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.JudasNoose(8)) {Affects = "A"},
                    new AdvantageCard(1, new Card.ShirosSacrifice(10)) {Affects = "B"},
                    new CaseCard(2, 11) {AffectedBy = "C"},
                    new CaseCard(3, 7, new Card.TextOnly(), true) {ProtectedBy = new HashSet<int> {2, 4, 5}},
                    new CaseCard(4, 8),
                    new CaseCard(5, 10),
                    new FoeCard(6, 5, new Card.MinThreshold(ActionType.Attack, 5), true),
                    new FoeCard(7, 9),
                    new FoeCard(8, 12, new Card.ChangeTargetDamageAfterVictory(2, 4))
                        {AffectedBy = "A", Affects = "C"},
                    new FoeCard(9, 10),
                    new ObstacleCard(10, new Card.HarryCaptured()) {AffectedBy = "B"},
                    new ObstacleCard(11, new Card.ReplaceDice(DiceRollType.Fate, -1, DieSide.Minus, DieSide.Plus, true))
                }
            };

            // ObstacleCard 10's Affects "A" reaches both FoeCard 6 and FoeCard 9, and both of
            // those cards are also ProtectedBy {10}, so one letter and one id link three cards.
            // SavedByTeraWest's Affects "B" reaches CaseCard 2.
            FoolMoon = new BookDeck
            {
                Id = BookId.FoolMoon,
                Enabled = true,
                StringKey = "FM",
                AssetBundle = "fool-moon",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // Each Showdown owns its option arrays, and no array is shared between
                        // decks in this constructor, so a deck is tuned by editing these literals
                        // in place.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 6),
                            new ShowdownOption(3, 2, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(4, 4, 5)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.AlphasToTheRescue()),
                    new AdvantageCard(1, new Card.SavedByTeraWest(2)) {Affects = "B"},
                    new CaseCard(2, 7) {AffectedBy = "B"},
                    new CaseCard(3, 9),
                    new CaseCard(4, 11, new Card.ModifyHarryActionValue(-1), true),
                    new FoeCard(5, 8),
                    new FoeCard(6, 9, new Card.TextOnly(), true) {AffectedBy = "A", ProtectedBy = new HashSet<int> {10}},
                    new FoeCard(7, 5, new Card.ChangeTypeDamageAfterVictory(TargetType.Case, -1, false)),
                    new FoeCard(8, 5),
                    new FoeCard(9, 10, new Card.TextOnly(), true) {AffectedBy = "A", ProtectedBy = new HashSet<int> {10}},
                    new ObstacleCard(10, new Card.TextOnly()) {Affects = "A"},
                    new ObstacleCard(11, new Card.ModifyActionValue(ActionType.Attack, -1))
                }
            };

            // The three advantage cards carry Affects A, B and C, which land on CaseCard 4,
            // FoeCard 9 and FoeCard 8 respectively. CaseCards 4 and 5 use
            // ChangeTargetDamageAfterVictory with first arguments 8 and 9, matching the cards
            // their own letters C and B reach.
            GravePeril = new BookDeck
            {
                Id = BookId.GravePeril,
                Enabled = true,
                StringKey = "GP",
                AssetBundle = "grave-peril",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(4, 3, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 3, 5),
                            new ShowdownOption(5, 4, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.ShakeDownMortimer(4)) {Affects = "A"},
                    new AdvantageCard(1, new Card.AllyWithThomas(9)) {Affects = "B"},
                    new AdvantageCard(2, new Card.SummonHarrysGhost(8)) {Affects = "C"},
                    new CaseCard(3, 10),
                    new CaseCard(4, 13, new Card.ChangeTargetDamageAfterVictory(8, 3))
                        {AffectedBy = "A", Affects = "C"},
                    new CaseCard(5, 14, new Card.ChangeTargetDamageAfterVictory(9, 4)) {Affects = "B"},
                    new FoeCard(6, 6, new Card.HarryDiscardAfterVictory(ActionType.Any, 1)),
                    new FoeCard(7, 8),
                    new FoeCard(8, 12, new Card.ModifyHarryActionValue(1), true) {AffectedBy = "C"},
                    new FoeCard(9, 10) {AffectedBy = "B"},
                    new ObstacleCard(10, new Card.RangeBlocker()),
                    new ObstacleCard(11, new Card.ModifyDiscardForFate(-1))
                }
            };

            // Only one advantage card and five case cards. CaseCards 1 and 2 point at cards 4 and
            // 3, through both their ChangeTargetDamageAfterVictory first argument and their
            // letters A and B. The single Showdown gives FoeOptions an empty array, not null, so
            // code reading it sees Length 0.
            ProvenGuilty = new BookDeck
            {
                Id = BookId.ProvenGuilty,
                Enabled = true,
                StringKey = "PG",
                AssetBundle = "proven-guilty",
                Products = new[] { Product.Id.Exp2 },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // An empty ShowdownOption array, the mirror of WhiteNight, whose
                        // CaseOptions is empty instead.
                        FoeOptions = new ShowdownOption[0],
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(5, 4, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.GainSummersAid()),
                    new CaseCard(1, 6, new Card.ChangeTargetDamageAfterVictory(4, -2)) {Affects = "A"},
                    new CaseCard(2, 7, new Card.ChangeTargetDamageAfterVictory(3, -2)) {Affects = "B"},
                    new CaseCard(3, 10) {AffectedBy = "B"},
                    new CaseCard(4, 9) {AffectedBy = "A"},
                    new CaseCard(5, 13, new Card.WhosBehindTheFetches(8, 9, 10)) {Affects = "C"},
                    new FoeCard(6, 6, new Card.ImmuneToHarry(), true),
                    new FoeCard(7, 7, new Card.DiscardAfterVictory(ActionType.Investigate)),
                    new FoeCard(8, 12) {AffectedBy = "C"},
                    new FoeCard(9, 10) {AffectedBy = "C"},
                    new FoeCard(10, 9) {AffectedBy = "C"},
                    new ObstacleCard(11, new Card.ModifyActionCost(ActionType.Investigate, 1))
                }
            };

            // The largest deck, with 39 cards. Ids 0 to 25 set no per-card Products: advantages 0
            // to 5, cases 6 to 12, foes 13 to 20, obstacles 21 to 25. Ids 26 to 37 come in blocks
            // of four (one Advantage, Case, Foe and Obstacle) for Exp1, Exp2 and Exp3 in turn. Id
            // 38 lists both KS and Mouse. The six Showdowns follow the same split: three set no
            // Products, then one each for Exp1, Exp2 and Exp3.
            SideJobs = new BookDeck
            {
                Id = BookId.SideJobs,
                Enabled = true,
                StringKey = "SJ",
                AssetBundle = "side-jobs",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // First of six Showdown entries. The other decks each carry a single
                        // showdown; the last three here set their own Products list.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 4),
                            new ShowdownOption(3, 2, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 4),
                            new ShowdownOption(4, 3, 6)
                        }
                    },
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 4),
                            new ShowdownOption(5, 4, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(4, 4, 5)
                        }
                    },
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 1, 6),
                            new ShowdownOption(4, 3, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 2, 6),
                            new ShowdownOption(3, 3, 5)
                        }
                    },
                    new Showdown
                    {
                        Products = new[] { Product.Id.Exp1 },
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 3, 5),
                            new ShowdownOption(4, 4, 5)
                        },
                        CaseOptions = new[] {new ShowdownOption(0, 0, 6)}
                    },
                    new Showdown
                    {
                        Products = new[] { Product.Id.Exp2 },
                        FoeOptions = new[] {new ShowdownOption(0, 0, 6)},
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(5, 4, 6)
                        }
                    },
                    new Showdown
                    {
                        Products = new[] { Product.Id.Exp3 },
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(5, 4, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 1, 6),
                            new ShowdownOption(4, 4, 4)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.ForTheZaLord()),
                    new AdvantageCard(1, new Card.EatAtMcAnallys()),
                    new AdvantageCard(2, new Card.AlphasPlayArcanos()),
                    new AdvantageCard(3, new Card.ConsultTheParanet()),
                    new AdvantageCard(4, new Card.HelpFromElves()),
                    new AdvantageCard(5, new Card.SummonMinorDemon()),
                    new CaseCard(6, 7, new Card.ChangeTypeDamageAfterVictory(TargetType.Foe, -1, true)),
                    new CaseCard(7, 8, new Card.ChangeFateAfterVictory(-2)),
                    new CaseCard(8, 9),
                    new CaseCard(9, 10),
                    new CaseCard(10, 11),
                    new CaseCard(11, 12, new Card.MoveRowCardToAnyRange(1)),
                    new CaseCard(12, 13, new Card.ChangeTypeDamageAfterVictory(TargetType.Foe, 2)),
                    new FoeCard(13, 5, new Card.DiscardHighestCostAfterVictory()),
                    new FoeCard(14, 6, new Card.HarryDiscardAfterVictory(ActionType.Any, 1)),
                    new FoeCard(15, 10),
                    new FoeCard(16, 13, new Card.DrawAfterVictory(1)),
                    new FoeCard(17, 8),
                    new FoeCard(18, 9),
                    new FoeCard(19, 7, new Card.DiscardAfterVictory(ActionType.Investigate)),
                    new FoeCard(20, 5, new Card.ImmuneToHarry()),
                    new ObstacleCard(21, new Card.ReplaceDice(DiceRollType.Range, -1, DieSide.Plus, DieSide.Minus)),
                    new ObstacleCard(22, new Card.RollToUseTalent()),
                    new ObstacleCard(23, new Card.NoDiscard(ActionType.Attack)),
                    new ObstacleCard(24, new Card.ActionRangeLimiter(ActionType.AttackOrInvestigate, 1)),
                    new ObstacleCard(25, new Card.NoTalentHarry()),
                    new AdvantageCard(26, new Card.MultiplyTargetDamage(TargetType.Foe, 2))
                        {Products = new[] { Product.Id.Exp1 }},
                    new CaseCard(27, 14, new Card.DrawAfterVictory(1)) {Products = new[] { Product.Id.Exp1 }},
                    new FoeCard(28, 11, new Card.ChangeFateAfterVictory(3, 3))
                        {Products = new[] { Product.Id.Exp1 }},
                    new ObstacleCard(29, new Card.NoDiscard(ActionType.Investigate))
                        {Products = new[] { Product.Id.Exp1 }},
                    new AdvantageCard(30, new Card.TheWays())
                        {Products = new[] { Product.Id.Exp2 }},
                    new CaseCard(31, 15, new Card.DrawAfterVictory(1)) {Products = new[] { Product.Id.Exp2 }},
                    new FoeCard(32, 7, new Card.DiscardAfterVictory(ActionType.Attack))
                        {Products = new[] { Product.Id.Exp2 }},
                    new ObstacleCard(33, new Card.WintersWrath())
                        {Products = new[] { Product.Id.Exp2 }},
                    new AdvantageCard(34, new Card.BargainWithLea())
                        {Products = new[] { Product.Id.Exp3 }},
                    new CaseCard(35, 6, new Card.BlockedByAllTypeCard(TargetType.Obstacle))
                        {Products = new[] { Product.Id.Exp3 }},
                    new FoeCard(36, 14, new Card.ModifyHarryActionValue(2))
                        {Products = new[] { Product.Id.Exp3 }},
                    new ObstacleCard(37, new Card.ModifyActionCost(ActionType.TakeAdvantage, 2))
                        {Products = new[] { Product.Id.Exp3 }},
                    new FoeCard(38, 12, new Card.CalraRa())
                        {Products = new[] { Product.Id.KS, Product.Id.Mouse }}
                }
            };

            // CaseCard 3 has AffectedBy "AC", two letters, so it is reached by both ObstacleCard
            // 11 (Affects "A") and FoeCard 4 (Affects "C"); it is also ProtectedBy card 11.
            // FoeCard 6 points at FoeCard 9 through ChangeTargetDamageAfterVictory(9, -2) and the
            // letter "D".
            SmallFavor = new BookDeck
            {
                Id = BookId.SmallFavor,
                Enabled = true,
                StringKey = "SM",
                AssetBundle = "small-favor",
                Products = new[] { Product.Id.Exp3 },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // The final case option here, ShowdownOption(6, 5, 6), has the largest
                        // first argument of any showdown option in this constructor.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(5, 4, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 4),
                            new ShowdownOption(6, 5, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.DivineProvidence()),
                    new AdvantageCard(1, new Card.Soulfire(2)) {Affects = "B"},
                    new CaseCard(2, 13, new Card.MarconeAndIvyKidnapped()) {AffectedBy = "B"},
                    new CaseCard(3, 8, new Card.TextOnly(), true) {AffectedBy = "AC", ProtectedBy = new HashSet<int> {11}},
                    new FoeCard(4, 5, new Card.ChangeTargetDamageAfterVictory(3, 2)) {Affects = "C"},
                    new FoeCard(5, 8),
                    new FoeCard(6, 10, new Card.ChangeTargetDamageAfterVictory(9, -2)) {Affects = "D"},
                    new FoeCard(7, 5),
                    new FoeCard(8, 9),
                    new FoeCard(9, 12) {AffectedBy = "D"},
                    new ObstacleCard(10, new Card.MichaelsDoubt()),
                    new ObstacleCard(11, new Card.TextOnly()) {Affects = "A"}
                }
            };

            // The tutorial script plays this deck: every book card string in TutorialSteps begins
            // with "SF", this deck's StringKey. The ids used there (0 to 7, 10 and 11) all exist
            // below, so removing or renumbering one of these cards would leave a tutorial string
            // naming a card that is not present.
            StormFront = new BookDeck
            {
                Id = BookId.StormFront,
                Enabled = true,
                StringKey = "SF",
                AssetBundle = "storm-front",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(3, 2, 5)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(4, 3, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.BeerAtMacs()),
                    new AdvantageCard(1, new Card.SpeedPotion(8)) {Affects = "B"},
                    new CaseCard(2, 11),
                    new CaseCard(3, 9, new Card.ChangeTargetDamageAfterVictory(4, 3)) {Affects = "C"},
                    new CaseCard(4, 10, new Card.TextOnly()) {AffectedBy = "C", Affects = "B"},
                    new CaseCard(5, 7, new Card.DiscardAfterVictory(ActionType.Attack)) {AffectedBy = "A"},
                    new FoeCard(6, 9),
                    new FoeCard(7, 7, new Card.ChangeTargetDamageAfterVictory(5, -2)) {Affects = "A"},
                    new FoeCard(8, 8, new Card.TextOnly(), true) {AffectedBy = "B", ProtectedBy = new HashSet<int> {4}},
                    new FoeCard(9, 11),
                    new ObstacleCard(10, new Card.ReplaceDice(DiceRollType.All, 1, DieSide.Blank, DieSide.Minus)),
                    new ObstacleCard(11, new Card.ModifyActionCost(ActionType.Attack, 1))
                }
            };

            // ObstacleCard 11 (Affects "A") reaches obstacles 9 and 10, which are also ProtectedBy
            // {11}. CaseCards 3, 4 and 5 all point at FoeCard 7 with the letter "B" and
            // ChangeTargetDamageAfterVictory(7, ...), differing only in the second argument: 3, 1
            // and 2.
            SummerKnight = new BookDeck
            {
                Id = BookId.SummerKnight,
                Enabled = true,
                StringKey = "SK",
                AssetBundle = "summer-knight",
                Products = new[] { Product.Id.MIMELIO },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(2, 2, 5),
                            new ShowdownOption(5, 4, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(1, 1, 5),
                            new ShowdownOption(4, 3, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.TootTootAndFriends()),
                    new AdvantageCard(1, new Card.TheMothers()),
                    new CaseCard(2, 11, new Card.HarryDrawAfterVictory(1)),
                    new CaseCard(3, 9, new Card.ChangeTargetDamageAfterVictory(7, 3)) {Affects = "B"},
                    new CaseCard(4, 7, new Card.ChangeTargetDamageAfterVictory(7, 1)) {Affects = "B"},
                    new CaseCard(5, 10, new Card.ChangeTargetDamageAfterVictory(7, 2)) {Affects = "B"},
                    new FoeCard(6, 11),
                    new FoeCard(7, 14) {AffectedBy = "B"},
                    new FoeCard(8, 10),
                    new ObstacleCard(9, new Card.ModifyRange(ActionType.Attack, 2, -1))
                        {AffectedBy = "A", ProtectedBy = new HashSet<int> {11}},
                    new ObstacleCard(10, new Card.ModifyActionValue(ActionType.Investigate, -1))
                        {AffectedBy = "A", ProtectedBy = new HashSet<int> {11}},
                    new ObstacleCard(11, new Card.TextOnly()) {Affects = "A"}
                }
            };

            // The showdown lists have two options each instead of three. FoeCard 8 has a second
            // argument of 0, the only zero among target cards here, and FoeCard 7 has 20, the
            // largest. FoeCard 8 is ProtectedBy AdvantageCard 2, whose Affects "E" is its
            // AffectedBy; AdvantageCard 2 is in turn ProtectedBy CaseCard 5, linked by the letter
            // "D".
            TurnCoat = new BookDeck
            {
                Id = BookId.TurnCoat,
                Enabled = true,
                StringKey = "TC",
                AssetBundle = "turn-coat",
                Products = new[] { Product.Id.Exp3 },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // Only two options per list, so code reading these arrays should rely on
                        // their Length and not expect three entries.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(4, 3, 6)
                        },
                        CaseOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 2, 6)
                        }
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.SanctumInvocation(7)) {Affects = "C"},
                    new AdvantageCard(1, new Card.JoinTheGreyCouncil()),
                    new AdvantageCard(2, new Card.MorgansSacrifice(8))
                    {
                        AffectedBy = "D",
                        Affects = "E",
                        ProtectedBy = new HashSet<int> {5}
                    },
                    new AdvantageCard(3, new Card.ListensToWindAttacks(7))
                    {
                        AffectedBy = "B",
                        Affects = "C",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new CaseCard(4, 10, new Card.TextOnly(), true)
                    {
                        AffectedBy = "A",
                        ProtectedBy = new HashSet<int> {10}
                    },
                    new CaseCard(5, 12, new Card.TextOnly()) {Affects = "D"},
                    new CaseCard(6, 12),
                    new FoeCard(7, 20, new Card.Naagloshii(), true) {AffectedBy = "C"},
                    new FoeCard(8, 0, new Card.WizardPeabody(), true)
                    {
                        AffectedBy = "E",
                        ProtectedBy = new HashSet<int> {2}
                    },
                    new FoeCard(9, 12),
                    new ObstacleCard(10, new Card.TextOnly()) {Affects = "A"},
                    new ObstacleCard(11, new Card.TextOnly()) {Affects = "B"}
                }
            };

            // AdvantageCard 1 is ProtectedBy {0, 2}, the other two advantage cards. The case cards
            // 3, 4 and 5 are all ProtectedBy ObstacleCard 11, which has no Affects letter.
            // AdvantageCard 0's Affects "A" reaches both FoeCard 6 and FoeCard 9.
            WhiteNight = new BookDeck
            {
                Id = BookId.WhiteNight,
                Enabled = true,
                StringKey = "WN",
                AssetBundle = "white-night",
                Products = new[] { Product.Id.Exp2 },
                Showdowns = new[]
                {
                    new Showdown
                    {
                        // FoeOptions has three entries, while CaseOptions below is an empty array,
                        // the reverse of ProvenGuilty.
                        FoeOptions = new[]
                        {
                            new ShowdownOption(0, 0, 6),
                            new ShowdownOption(3, 2, 6),
                            new ShowdownOption(4, 3, 6)
                        },
                        CaseOptions = new ShowdownOption[0]
                    }
                },
                Cards = new TargetCard[]
                {
                    new AdvantageCard(0, new Card.Reinforcements(9, 6)) {Affects = "A"},
                    new AdvantageCard(1, new Card.ChangeFateAfterVictory(5, 4))
                    {
                        ProtectedBy = new HashSet<int> {0, 2}
                    },
                    new AdvantageCard(2, new Card.PsychicLinkWithElaine(8)) {Affects = "B"},
                    new CaseCard(3, 12) {ProtectedBy = new HashSet<int> {11}},
                    new CaseCard(4, 14)
                    {
                        AffectedBy = "D",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new CaseCard(5, 11)
                    {
                        AffectedBy = "C",
                        ProtectedBy = new HashSet<int> {11}
                    },
                    new FoeCard(6, 6) {AffectedBy = "A"},
                    new FoeCard(7, 7, new Card.MadrigalRaith()),
                    new FoeCard(8, 8, new Card.ChangeTargetDamageAfterVictory(5, 2))
                        {AffectedBy = "B", Affects = "C"},
                    new FoeCard(9, 9, new Card.ChangeTargetDamageAfterVictory(4, 4))
                        {AffectedBy = "A", Affects = "D"},
                    new FoeCard(10, 10),
                    new ObstacleCard(11, new Card.TextOnly())
                }
            };

            // Every character deck has the same shape: Id, Enabled, a two-letter StringKey (also
            // the prefix of hand card strings like "HD-Card-5"), AssetBundle, Products, Gender,
            // Number, Talent, Stunt, ten ActionCards with ids 0 to 9 in array order, and Variants.
            // Like BillyAndGeorgia and CarlosRamirez, this deck passes type: SpecialSlot.None
            // explicitly on plain cards, while the base decks omit it.
            AnastasiaLuccio = new CharacterDeck
            {
                Id = CharacterId.AnastasiaLuccio,
                Enabled = true,
                StringKey = "AL",
                AssetBundle = "anastasia-luccio",
                Products = new[] { Product.Id.Exp3 },
                Gender = Gender.Female,
                Number = 1,
                Talent = new Card.CaptainOfTheWardens(),
                Stunt = new Card.FocusOurEfforts(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 3, 2, 2, 0, 3, type: SpecialSlot.None),
                    new AttackCard(1, 5, 0, 0, 0, 3,
                        special: new Card.DivideHitsAmongTargets(TargetType.Foe, 5), type: SpecialSlot.Damage),
                    new AttackCard(2, 4, 0, 4, 0, 1, type: SpecialSlot.None),
                    new InvestigateCard(3, 5, 0, 0, 0, 3,
                        special: new Card.DivideHitsAmongTargets(TargetType.Case, 5), type: SpecialSlot.Damage),
                    new InvestigateCard(4, 2, 0, 2, 1, 1, type: SpecialSlot.None),
                    new InvestigateCard(5, 3, 0, 2, 0, 4, type: SpecialSlot.None),
                    new OvercomeCard(6, 2, 0, 2, 0, type: SpecialSlot.None),
                    new OvercomeCard(7, 1, 0, 1, 0, type: SpecialSlot.None),
                    new TakeAdvantageCard(8, 1, 0, 1, 0, type: SpecialSlot.None),
                    new TakeAdvantageCard(9, 4, 0, 4, 0, type: SpecialSlot.None)
                },
                Variants = new VariantActionCardSet[0]
            };

            // The only deck with Gender.Irrelevant, and the only one with Number = 2; every other
            // CharacterDeck sets Number = 1. Cards 1 and 4 use Card.NoVictory as their Damage-slot
            // special, and card 3 passes one numeric argument more than cards 0 to 2.
            BillyAndGeorgia = new CharacterDeck
            {
                Id = CharacterId.BillyAndGeorgia,
                Enabled = true,
                StringKey = "BG",
                AssetBundle = "billy-and-georgia",
                Products = new[] { Product.Id.MIMELIO },
                Gender = Gender.Irrelevant,
                Number = 2,
                Talent = new Card.LeadersOfThePack(),
                Stunt = new Card.AlphaPackAttack(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 4, 0, 3, 0, 3,
                        special: new Card.ActAfterVictory(CharacterId.BillyAndGeorgia,
                            SpecialAction.CollectFPs, 2, 1), type: SpecialSlot.Damage),
                    new AttackCard(1, 5, 0, 5, 0, 3, special: new Card.NoVictory(), type: SpecialSlot.Damage),
                    new AttackCard(2, 2, 0, 2, 1, 2, type: SpecialSlot.None),
                    new AttackCard(3, 2, 0, 2, 0, 2, 1, type: SpecialSlot.None),
                    new InvestigateCard(4, 4, 0, 4, 0, 3, special: new Card.NoVictory(), type: SpecialSlot.Damage),
                    new InvestigateCard(5, 5, 0, 4, 3, 2, type: SpecialSlot.None),
                    new OvercomeCard(6, 1, 0, 1, 0, type: SpecialSlot.None),
                    new OvercomeCard(7, 3, 0, 3, 1, type: SpecialSlot.None),
                    new TakeAdvantageCard(8, 1, 0, 1, 0, type: SpecialSlot.None),
                    new TakeAdvantageCard(9, 3, 2, 3, 0, type: SpecialSlot.None)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Cards 2 and 5 share the same DamageOneAdjacent special with allowActSelf set. Card 3
            // has -1 as its last numeric argument. As with every -1 among action card numbers
            // here, that card also carries a row or multi-target special, in this case
            // ActOnRow(1).
            CarlosRamirez = new CharacterDeck
            {
                Id = CharacterId.CarlosRamirez,
                Enabled = true,
                StringKey = "CR",
                AssetBundle = "carlos-ramirez",
                Products = new[] { Product.Id.Exp3 },
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.ItHurtsToBeThisGood(),
                Stunt = new Card.GotYourBack(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 4, 0, 4, 0, 1, type: SpecialSlot.None),
                    new AttackCard(1, 2, 1, 2, 0, 1, type: SpecialSlot.None),
                    new AttackCard(2, 5, 0, 4, 0, 3,
                        special: new Card.DamageOneAdjacent(TargetType.CaseOrFoe, 1,
                            allowActSelf: true), type: SpecialSlot.Damage),
                    new AttackCard(3, 3, 0, 0, 0, -1, special: new Card.ActOnRow(1), type: SpecialSlot.Damage),
                    new InvestigateCard(4, 2, 0, 2, 1, 1, type: SpecialSlot.None),
                    new InvestigateCard(5, 5, 0, 4, 0, 3,
                        special: new Card.DamageOneAdjacent(TargetType.CaseOrFoe, 1,
                            allowActSelf: true), type: SpecialSlot.Damage),
                    new OvercomeCard(6, 1, 0, 1, 0, type: SpecialSlot.None),
                    new OvercomeCard(7, 4, 0, 2, 0,
                        special: new Card.DrawCard(CharacterId.CarlosRamirez, 1), type: SpecialSlot.Range),
                    new OvercomeCard(8, 2, 0, 2, 0, type: SpecialSlot.None),
                    new TakeAdvantageCard(9, 2, 0, 2, 0, type: SpecialSlot.None)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Ten base cards plus cards 10 and 11, which exist only as variants. Each sets
            // VariantId and VariantReplacesCardId, and the Variants list below repeats the same
            // pairs: card 10 replaces 9, and card 11 replaces 6. The two descriptions are written
            // separately, so a changed pairing has to be edited in both places.
            HarryDresden = new CharacterDeck
            {
                Id = CharacterId.HarryDresden,
                Enabled = true,
                StringKey = "HD",
                AssetBundle = "harry-dresden",
                Products = new[] { Product.Id.MIMELIO },
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.WizardPI(),
                Stunt = new Card.BlastingRod(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 5, 0, 4, 1, 3),
                    new AttackCard(1, 2, 1, 2, 0, 1),
                    new AttackCard(2, 4, 0, 0, 0, -1, special: new Card.ActOnRow(2), type: SpecialSlot.Damage),
                    new InvestigateCard(3, 4, 0, 0, 0, -1, special: new Card.ActOnRow(2), type: SpecialSlot.Damage),
                    new InvestigateCard(4, 3, 0, 2, 0, 3, 1),
                    new InvestigateCard(5, 5, 0, 5, 2, 1),
                    new OvercomeCard(6, 3, 0, 3, 2),
                    new OvercomeCard(7, 1, 0, 1, 0),
                    new TakeAdvantageCard(8, 1, 0, 1, 0),
                    new TakeAdvantageCard(9, 2, 1, 2, 0),
                    new TakeAdvantageCard(10, 2, 0, 3, 1,
                            special: new Card.ModifyCostOnRoll(1, 4, 4), type: SpecialSlot.Range)
                        {VariantId = 0, VariantReplacesCardId = 9},
                    new OvercomeCard(11, 3, 0, 2, 0,
                            special: new Card.DiscardAndDraw(0, 1), type: SpecialSlot.Fate)
                        {VariantId = 1, VariantReplacesCardId = 6}
                },
                Variants = new[]
                {
                    new VariantActionCardSet
                    {
                        // Both of this deck's variant sets list Product.Id.Mouse, not the deck's
                        // own MIMELIO product. Set ids 0 and 1 equal the VariantId values on cards
                        // 10 and 11.
                        Id = 0,
                        Cards = new[]
                        {
                            new VariantActionCard {CardId = 10, ReplacesCard = 9}
                        },
                        Products = new[] {Product.Id.Mouse}
                    },
                    new VariantActionCardSet
                    {
                        Id = 1,
                        Cards = new[]
                        {
                            new VariantActionCard {CardId = 11, ReplacesCard = 6}
                        },
                        Products = new[] {Product.Id.Mouse}
                    }
                }
            };

            // Three cards carry ActAfterVictory specials, each naming KarrinMurphy with a
            // different SpecialAction: AddHits, DrawCards and AddClues. The tutorial selects
            // "KM-Card-1" to "KM-Card-6" and "KM-Card-8" from this list.
            KarrinMurphy = new CharacterDeck
            {
                Id = CharacterId.KarrinMurphy,
                Enabled = true,
                StringKey = "KM",
                AssetBundle = "karrin-murphy",
                Products = new[] { Product.Id.MIMELIO },
                Gender = Gender.Female,
                Number = 1,
                Talent = new Card.SIDetective(),
                Stunt = new Card.RawDetermination(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 5, 0, 4, 2, 3,
                        special: new Card.ActAfterVictory(CharacterId.KarrinMurphy, SpecialAction.AddHits,
                            2, 0), type: SpecialSlot.Damage),
                    new AttackCard(1, 4, 1, 4, 0, 1),
                    new InvestigateCard(2, 4, 0, 2, 0, 3,
                        special: new Card.ActAfterVictory(CharacterId.KarrinMurphy,
                            SpecialAction.DrawCards, 1, 0), type: SpecialSlot.Damage),
                    new InvestigateCard(3, 3, 2, 2, 0, 3),
                    new InvestigateCard(4, 5, 0, 3, 1, 3,
                        special: new Card.ActAfterVictory(CharacterId.KarrinMurphy, SpecialAction.AddClues,
                            3, 0), type: SpecialSlot.Damage),
                    new InvestigateCard(5, 3, 0, 3, 0, 1),
                    new OvercomeCard(6, 1, 0, 1, 0),
                    new OvercomeCard(7, 3, 2, 3, 0),
                    new TakeAdvantageCard(8, 1, 0, 2, 1),
                    new TakeAdvantageCard(9, 1, 0, 2, 0)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Cards 6 and 9 both use Pbaoe(MichaelCarpenter, 2) in the Range slot. They pass the
            // special and the slot positionally instead of with the special: and type: names most
            // decks use, as Mouse's card 6 also does.
            MichaelCarpenter = new CharacterDeck
            {
                Id = CharacterId.MichaelCarpenter,
                Enabled = true,
                StringKey = "MC",
                AssetBundle = "michael-carpenter",
                Products = new[] { Product.Id.MIMELIO },
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.HolyKnight(),
                Stunt = new Card.Amoracchius(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 3, 1, 3, 0, 1),
                    new AttackCard(1, 5, 0, 5, 1, 1),
                    new InvestigateCard(2, 5, 1, 5, 0, 1),
                    new InvestigateCard(3, 3, 0, 3, 0, 1),
                    new OvercomeCard(4, 2, 1, 2, 0),
                    new OvercomeCard(5, 1, 0, 1, 0),
                    new OvercomeCard(6, 4, 0, 2, 0, new Card.Pbaoe(CharacterId.MichaelCarpenter, 2),
                        SpecialSlot.Range),
                    new TakeAdvantageCard(7, 2, 0, 2, 0),
                    new TakeAdvantageCard(8, 1, 0, 1, 0),
                    new TakeAdvantageCard(9, 4, 0, 2, 0, new Card.Pbaoe(CharacterId.MichaelCarpenter, 2),
                        SpecialSlot.Range)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Cards 1 and 5 use DamageMultipleTargets with the same numbers: one on an Attack card
            // aimed at TargetType.Foe, the other on an Investigate card aimed at TargetType.Case.
            // Both also have -1 as their last numeric argument.
            MollyCarpenter = new CharacterDeck
            {
                Id = CharacterId.MollyCarpenter,
                Enabled = true,
                StringKey = "MY",
                AssetBundle = "molly-carpenter",
                Products = new[] { Product.Id.Exp2 },
                Gender = Gender.Female,
                Number = 1,
                Talent = new Card.ApprenticeWizard(),
                Stunt = new Card.TalentedHolomancer(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 3, 0, 3, 0, 2, 1),
                    new AttackCard(1, 4, 0, 0, 0, -1,
                        special: new Card.DamageMultipleTargets(2, TargetType.Foe, 2, 1), type: SpecialSlot.Damage),
                    new InvestigateCard(2, 2, 1, 2, 0, 1),
                    new InvestigateCard(3, 5, 0, 4, 1, 3),
                    new InvestigateCard(4, 2, 0, 2, 1, 1),
                    new InvestigateCard(5, 4, 0, 0, 0, -1,
                        special: new Card.DamageMultipleTargets(2, TargetType.Case, 2, 1), type: SpecialSlot.Damage),
                    new OvercomeCard(6, 3, 2, 3, 0),
                    new TakeAdvantageCard(7, 5, 0, 3, 1, special: new Card.DrawCard(CharacterId.MollyCarpenter, 1), type: SpecialSlot.Range),
                    new TakeAdvantageCard(8, 2, 0, 2, 1),
                    new TakeAdvantageCard(9, 1, 0, 1, 0)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Listed under Product.Id.Mouse alone. Cards 0 and 5 share SwapCardRows in the Range
            // slot, one on an Attack card and one on an Investigate card.
            Mouse = new CharacterDeck
            {
                Id = CharacterId.Mouse,
                Enabled = true,
                StringKey = "MO",
                AssetBundle = "mouse",
                Products = new[] { Product.Id.Mouse },
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.FooDog(),
                Stunt = new Card.TempleDogWarningBark(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 2, 0, 2, 0, 1, special: new Card.SwapCardRows(), type: SpecialSlot.Range),
                    new AttackCard(1, 4, 0, 3, 0, 3, 1),
                    new AttackCard(2, 5, 1, 5, 0, 1),
                    new InvestigateCard(3, 5, 1, 4, 0, 3),
                    new InvestigateCard(4, 4, 0, 3, 2, 3),
                    new InvestigateCard(5, 2, 0, 2, 0, 1, special: new Card.SwapCardRows(), type: SpecialSlot.Range),
                    new OvercomeCard(6, 3, 0, 3, 2, new Card.GainFateOnRangeRoll(3, 1, 2), SpecialSlot.Range),
                    new OvercomeCard(7, 1, 0, 1, 0),
                    new TakeAdvantageCard(8, 3, 0, 4, 2),
                    new TakeAdvantageCard(9, 1, 0, 1, 0)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Card 8 is the only ActionCard in this constructor that sets ShowDefaultDescription =
            // false. Card 9 is one of two cards with a Fate-slot special; the other is Harry's
            // variant card 11.
            Ra = new CharacterDeck
            {
                Id = CharacterId.Ra,
                Enabled = true,
                StringKey = "RA",
                AssetBundle = "ra",
                Products = new[] { Product.Id.Ra },
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.SunGodForHire(),
                Stunt = new Card.ImbuedFire(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 5, 0, 4, 0, 2,
                        special: new Card.DamageOneAdjacent(TargetType.Foe, 2), type: SpecialSlot.Range),
                    new AttackCard(1, 2, 0, 2, 1, 1),
                    new AttackCard(2, 4, 0, 3, 0, 3),
                    new AttackCard(3, 3, 1, 2, 0, 3),
                    new InvestigateCard(4, 3, 0, 2, 1, 3,
                        special: new Card.GainFateOnDiceRoll(DiceRollType.Damage, 2, 3, 3), type: SpecialSlot.Damage),
                    new InvestigateCard(5, 4, 0, 4, 3, 1),
                    new InvestigateCard(6, 2, 0, 2, 0, 1),
                    new OvercomeCard(7, 1, 0, 1, 0),
                    new OvercomeCard(8, 4, 0, 0, 0,
                        special: new Card.OvercomeExtremeRange(true), type: SpecialSlot.Range) {ShowDefaultDescription = false},
                    new TakeAdvantageCard(9, 2, 0, 3, 0,
                        special: new Card.DiscardToKeepCard(), type: SpecialSlot.Fate)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Cards 0 and 5 share TakeAdjacentObstacleOrAdvantage with identical arguments, split
            // between an Attack card and an Investigate card.
            Sanya = new CharacterDeck
            {
                Id = CharacterId.Sanya,
                Enabled = true,
                StringKey = "SY",
                AssetBundle = "sanya",
                Products = new[] {Product.Id.Exp2},
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.AgnosticKnight(),
                Stunt = new Card.HandOfHope(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 5, 0, 4, 0, 3,
                        special: new Card.TakeAdjacentObstacleOrAdvantage(TargetType.AdvantageOrObstacle, true), type: SpecialSlot.Damage),
                    new AttackCard(1, 4, 0, 4, 2, 2),
                    new AttackCard(2, 2, 1, 2, 0, 2),
                    new InvestigateCard(3, 4, 0, 3, 0, 4, 1),
                    new InvestigateCard(4, 2, 1, 2, 0, 2),
                    new InvestigateCard(5, 5, 0, 4, 0, 3,
                        special: new Card.TakeAdjacentObstacleOrAdvantage(TargetType.AdvantageOrObstacle, true), type: SpecialSlot.Damage),
                    new OvercomeCard(6, 3, 0, 3, 0),
                    new OvercomeCard(7, 1, 0, 1, 0),
                    new TakeAdvantageCard(8, 1, 0, 1, 0),
                    new TakeAdvantageCard(9, 3, 0, 3, 0)
                },
                Variants = new VariantActionCardSet[0]
            };

            // Variant cards 10, 11 and 12 replace cards 0, 1 and 2, all Attack cards. Each carries
            // InfectedVariant with a different CharacterId, one of them CharacterId.Undefined.
            // Card 7 passes special: without a type: argument, as Thomas's card 8 and Waldo's card
            // 9 also do.
            SusanRodriguez = new CharacterDeck
            {
                Id = CharacterId.SusanRodriguez,
                Enabled = true,
                StringKey = "SR",
                AssetBundle = "susan-rodriguez",
                Products = new[] { Product.Id.MIMELIO },
                Gender = Gender.Female,
                Number = 1,
                Talent = new Card.ArcaneReporter(),
                Stunt = new Card.TimelyAssist(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 3, 1, 2, 0, 3),
                    new AttackCard(1, 2, 0, 2, 0, 1),
                    new AttackCard(2, 3, 0, 2, 0, 3,
                        special: new Card.ActAfterNonVictory(CharacterId.SusanRodriguez, SpecialAction.AddClues,
                            2, 1), type: SpecialSlot.Damage),
                    new InvestigateCard(3, 5, 0, 4, 0, 3,
                        special: new Card.ActAfterVictory(CharacterId.SusanRodriguez, SpecialAction.AddHits,
                            3, 1), type: SpecialSlot.Damage),
                    new InvestigateCard(4, 5, 0, 5, 0, 1),
                    new InvestigateCard(5, 4, 0, 4, 0, 1),
                    new OvercomeCard(6, 1, 0, 1, 0),
                    new OvercomeCard(7, 4, 0, 3, 0,
                        special: new Card.ActAfterAlways(CharacterId.SusanRodriguez, SpecialAction.CollectFPs, 2,
                            1)),
                    new TakeAdvantageCard(8, 1, 0, 1, 0),
                    new TakeAdvantageCard(9, 3, 1, 3, 0),
                    new AttackCard(10, 3, 0, 4, 0, 3,
                            special: new Card.InfectedVariant(CharacterId.SusanRodriguez), type: SpecialSlot.Damage)
                        {VariantId = 0, VariantReplacesCardId = 0},
                    new AttackCard(11, 3, 0, 4, 0, 3,
                            special: new Card.InfectedVariant(CharacterId.HarryDresden), type: SpecialSlot.Damage)
                        {VariantId = 0, VariantReplacesCardId = 1},
                    new AttackCard(12, 2, 0, 2, 0, 3,
                            special: new Card.InfectedVariant(CharacterId.Undefined), type: SpecialSlot.Damage)
                        {VariantId = 0, VariantReplacesCardId = 2}
                },
                Variants = new[]
                {
                    new VariantActionCardSet
                    {
                        // One variant set covers three replacements at once and lists
                        // Product.Id.Mouse. Its CardId and ReplacesCard pairs repeat the VariantId
                        // and VariantReplacesCardId values set on cards 10 to 12.
                        Id = 0,
                        Cards = new[]
                        {
                            new VariantActionCard {CardId = 10, ReplacesCard = 0},
                            new VariantActionCard {CardId = 11, ReplacesCard = 1},
                            new VariantActionCard {CardId = 12, ReplacesCard = 2}
                        },
                        Products = new[] {Product.Id.Mouse}
                    }
                }
            };

            // No Variants assignment here, unlike the decks above that set an empty
            // VariantActionCardSet array. Variants therefore keeps whatever value a new
            // CharacterDeck starts with, here and in WaldoButters, and code looping over Variants
            // sees that value.
            ThomasRaith = new CharacterDeck
            {
                Id = CharacterId.ThomasRaith,
                Enabled = true,
                StringKey = "TR",
                AssetBundle = "thomas-raith",
                Products = new[] {Product.Id.Exp1},
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.SawedOffShotgun(),
                Stunt = new Card.InnerDemon(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 4, 1, 4, 0, 1),
                    new AttackCard(1, 2, 0, 2, 1, 1),
                    new AttackCard(2, 3, 0, 2, 0, 3),
                    new AttackCard(3, 5, 0, 0, 0, -1, special: new Card.DamageEachRow(3), type: SpecialSlot.Damage),
                    new InvestigateCard(4, 3, 0, 3, 0, 2),
                    new InvestigateCard(5, 4, 0, 4, 2, 1,
                        special: new Card.DamageOneAdjacent(TargetType.Foe, 2), type: SpecialSlot.Damage),
                    new OvercomeCard(6, 1, 0, 1, 0),
                    new OvercomeCard(7, 2, 0, 2, 0),
                    new OvercomeCard(8, 5, 0, -1, 0,
                        special: new Card.ActOnRow()),
                    new TakeAdvantageCard(9, 4, 0, 3, 1)
                }
            };

            // Card 4 uses DamageEachRow(3), like Thomas's card 3, with -1 as its last numeric
            // argument. Card 9's GiveDiscardDraw is passed without a type: slot.
            WaldoButters = new CharacterDeck
            {
                Id = CharacterId.WaldoButters,
                Enabled = true,
                StringKey = "WB",
                AssetBundle = "waldo-butters",
                Products = new[] {Product.Id.Exp1},
                Gender = Gender.Male,
                Number = 1,
                Talent = new Card.ForensicPathologist(),
                Stunt = new Card.Eureka(),
                Cards = new ActionCard[]
                {
                    new AttackCard(0, 3, 0, 3, 0, 1),
                    new AttackCard(1, 4, 0, 3, 2, 3),
                    new InvestigateCard(2, 2, 1, 2, 0, 1),
                    new InvestigateCard(3, 4, 0, 4, 2, 2),
                    new InvestigateCard(4, 5, 0, 0, 0, -1,
                        special: new Card.DamageEachRow(3), type: SpecialSlot.Damage),
                    new InvestigateCard(5, 3, 0, 3, 0, 1),
                    new OvercomeCard(6, 3, 2, 3, 0),
                    new TakeAdvantageCard(7, 4, 1, 4, 0),
                    new TakeAdvantageCard(8, 2, 0, 2, 0),
                    new TakeAdvantageCard(9, 5, 0, 2, 0,
                        special: new Card.GiveDiscardDraw(1, false))
                }
            };

            // Each product record maps one PurchasableProductId to an identifier per storefront,
            // plus InternalId. GooglePlayId, AppleAppStoreId, WindowsStoreId and AmazonAppStoreId
            // share one string, and only MacAppStoreId adds a segment, as in every available
            // record below. InternalId "Exp1" matches Product.Id.Exp1, listed on BloodRites,
            // DeadBeat, ThomasRaith, WaldoButters, SideJobs cards 26 to 29 and one SideJobs
            // showdown.
            FanFavorites = new ProductDefinition
            {
                Id = PurchasableProductId.FanFavorites,
                Available = true,
                Enabled = true,
                QuataNiaId = "expansion_1",
                GooglePlayId = "com.quatania.mimelio.expansion1",
                MacAppStoreId = "com.quatania.mimelio.mac.expansion1",
                AppleAppStoreId = "com.quatania.mimelio.expansion1",
                WindowsStoreId = "com.quatania.mimelio.expansion1",
                AmazonAppStoreId = "com.quatania.mimelio.expansion1",
                InternalId = "Exp1"
            };

            // InternalId "Exp2" matches Product.Id.Exp2, used by ProvenGuilty, WhiteNight, Sanya,
            // MollyCarpenter, SideJobs cards 30 to 33 and one SideJobs showdown.
            HelpingHands = new ProductDefinition
            {
                Id = PurchasableProductId.HelpingHands,
                Available = true,
                Enabled = true,
                QuataNiaId = "expansion_2",
                GooglePlayId = "com.quatania.mimelio.expansion2",
                MacAppStoreId = "com.quatania.mimelio.mac.expansion2",
                AppleAppStoreId = "com.quatania.mimelio.expansion2",
                WindowsStoreId = "com.quatania.mimelio.expansion2",
                AmazonAppStoreId = "com.quatania.mimelio.expansion2",
                InternalId = "Exp2"
            };

            // The only record with Available and Enabled both false, and with every storefront
            // identifier set to string.Empty. Its InternalId "KS" matches Product.Id.KS, which
            // here appears only on SideJobs card 38, next to Product.Id.Mouse.
            KickstarterSpecial = new ProductDefinition
            {
                Id = PurchasableProductId.Kickstarter,
                Available = false,
                Enabled = false,
                QuataNiaId = "kickstarter",
                GooglePlayId = string.Empty,
                MacAppStoreId = string.Empty,
                AppleAppStoreId = string.Empty,
                WindowsStoreId = string.Empty,
                AmazonAppStoreId = string.Empty,
                InternalId = "KS"
            };

            // InternalId "Mouse" matches Product.Id.Mouse, listed on the Mouse character deck, on
            // SideJobs card 38 and on the variant sets of HarryDresden and SusanRodriguez.
            MouseAndVariants = new ProductDefinition
            {
                Id = PurchasableProductId.MouseAndVariants,
                Available = true,
                Enabled = true,
                QuataNiaId = "mouse_and_variants",
                GooglePlayId = "com.quatania.mimelio.mouse",
                MacAppStoreId = "com.quatania.mimelio.mac.mouse",
                AppleAppStoreId = "com.quatania.mimelio.mouse",
                WindowsStoreId = "com.quatania.mimelio.mouse",
                AmazonAppStoreId = "com.quatania.mimelio.mouse",
                InternalId = "Mouse"
            };

            // InternalId "Ra" matches Product.Id.Ra, which only the Ra character deck lists.
            RaCrossover = new ProductDefinition
            {
                Id = PurchasableProductId.RaCrossover,
                Available = true,
                Enabled = true,
                QuataNiaId = "ra_crossover",
                GooglePlayId = "com.quatania.mimelio.ra",
                MacAppStoreId = "com.quatania.mimelio.mac.ra",
                AppleAppStoreId = "com.quatania.mimelio.ra",
                WindowsStoreId = "com.quatania.mimelio.ra",
                AmazonAppStoreId = "com.quatania.mimelio.ra",
                InternalId = "Ra"
            };

            // InternalId "Exp3" matches Product.Id.Exp3, used by SmallFavor, TurnCoat,
            // AnastasiaLuccio, CarlosRamirez, SideJobs cards 34 to 37 and one SideJobs showdown.
            // It is defined last but placed third in PurchaseableProducts.
            WardensAttack = new ProductDefinition
            {
                Id = PurchasableProductId.WardensAttack,
                Available = true,
                Enabled = true,
                QuataNiaId = "expansion_3",
                GooglePlayId = "com.quatania.mimelio.expansion3",
                MacAppStoreId = "com.quatania.mimelio.mac.expansion3",
                AppleAppStoreId = "com.quatania.mimelio.expansion3",
                WindowsStoreId = "com.quatania.mimelio.expansion3",
                AmazonAppStoreId = "com.quatania.mimelio.expansion3",
                InternalId = "Exp3"
            };
            
            // Scripts a fixed game of HarryDresden, KarrinMurphy and MichaelCarpenter on
            // StormFront: every hand card string starts with "HD", "KM" or "MC", and every book
            // card string starts with "SF". displayMessage entries name only a message key.
            // Entries passing a target name and a TutorialTrigger (Click or Select) tie the step
            // to that target. Each zoom is followed by a Right-positioned explanation, then
            // _unzoom. The list ends with a Showdown-triggered step and four showdown messages.
            TutorialSteps = new TutorialStep[]
            {
                new TutorialStep("Welcome", displayMessage: true),
                new TutorialStep("Tour", displayMessage: true),
                new TutorialStep("Fate", true, "Fate"),
                new TutorialStep("Hand", true, "Hand"),

                new TutorialStep("Hand-Zoom", true, "Hand"),
                TutorialStep.ZoomHandCard("Hand-Zoom-Soulgaze", "HD-Card-5"),
                new TutorialStep("Hand-Zoom-Success", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Fate", true, "Zoom-Fate") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Fate-Discard", true, "Zoom-Fate") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Clues", true, "Zoom-Clues") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Clues-Hits", true, "Zoom-Clues") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Clues-Roll", true, "Zoom-Clues") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Clues-Roll2", true, "Zoom-Clues") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Range", true, "Zoom-Range") { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Hand-Zoom-Range2", true, "Zoom-Range") { MessagePosition = TutorialMessagePos.Right },
                _unzoom,

                new TutorialStep("Targets", true, "Targets") { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Foes-Remaining", true, "Foes-Remaining"),
                new TutorialStep("Cases-Solved", true, "Cases-Solved"),
                new TutorialStep("Cases-Solved2", true, "Cases-Solved"),
                new TutorialStep("Allies", true, "Allies"),
                new TutorialStep("Allies2", true, "Allies"),
                new TutorialStep("Allies3", true, "Allies"),

                new TutorialStep("Murphy", false, "Ally2", "Ally2", TutorialTrigger.Click),
                new TutorialStep("Murphy-Panel", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                new TutorialStep("Murphy-Panel-Stunt", true, "Stunt-Card") { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                new TutorialStep("Murphy-Panel-Stunt2", true, "Stunt-Card") { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                new TutorialStep("Murphy-Panel-Talent", true, "Talent-Card") { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                new TutorialStep("Table-Talk", false, "Table-Talk", "Table-Talk", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },
                new TutorialStep("Table-Talk2", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Panel-Close", false, "Close-Button", "Close-Button", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },

                new TutorialStep("Harry-Decides", displayMessage: true),
                new TutorialStep("Hit-Play", false, "Start-Play-Button", "Start-Play-Button", TutorialTrigger.Click),
                new TutorialStep("Select-Michael", false, "Char-Select-1", "Char-Select-1", TutorialTrigger.Click) { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                _dialogOk,

                _turnChange,
                TutorialStep.ZoomBookCard("Three-Eye", "SF-Card-10"),
                new TutorialStep("Three-Eye2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                new TutorialStep("Select-Blessing", false, "MC-Card-4", "MC-Card-4", TutorialTrigger.Select),
                new TutorialStep("How-To-Deselect", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Notice-Range", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Blessing-Fate-Roll", false, "Roll-Fate", "Roll-Fate", TutorialTrigger.Click) { MessagePosition = TutorialMessagePos.Right },
                TutorialStep.Wait(3),

                new TutorialStep("No-Mulligans", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep("Select-Three-Eye", false, "SF-Card-10", "SF-Card-10", TutorialTrigger.Select) { MessagePosition = TutorialMessagePos.Bottom },
                _dialogOk,
                
                _turnChange,
                new TutorialStep("Cards-Move-Left", displayMessage: true),
                new TutorialStep("Cards-Move-Left2", displayMessage: true),
                TutorialStep.ZoomBookCard("Zoom-Advantage", "SF-Card-0"),
                new TutorialStep("Zoom-Advantage2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                new TutorialStep("Kevlar-Vest", displayMessage: true),
                new TutorialStep("Kevlar-Vest2", displayMessage: true),
                TutorialStep.SelectHandCard("KM-Card-8"),
                new TutorialStep("Roll-Range", false, "Roll-Range", "Roll-Range", TutorialTrigger.Click),
                TutorialStep.Wait(3),
                new TutorialStep("Kevlar-Vest3", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                TutorialStep.SelectBookCard("SF-Card-0"),
                _dialogOk,
                TutorialStep.Wait(1.75f),

                new TutorialStep("Distribute-Cards", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Distribute-Cards2", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Harry-Draws", false, "Char-Select-0", "Char-Select-0", TutorialTrigger.Click) { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                new TutorialStep("Michael-Draws", false, "Char-Select-1", "Char-Select-1", TutorialTrigger.Click) { MessagePosition = TutorialMessagePos.Bottom, HighlightColor = _darkHighlightColor },
                _dialogOk,

                _turnChange,
                TutorialStep.ZoomBookCard("Morgan", "SF-Card-11"),
                new TutorialStep("Morgan2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                new TutorialStep("Long-Range", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Harry-Talent", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Harry-Talent2", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Harry-Talent3", false, "HD-Card-8", "HD-Card-8", TutorialTrigger.Select),
                _discard,
                _dialogOk,
                TutorialStep.SelectBookCard("SF-Card-11", 3.4f),
                TutorialStep.SelectBookCard("SF-Card-2"),
                _turnChange,

                new TutorialStep("Michael-Talent", displayMessage: true),
                new TutorialStep("Michael-Talent2", displayMessage: true),
                TutorialStep.SelectHandCard("MC-Card-5"),
                _discard,
                _dialogOk,
                _turnChange,

                new TutorialStep("Investigation", displayMessage: true),
                TutorialStep.SelectHandCard("KM-Card-5"),
                TutorialStep.SelectBookCard("SF-Card-3"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Bob", displayMessage: true),
                TutorialStep.ZoomHandCard("Bob2", "HD-Card-3"),
                new TutorialStep("Bob3", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                TutorialStep.SelectHandCard("HD-Card-3"),
                TutorialStep.SelectBookCard("SF-Card-3"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Range-Bonus", true, "Holy-Knight"),
                TutorialStep.ZoomHandCard("Fist", "MC-Card-6"),
                new TutorialStep("Fist2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                TutorialStep.SelectHandCard("MC-Card-6"),
                TutorialStep.SelectBookCard("SF-Card-11"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Zero-Fate", displayMessage: true),
                new TutorialStep("Zero-Fate2", displayMessage: true),
                TutorialStep.SelectHandCard("KM-Card-6"),
                _discard,
                _dialogOk,
                TutorialStep.Wait(3),
                new TutorialStep("SI-Detective", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                TutorialStep.SelectBookCard("SF-Card-4"),
                _turnChange,

                new TutorialStep("Still-No-Fate", displayMessage: true),
                TutorialStep.SelectHandCard("HD-Card-6"),
                _discard,
                _dialogOk,
                TutorialStep.Wait(3),
                new TutorialStep("Move-Speed", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                TutorialStep.SelectBookCard("SF-Card-1"),
                TutorialStep.SelectBookCard("SF-Card-5"),
                _turnChange,
                TutorialStep.ZoomBookCard("Speed-Potion", "SF-Card-1"),
                new TutorialStep("Speed-Potion2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                TutorialStep.SelectHandCard("MC-Card-7"),
                TutorialStep.SelectBookCard("SF-Card-1"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Family-Man", displayMessage: true),
                TutorialStep.SelectHandCard("MC-Card-9"),
                _discard,
                _dialogOk,
                _turnChange,

                new TutorialStep("Know", displayMessage: true),
                TutorialStep.SelectHandCard("KM-Card-3"),
                _discard,
                _dialogOk,
                _turnChange,
                
                new TutorialStep("Victor", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                TutorialStep.ZoomBookCard("Victor2", "SF-Card-3"),
                new TutorialStep("Influence", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                new TutorialStep("Soulgaze", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                TutorialStep.SelectHandCard("HD-Card-5"),
                new TutorialStep("Roll-For-Clues", false, "Roll-Clues", "Roll-Clues", TutorialTrigger.Click),
                TutorialStep.Wait(3),
                TutorialStep.SelectBookCard("SF-Card-3"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Time-For-Stunts", displayMessage: true),
                new TutorialStep("Click-Hero", false, "Hero-Button", "Hero-Button", TutorialTrigger.Click),
                new TutorialStep("Michael-Stunt", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Use-Stunt", false, "Stunt-Button", "Stunt-Button", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },
                TutorialStep.SelectBookCard("SF-Card-6"),
                _turnChange,

                new TutorialStep("Murphy-Stunt", false, "Hero-Button", "Hero-Button", TutorialTrigger.Click),
                new TutorialStep("Murphy-Stunt2", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep(null, false, "Stunt-Button", "Stunt-Button", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },
                _turnChange,

                new TutorialStep("Pyrofuego", displayMessage: true),
                new TutorialStep("Pyro-Kal", displayMessage: true),
                TutorialStep.SelectHandCard("HD-Card-2"),
                TutorialStep.SelectBookCard("SF-Card-7"),
                _dialogOk,
                _turnChange,
                
                new TutorialStep("Banish", displayMessage: true),
                TutorialStep.SelectHandCard("MC-Card-3"),
                TutorialStep.SelectBookCard("SF-Card-5"),
                _dialogOk,
                _turnChange,

                new TutorialStep("Aikido", displayMessage: true),
                TutorialStep.SelectHandCard("KM-Card-1"),
                _discard,
                _dialogOk,
                _turnChange,

                new TutorialStep("Harry-Stunt", false, "Hero-Button", "Hero-Button", TutorialTrigger.Click),
                new TutorialStep(null, false, "Stunt-Button", "Stunt-Button", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },
                TutorialStep.SelectBookCard("SF-Card-6"),
                _turnChange,

                TutorialStep.SelectHandCard("MC-Card-8"),
                _discard,
                _dialogOk,
                _turnChange,

                TutorialStep.ZoomHandCard("Detective-Work", "KM-Card-4"),
                new TutorialStep("Detective-Work2", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                _unzoom,
                TutorialStep.SelectHandCard("KM-Card-4"),
                new TutorialStep(null, false, "Roll-Clues", "Roll-Clues", TutorialTrigger.Click),
                TutorialStep.Wait(3),
                new TutorialStep("Detective-Work3", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                TutorialStep.SelectBookCard("SF-Card-4"),
                _dialogOk,
                TutorialStep.SelectBookCard("SF-Card-5"),
                _turnChange,

                TutorialStep.SelectHandCard("HD-Card-9"),
                _discard,
                _dialogOk,
                _turnChange,

                TutorialStep.SelectHandCard("MC-Card-0"),
                new TutorialStep("Sanctified", displayMessage: true),
                new TutorialStep("Sanctified2", false, "Roll-Fate", "Roll-Fate", TutorialTrigger.Click),
                TutorialStep.Wait(3),
                new TutorialStep("Sanctified3", displayMessage: true) { MessagePosition = TutorialMessagePos.Right },
                TutorialStep.SelectBookCard("SF-Card-7"),
                _dialogOk,
                _turnChange,

                TutorialStep.SelectHandCard("KM-Card-2"),
                _discard,
                _dialogOk,
                _turnChange,

                TutorialStep.SelectHandCard("HD-Card-7"),
                _discard,
                _dialogOk,
                _turnChange,

                new TutorialStep("No-More-Cards", displayMessage: true),
                new TutorialStep("Pass", true, "Pass-Button"),
                new TutorialStep("Pass2", true, "Pass-Button"),
                new TutorialStep("Time-For-Showdown", displayMessage: true),
                new TutorialStep("Showdown-Button", false, "Showdown-Button", "Showdown-Button", TutorialTrigger.Click),
                new TutorialStep("Showdown-Card", displayMessage: true) { MessagePosition = TutorialMessagePos.Bottom },
                new TutorialStep("Showdown-Card3", false, "Start-Showdown", "Start-Showdown", TutorialTrigger.Click) { MessagePosition = TutorialMessagePos.Right },
                new TutorialStep(null, false, "Button-1", "Button-1", TutorialTrigger.Click) { HighlightColor = _darkHighlightColor },
                new TutorialStep(triggeredBy: TutorialTrigger.Showdown),

                new TutorialStep("Showdown-Welcome", displayMessage: true),
                new TutorialStep("Showdown-Buttons", displayMessage: true),
                new TutorialStep("Showdown-Action", displayMessage: true),
                new TutorialStep("Showdown-Finale", displayMessage: true),
            };

            // Built after every book field is assigned. Indexes 0 to 4 hold the base decks
            // StormFront, FoolMoon, GravePeril, SummerKnight and DeathMasks. Then come the Exp1
            // pair BloodRites and DeadBeat (5, 6), the Exp2 pair ProvenGuilty and WhiteNight (7,
            // 8), the Exp3 pair SmallFavor and TurnCoat (9, 10), six nulls (11 to 16) and SideJobs
            // (17). Inserting or removing an entry shifts every later index, SideJobs' included.
            BookDecks = new BookDeck[]
            {
                StormFront,
                FoolMoon,
                GravePeril,
                SummerKnight,
                DeathMasks,
                BloodRites,
                DeadBeat,
                ProvenGuilty,
                WhiteNight,
                SmallFavor,
                TurnCoat,
                null,
                null,
                null,
                null,
                null,
                null,
                SideJobs
            };

            // Thirteen decks, no nulls. The five base-product characters come first, then the Exp1
            // pair ThomasRaith and WaldoButters, the Exp2 pair Sanya and MollyCarpenter, and the
            // Exp3 pair CarlosRamirez and AnastasiaLuccio. Mouse and Ra come last, each under its
            // own product.
            CharacterDecks = new CharacterDeck[]
            {
                HarryDresden,
                KarrinMurphy,
                MichaelCarpenter,
                SusanRodriguez,
                BillyAndGeorgia,
                ThomasRaith,
                WaldoButters,
                Sanya,
                MollyCarpenter,
                CarlosRamirez,
                AnastasiaLuccio,
                Mouse,
                Ra
            };

            // Six records. The order differs from the order of definition: WardensAttack sits
            // third, after the other two expansions, and KickstarterSpecial, the unavailable
            // record, sits between MouseAndVariants and RaCrossover, so code that shows this list
            // has to check Available or Enabled itself.
            PurchaseableProducts = new ProductDefinition[]
            {
                FanFavorites,
                HelpingHands,
                WardensAttack,
                MouseAndVariants,
                KickstarterSpecial,
                RaCrossover
            };

            // Assembled last. Entries are grouped by the segment in their SteamId strings: six
            // apprentice, seven journeyman, five warden and six greycouncil. This follows the
            // grouping of the private fields at the top of the class, not the alphabetical order
            // in which the achievements are built above.
            Achievements = new Achievement[]
            {
                BeginnersMind,
                PulitzerPrize,
                JoinThePack,
                ItsAMiracle,
                OneHonestCop,
                JustTheTwoOfUs,
                YouDontKnowTheThingsIHaveSeen,
                SmilesOfASummerKnight,
                WeShallOvercome,
                ToTheDeath,
                TheGangIsAllHere,
                WellThatWasRandom,
                IWantToBeAlone,
                BloodIsThickerThanWater,
                YouveHadEveryAdvantageInLife,
                Overachiever,
                HowFetching,
                MutualRespect,
                PsychicLink,
                CrossedSwords,
                TheSorcerersApprentice,
                NewFallLineup,
                TheOnlyWayToBeSure,
                YouAreReadyForWhatsToCome
            };
        }
    }
}
