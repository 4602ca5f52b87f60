/*
 * Loads Unity asset bundles from the streaming-assets folder and keeps one ScriptableObject asset
 * list per character deck, per book deck, and for each of the two card-back sets, shared among
 * callers through reference counts. A load call answers at once from the cache, or joins a load
 * already in flight by polling each frame, or starts a coroutine that opens the bundle, reads its
 * "AssetList" asset and stores it. The ref-count entry is created before the coroutine starts, and
 * that is how an in-flight load is recognised. Each load should be paired with one unload of the
 * same key; the last unload drops the cached list and unloads the bundle together with its loaded
 * assets.
 */
using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.Fate;
using MIMELIO.UI.Pack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MIMELIO.Core
{
    public class AssetBundleWrangler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no duplicate check, so the last instance to wake is the one exposed
        /// here.
        /// </summary>
        public static AssetBundleWrangler Instance { get; private set; }

        // --------------------------------------------------------------------------------

        public BookBackAssets BookBackAssets { get; private set; }
        /// <summary>
        /// Null means the back set has not finished loading; the back loaders test this to tell a
        /// finished load from one still in progress.
        /// </summary>
        public CharacterBackAssets CharacterBackAssets { get; private set; }

        /// <summary>
        /// Counts callers holding each back set. A count above zero while the matching asset
        /// property is still null means a load is in flight.
        /// </summary>
        private int _bookBackAssetRefCount = 0;
        private int _characterBackAssetRefCount = 0;

        // --------------------------------------------------------------------------------

        public readonly Dictionary<CharacterId, CharacterDeckAssets> CharacterAssets = new Dictionary<CharacterId, CharacterDeckAssets>();
        /// <summary>
        /// Finished asset lists keyed by id. An id with a ref-count entry but no entry here is
        /// still loading.
        /// </summary>
        public readonly Dictionary<BookId, BookDeckAssets> BookAssets = new Dictionary<BookId, BookDeckAssets>();
        /// <summary>
        /// Number of callers holding each deck. The entry is added when the first load starts,
        /// before the bundle is open.
        /// </summary>
        private Dictionary<CharacterId, int> _characterAssetRefCount = new Dictionary<CharacterId, int>();
        private Dictionary<BookId, int> _bookAssetRefCount = new Dictionary<BookId, int>();
        /// <summary>
        /// Open bundles keyed by the name passed to LoadBundleAsync. For decks that is the
        /// static-data bundle path; for backs it is BookBacksName or CharacterBacksName. Each
        /// unload looks its bundle up by that same key.
        /// </summary>
        private Dictionary<string, AssetBundle> _loadedAssetBundles = new Dictionary<string, AssetBundle>();

        // --------------------------------------------------------------------------------

        private static readonly string CharacterPath = "/character-decks/";
        /// <summary>
        /// Folder segments placed between the AssetBundles root and the bundle name. The back names
        /// carry their own leading slash and are used with an empty folder.
        /// </summary>
        private static readonly string BookPath = "/book-decks/";
        private static readonly string BookBacksName = "/book-backs";
        private static readonly string CharacterBacksName = "/character-backs";

        // --------------------------------------------------------------------------------

        private void Awake()
        {
            Instance = this;
        }

        // --------------------------------------------------------------------------------

        public void BatchLoad(List<CharacterId> characterIds, List<BookId> bookIds, Action callback)
        {
            // Counts completions across both lists and calls callback once, when the last one
            // arrives. For example, two characters and one book give totalBundles = 3, and the
            // callback runs on the third completion. Cached decks complete synchronously inside
            // the loop, so the counter can advance before the loop ends. With both lists empty the
            // total is 0 and the callback is never called.
            var totalBundles = characterIds.Count + bookIds.Count;
            var loadedBundles = 0;

            for (var i = 0; i < characterIds.Count; i++)
                LoadCharacterDeck(characterIds[i], (CharacterDeckAssets) =>
                {
                    loadedBundles++;
                    if (loadedBundles == totalBundles)
                        callback();
                });

            for (var i = 0; i < bookIds.Count; i++)
                LoadBookDeck(bookIds[i], (BookDeckAssets) =>
                {
                    loadedBundles++;
                    if (loadedBundles == totalBundles)
                        callback();
                });
        }

        /// <summary>
        /// Releases one reference per listed id, mirroring BatchLoad. Ids that were never loaded
        /// are ignored by the unload methods.
        /// </summary>
        public void BatchUnload(List<CharacterId> characterIds, List<BookId> bookIds)
        {
            for (var i = 0; i < characterIds.Count; i++)
            {
                UnloadCharacterDeck(characterIds[i]);
            }

            for (var i = 0; i < bookIds.Count; i++)
            {
                UnloadBookDeck(bookIds[i]);
            }
        }

        public void LoadCharacterDeck(CharacterId characterId, Action<CharacterDeckAssets> callback)
        {
            // Already loaded: take a reference and answer synchronously.
            if (CharacterAssets.ContainsKey(characterId))
            {
                _characterAssetRefCount[characterId]++;
                callback(CharacterAssets[characterId]);
                return;
            }

            // A ref-count entry without assets means an earlier call started the load. Take a
            // reference and poll until that coroutine stores the list.
            if (_characterAssetRefCount.ContainsKey(characterId))
            {
                _characterAssetRefCount[characterId]++;
                StartCoroutine(WaitForAssets<CharacterDeckAssets>(() => CharacterAssets.ContainsKey(characterId) ? CharacterAssets[characterId] : null, callback));
                return;
            }

            Debug.Log("Loading Character Deck: " + characterId);
            // Registered before the coroutine starts, so calls arriving during the load take the
            // waiting branch instead of opening the bundle a second time.
            _characterAssetRefCount.Add(characterId, 1);

            // The enum value indexes StaticData.CharacterDecks. That entry's AssetBundle is both
            // the file name and the key in _loadedAssetBundles.
            var bundlePath = StaticData.CharacterDecks[(int)characterId].AssetBundle;
            StartCoroutine(LoadBundleAsync<CharacterDeckAssets>(bundlePath, CharacterPath, (assetList) =>
            {
                // Runs before callback inside LoadBundleAsync, so waiters see the list on their
                // next poll.
                CharacterAssets[characterId] = assetList;
            }, callback));
        }

        public void LoadBookDeck(BookId bookId, Action<BookDeckAssets> callback)
        {
            if (BookAssets.ContainsKey(bookId))
            {
                _bookAssetRefCount[bookId]++;
                callback(BookAssets[bookId]);
                return;
            }

            // Same three-way choice as LoadCharacterDeck: cached, in flight, or first load.
            if (_bookAssetRefCount.ContainsKey(bookId))
            {
                _bookAssetRefCount[bookId]++;
                StartCoroutine(WaitForAssets<BookDeckAssets>(() => BookAssets.ContainsKey(bookId) ? BookAssets[bookId] : null, callback));
                return;
            }

            Debug.Log("Loading Book Deck: " + bookId);

            var bundlePath = StaticData.BookDecks[(int)bookId].AssetBundle;
            _bookAssetRefCount.Add(bookId, 1);
            StartCoroutine(LoadBundleAsync<BookDeckAssets>(bundlePath, BookPath, (assetList) =>
            {
                BookAssets[bookId] = assetList;
            }, callback));
        }

        public void LoadBookBacks(Action<BookBackAssets> callback)
        {
            if (BookBackAssets != null)
            {
                _bookBackAssetRefCount++;
                callback(BookBackAssets);
                return;
            }

            // The backs have no key, so the counter alone marks a load in progress. A count above
            // zero with a null asset means the first caller's coroutine has not stored the asset
            // yet.
            if (_bookBackAssetRefCount > 0)
            {
                _bookBackAssetRefCount++;
                StartCoroutine(WaitForAssets<BookBackAssets>(() => BookBackAssets, callback));
                return;
            }

            Debug.Log("Loading Book Backs");

            _bookBackAssetRefCount = 1;
            StartCoroutine(LoadBundleAsync<BookBackAssets>(BookBacksName, string.Empty, (assetList) =>
            {
                BookBackAssets = assetList;
            }, callback));
        }

        public void LoadCharacterBacks(Action<CharacterBackAssets> callback)
        {
            if (CharacterBackAssets != null)
            {
                _characterBackAssetRefCount++;
                callback(CharacterBackAssets);
                return;
            }

            if (_characterBackAssetRefCount > 0)
            {
                _characterBackAssetRefCount++;
                StartCoroutine(WaitForAssets<CharacterBackAssets>(() => CharacterBackAssets, callback));
                return;
            }

            Debug.Log("Loading Character Backs");

            _characterBackAssetRefCount = 1;
            StartCoroutine(LoadBundleAsync<CharacterBackAssets>(CharacterBacksName, string.Empty, (assetLIst) =>
            {
                CharacterBackAssets = assetLIst;

            }, callback));
        }

        /// <summary>
        /// Unknown ids are ignored. At one reference, the cached list and the count entry are
        /// dropped and the bundle is unloaded with true, which also destroys the assets loaded from
        /// it, so earlier references to the list stop working. At more than one reference, the
        /// count just goes down by one.
        /// </summary>
        public void UnloadCharacterDeck(CharacterId characterId)
        {
            if (!_characterAssetRefCount.ContainsKey(characterId))
                return;
            if (_characterAssetRefCount[characterId] <= 1)
            {
                Debug.Log("Unloading Character Deck: " + characterId);
                CharacterAssets.Remove(characterId);
                _characterAssetRefCount.Remove(characterId);

                var bundlePath = StaticData.CharacterDecks[(int)characterId].AssetBundle;
                var assetBundle = _loadedAssetBundles[bundlePath];
                _loadedAssetBundles.Remove(bundlePath);

                assetBundle.Unload(true);
            }
            else
            {
                _characterAssetRefCount[characterId]--;
            }
        }

        /// <summary>
        /// Same release rule as UnloadCharacterDeck, applied to book decks.
        /// </summary>
        public void UnloadBookDeck(BookId bookId)
        {
            if (!_bookAssetRefCount.ContainsKey(bookId))
                return;
            if (_bookAssetRefCount[bookId] <= 1)
            {
                Debug.Log("Unloading Book Deck: " + bookId);
                BookAssets.Remove(bookId);
                _bookAssetRefCount.Remove(bookId);

                var bundlePath = StaticData.BookDecks[(int)bookId].AssetBundle;
                var assetBundle = _loadedAssetBundles[bundlePath];
                _loadedAssetBundles.Remove(bundlePath);

                assetBundle.Unload(true);
            }
            else
            {
                _bookAssetRefCount[bookId]--;
            }
        }

        /// <summary>
        /// There is no key to check here, so a call at count zero or one takes the unload branch
        /// and resets the counter to zero.
        /// </summary>
        public void UnloadBookBacks()
        {
            if (_bookBackAssetRefCount <= 1)
            {
                Debug.Log("Unloading Book Backs");
                BookBackAssets = null;
                _bookBackAssetRefCount = 0;

                var assetBundle = _loadedAssetBundles[BookBacksName];
                _loadedAssetBundles.Remove(BookBacksName);

                assetBundle.Unload(true);
            }
            else
            {
                _bookBackAssetRefCount--;
            }
        }

        public void UnloadCharacterBacks()
        {
            if (_characterBackAssetRefCount <= 1)
            {
                Debug.Log("Unloading Character Backs");
                CharacterBackAssets = null;
                _characterBackAssetRefCount = 0;

                var assetBundle = _loadedAssetBundles[CharacterBacksName];
                _loadedAssetBundles.Remove(CharacterBacksName);

                assetBundle.Unload(true);
            }
            else
            {
                _characterBackAssetRefCount--;
            }
        }

        // --------------------------------------------------------------------------------

        private IEnumerator WaitForAssets<T>(Func<T> get, Action<T> callback) where T : ScriptableObject
        {
            // Yields one frame at a time until the getter returns the stored asset, then hands
            // that asset to callback. If the load never stores anything, this keeps polling.
            while (get() == null)
                yield return null;

            if (callback != null)
                callback(get());
        }

        private IEnumerator LoadBundleAsync<T>(string name, string path, Action<T> store, Action<T> callback) where T : ScriptableObject
        {
            // Builds the path <streamingAssetsPath>/AssetBundles + path + name. For example, a
            // deck resolves to .../AssetBundles/character-decks/<bundle>, and the book backs
            // resolve to .../AssetBundles/book-backs.
            var rootPath = Path.Combine(Application.streamingAssetsPath, "AssetBundles").ToString();
            var bundleRequest = AssetBundle.LoadFromFileAsync(rootPath + path + name);
            yield return bundleRequest;

            var bundle = bundleRequest.assetBundle;
            // If the file is missing or unreadable, the error is logged and the coroutine ends
            // without calling store or callback.
            if (bundle == null)
            {
                Debug.LogError("Failed to load AssetBundle at " + rootPath + path + name + "!");
                yield break;
            }
            // Recorded before the asset is read, so the matching unload can find the bundle by
            // name.
            _loadedAssetBundles[name] = bundle;


            // Each bundle is expected to hold its list under the asset name "AssetList". The
            // result is cast with as, so a wrong type yields null.
            var assetRequest = bundle.LoadAssetAsync<T>("AssetList");
            yield return assetRequest;

            var assetList = assetRequest.asset as T;
            // store runs first, so the cache is filled before the caller's callback sees the list.
            if (store != null)
                store(assetList);

            if (callback != null)
                callback(assetList);
        }
    }
}
