/*
 * Fills two scroll lists, one of book rows and one of character rows, by cloning template rows and
 * filling in Achievements counts. Character rows are built at once. Book rows need the book card
 * backs, which AssetBundleWrangler loads and hands to InitializeBookBacks. Rows are built on Start
 * and on each later enable, and on disable every clone is destroyed and the book backs are
 * unloaded. The _initializing flag links these steps: a load that finishes after the display was
 * disabled unloads its assets instead of building rows.
 */
using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.Core;
using UnityEngine;
using UnityEngine.UI;

namespace  MIMELIO.UI
{
    public class StatsDisplay : MonoBehaviour
    {
        [SerializeField] private ScrollRect _bookList = null;
        [SerializeField] private BookDeckStats _bookStatsTemplate = null;
        [SerializeField] private ScrollRect _characterList = null;
        [SerializeField] private CharacterStats _characterStatsTemplate = null;

        private BookBackAssets _bookBackAssets = null;
        private bool _bookArtInitialized = false;
        private bool _isStarted = false;
        private bool _initializing = false;

        protected void OnEnable()
        {
            // The first enable comes before Start and is skipped here; Start does the first build.
            if (_isStarted == true)
            {
                Initialize();
            }
        }

        protected void Start()
        {
            _bookArtInitialized = false;
            _isStarted = true;
            Initialize();
        }

        protected void OnDisable()
        {
            for (int i = 0; i < _bookList.content.childCount; ++i)
            {
                var statsRow = _bookList.content.GetChild(i).GetComponent<BookDeckStats>();
                // The template lives in the same content, so it is kept and only the clones are
                // destroyed.
                if (statsRow != _bookStatsTemplate)
                {
                    Destroy(statsRow.gameObject);
                }
            }

            for (int i = 0; i < _characterList.content.childCount; ++i)
            {
                var statsRow = _characterList.content.GetChild(i).GetComponent<CharacterStats>();
                if (statsRow != _characterStatsTemplate)
                {
                    Destroy(statsRow.gameObject);
                }
            }

            // Marks any load still in flight as stale for InitializeBookBacks.
            _initializing = false;

            if (_bookArtInitialized == true)
            {
                _bookBackAssets = null;
                _bookArtInitialized = false;
                AssetBundleWrangler.Instance.UnloadBookBacks();
            }
        }

        protected void OnDestroy()
        {
        }

        private void InitializeBookBacks(BookBackAssets assetList)
        {
            // The display was disabled before the load finished, so the backs are released at once
            // and no rows are built.
            if (_initializing == false)
            {
                _bookBackAssets = null;
                _bookArtInitialized = false;
                AssetBundleWrangler.Instance.UnloadBookBacks();
                return;
            }

            _bookBackAssets = assetList;
            _bookArtInitialized = true;
            SetupBookStats();
        }

        private void SetupBookStats()
        {
            // Returns early until the book backs have arrived.
            if (!_bookArtInitialized)
                return;

            // Each id from 0 through 17 is tried. A row is made only when the id has a deck entry
            // and a card back and the deck is enabled.
            for (int idx = 0; idx < 18; ++idx)
            {
                var bid = (BookId)idx;

                if (idx < StaticData.BookDecks.Length &&
                    idx < _bookBackAssets.CardBacks.Length &&
                    _bookBackAssets.CardBacks[idx] != null &&
                    StaticData.BookDecks[idx] != null &&
                    StaticData.BookDecks[idx].Enabled == true)
                {
                    var instance = Instantiate(_bookStatsTemplate, _bookList.content.transform);
                    instance.gameObject.SetActive(true);
                    instance.BookId = bid;
                    instance.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[idx], StaticData.BookDecks[idx].StringKey + "-Title");
                    var victoryCount = Achievements.Instance.BookVictories(bid);
                    var totalCount = Achievements.Instance.BookTotal(bid);
                    instance.SetCounts(victoryCount, totalCount);
                }
            }
        }

        private void SetupCharacterStats()
        {
            // Same pattern over ids 0 through 12, but without loaded art.
            for (int idx = 0; idx < 13; ++idx)
            {
                var cid = (CharacterId)idx;

                if (idx < StaticData.CharacterDecks.Length &&
                    StaticData.CharacterDecks[idx] != null &&
                    StaticData.CharacterDecks[idx].Enabled == true)
                {
                    var instance = Instantiate(_characterStatsTemplate, _characterList.content.transform);
                    instance.gameObject.SetActive(true);
                    // The clone was just activated, so its OnEnable has run and this setter fills
                    // the portrait and name right away.
                    instance.CharacterId = cid;
                    var victoryCount = Achievements.Instance.CharacterWins(cid);
                    var totalCount = Achievements.Instance.CharacterTotal(cid);
                    instance.SetCounts(victoryCount, totalCount);
                }
            }
        }

        private void Initialize()
        {
            _initializing = true;
            // The callback may come later, and SetupBookStats below builds rows only once the
            // backs are marked as loaded.
            AssetBundleWrangler.Instance.LoadBookBacks(InitializeBookBacks);
            SetupBookStats();
            SetupCharacterStats();
        }

        public void OnToggleBookStats(bool isOn)
        {
            _bookList.gameObject.SetActive(isOn);
        }

        public void OnToggleCharacterStats(bool isOn)
        {
            _characterList.gameObject.SetActive(isOn);
        }
    }
}
