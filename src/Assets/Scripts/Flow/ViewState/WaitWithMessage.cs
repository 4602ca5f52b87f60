/*
 * Splashes one overlay message on Start and removes it in Cleanup. The constructors fix the text,
 * either raw or built from a localized UI format string.
 */
using MIMELIO.Data;
using MIMELIO.Net;
using MIMELIO.UI;
using MIMELIO.Core;

namespace MIMELIO.Flow.ViewState
{
    public class WaitWithMessage : ViewStateNode
    {
        readonly string _message;

        public WaitWithMessage(string message) : base()
        {
            _message = message;
        }
        
        /// <summary>
        /// Puts the character's localized nickname, found under StringKey plus -Nickname, into {0}
        /// of the UI string for key.
        /// </summary>
        public WaitWithMessage(string key, CharacterId characterId) : base()
        {
            string charKey = StaticData.CharacterDecks[(int)characterId].StringKey;
            string charName = LocalizationManager.GetString(StringDomain.CharDeck, charKey + "-Nickname");
            _message = string.Format(LocalizationManager.GetString(StringDomain.UI, key), charName);
        }
        
        /// <summary>
        /// A call with a single string argument binds to the raw-message constructor, since C#
        /// prefers that over params expansion.
        /// </summary>
        public WaitWithMessage(string key, params string[] args) : base()
        {
            _message = string.Format(LocalizationManager.GetString(StringDomain.UI, key), args);
        }

        public override void Start()
        {
            OverlayManager.Instance.SplashStringMessage(_message);
        }

        override protected void Cleanup() 
        {
            OverlayManager.Instance.UnsplashMessage(null);
        }
    }
}
