using MIMELIO.Core;
using TMPro;
using UnityEngine;

namespace MIMELIO.UI
{
	/// <summary>
	/// A <c>TextMeshProUGUI</c> wrapper for localization.
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class LocalizedText : MonoBehaviour
	{
		/// <summary>
		/// Specifies a key and domain pair to use in localization substitutions.
		/// </summary>
		public class SubstitutionSpec
		{
			public string key;

			public StringDomain domain;
		}

		/// <summary>
		/// Assign this <c>LocalizedText</c> a new key to use for static localization.
		/// </summary>
		public string Key
		{
			set
			{
				_key = value;
				Localize();
			}
		}

		/// <summary>
		/// Localize the text according to the current key, domain, and substitutions.
		/// </summary>
		public void Localize()
		{
			if (_text == null)
				return;

			// An empty key blanks the text instead of leaving stale content.
			if (!string.IsNullOrEmpty(_key))
			{
				// Before the manager is ready the text is left as is. Start and OnEnable call
				// Localize again later.
				if (!LocalizationManager.Initialized)
					return;

				var current = LocalizationManager.GetString(_domain, _key);

				if (_substitutions != null)
				{
					// _replacements must be at least as long as _substitutions, which the
					// Substitutions setter ensures. Spec i fills placeholder {i}, so "Hit {0} for
					// {1}" needs two specs.
					for (uint i = 0; i < _substitutions.Length; i++)
						_replacements[i] = LocalizationManager.GetString(_substitutions[i].domain, _substitutions[i].key);

					current = string.Format(current, _replacements);
				}

				_text.text = current;
			}
			else
				_text.text = string.Empty;
		}

		/// <summary>
		/// Configure this localized text object with a new domain and key, then run the localizer.
		/// </summary>
		/// <param name="domain">The domain to use.</param>
		/// <param name="key">The key to use.</param>
		/// <param name="substitutions">A set of substitution settings (optional, pass null to leave unchanged).</param>
		public void Set(StringDomain domain, string key, SubstitutionSpec[] substitutions = null)
		{
			_domain = domain;
			_key    = key;
			// The Substitutions setter localizes by itself, so only one branch calls Localize.
			// Passing null keeps the earlier substitutions.
			if (substitutions != null)
				Substitutions = substitutions;
			else
				Localize();
		}

		/// <summary>
		/// Ensure all values are guaranteed valid on load, and save the <c>TextMeshProUGUI</c> reference.
		/// </summary>
		private void Awake()
		{
			_text = GetComponent<TextMeshProUGUI>();

			// An empty key falls back to the text authored on the component, which is then used as
			// the key.
			if (string.IsNullOrEmpty(_key))
				_key = _text.text;
		}

		/// <summary>
		/// Localize the text.
		/// </summary>
		private void Start()
		{
			Localize();
		}

		/// <summary>
		/// Localize the text.
		/// </summary>
		private void OnEnable()
		{
			// Refreshes the text whenever the object is re-enabled.
			if (!string.IsNullOrEmpty(_key))
				Localize();
		}


		/// <summary>
		/// Get the string domain the <c>LocalizedText</c> exists in.
		/// </summary>
		public StringDomain Domain 
		{ 
			get { return _domain; }
			set { _domain = value; Localize(); }
		}


		/// <summary>
		/// Assign localized text substitutions.
		/// </summary>
		public SubstitutionSpec[] Substitutions
		{
			set
			{
				_substitutions = value;
				// The replacement buffer only grows, so extra trailing entries from a longer
				// earlier set can remain.
				if (_replacements == null || _replacements.Length < _substitutions.Length)
					_replacements = new string[_substitutions.Length];
				if (_key != null)
					Localize();
			}
		}


		/// <summary>
		/// The localization string key.
		/// </summary>
		[SerializeField] private string _key;

		/// <summary>
		/// The string domain.
		/// </summary>
		[SerializeField] private StringDomain _domain;

		/// <summary>
		/// Substitution specifications.
		/// </summary>
		[SerializeField] private SubstitutionSpec[] _substitutions;

		/// <summary>
		/// A cached <c>TextMeshProUGUI</c> reference.
		/// </summary>
		private TextMeshProUGUI _text;

		/// <summary>
		/// Cache of replacement strings.
		/// </summary>
		private string[] _replacements;

	}
}
