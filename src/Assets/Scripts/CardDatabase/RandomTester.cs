/*
 * Tests dice rolls from XXHash, counting minus, blank and plus results for the range -1..1. Each
 * roll hashes a running index, _totalRolls, so rolls with the same seed repeat. In consumer mode,
 * each button press rolls once per result slot and keeps adding to the counts. In dev mode, a
 * press toggles a coroutine that resets the counts, picks a new seed and rolls once per frame, up
 * to _maxRollCount. Both modes share the counters, and seeds come from Environment.TickCount.
 */
namespace MIMELIO.UI
{
	using System;
	using System.Collections;

	using TMPro;

	using UnityEngine;

	public class RandomTester : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _consumerLayout;

		[SerializeField]
		private TextMeshProUGUI _publicMinusCountText;
		[SerializeField]
		private TextMeshProUGUI _publicBlankCountText;
		[SerializeField]
		private TextMeshProUGUI _publicPlusCountText;
		[SerializeField]
		private TextMeshProUGUI _publicTotalRollsText;

		[SerializeField]
		private TextMeshProUGUI[] _lastRollResult;

		[SerializeField]
		private RectTransform _devLayout;

		[SerializeField]
		private TextMeshProUGUI _minusCountText;
		[SerializeField]
		private TextMeshProUGUI _blankCountText;
		[SerializeField]
		private TextMeshProUGUI _plusCountText;
		[SerializeField]
		private TextMeshProUGUI _totalRollsText;
		[SerializeField]
		private TextMeshProUGUI _seedValue;

		private bool _rollsActive;

		private bool _consumerMode;
		public bool ConsumerMode
		{
			get { return _consumerMode; }
			// Setting true picks a new seed; either value swaps which layout is visible.
			set
			{
				_consumerMode = value;

				if (value)
				{
					int seed = Environment.TickCount;
					_hash = new XXHash(seed);
				}

				_devLayout.gameObject.SetActive(!value);
				_consumerLayout.gameObject.SetActive(value);
			}
		}

		private XXHash _hash;
		private int _maxRollCount = 100; // NOTE: Number of rolls in one test run
		private int _totalRolls;
		private int _minusCount;
		private int _blankCount;
		private int _plusCount;

		private void Awake()
		{
			ConsumerMode = true;
			_devLayout.gameObject.SetActive(false);
			_consumerLayout.gameObject.SetActive(true);
		}

		private void OnEnable()
		{
			// Each enable in consumer mode reseeds but keeps the running counts and index.
			if (ConsumerMode)
			{
				int seed = Environment.TickCount;
				_hash = new XXHash(seed);

				_devLayout.gameObject.SetActive(false);
				_consumerLayout.gameObject.SetActive(true);
			}
			else
			{
				_devLayout.gameObject.SetActive(true);
				_consumerLayout.gameObject.SetActive(false);
			}
		}

		public void OnStartStopTesting()
		{
			if (ConsumerMode)
			{
				for (int i = 0; i < _lastRollResult.Length; ++i)
				{
					// The post-increment uses the current index, then advances it. Example: with
					// four slots, the first press hashes indices 0 to 3 and the next press hashes
					// 4 to 7.
					int roll = _hash.Range(-1, 2, _totalRolls++);

					_publicTotalRollsText.text = _totalRolls.ToString();
					_lastRollResult[i].text = DiceChar.LookupRoll(roll).ToString();

					if (roll == -1)
					{
						_minusCount++;
						_publicMinusCountText.text = _minusCount.ToString();
					}
					else if (roll == 0)
					{
						_blankCount++;
						_publicBlankCountText.text = _blankCount.ToString();
					}
					else if (roll == 1)
					{
						_plusCount++;
						_publicPlusCountText.text = _plusCount.ToString();
					}
					else
					{
						// The branches expect only -1, 0 or 1; anything else is logged instead of
						// counted.
						Debug.LogErrorFormat("Invalid roll result {0}", roll);
					}
				}
			}
			else
			{
				// A press during a run sets this false, and the loop stops at its next check.
				_rollsActive = !_rollsActive;

				if (_rollsActive)
				{
					StartCoroutine(DoRolls());
				}
			}
		}

		private IEnumerator DoRolls()
		{
			yield return null;

			// These are the same counters consumer mode uses, so a dev run wipes its totals.
			_totalRolls = 0;
			_minusCount = 0;
			_blankCount = 0;
			_plusCount = 0;

			int seed = Environment.TickCount;
			_hash = new XXHash(seed);
			// The seed is shown so a run can be matched to its seed.
			_seedValue.text = seed.ToString();

			// Example: with _maxRollCount at 100, a run ends after indices 0 to 99, one per frame,
			// unless stopped earlier.
			while (_rollsActive && _totalRolls < _maxRollCount)
			{
				int roll = _hash.Range(-1, 2, _totalRolls++);

				_totalRollsText.text = _totalRolls.ToString();

				if (roll == -1)
				{
					_minusCount++;
					_minusCountText.text = _minusCount.ToString();
				}
				else if (roll == 0)
				{
					_blankCount++;
					_blankCountText.text = _blankCount.ToString();
				}
				else if (roll == 1)
				{
					_plusCount++;
					_plusCountText.text = _plusCount.ToString();
				}
				else
				{
					Debug.LogErrorFormat("Invalid roll result {0}", roll);
				}

				yield return null;
			}

			// Cleared so the next press starts a fresh run.
			_rollsActive = false;
		}
	}
}
