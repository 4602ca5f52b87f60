/*
 * Describes one tutorial step: which message key to show and where, which UI element to highlight
 * or enable, what trigger ends it, input locking, delay and message arguments. The static
 * factories build the common select, zoom and wait steps.
 */
using UnityEngine;
using System;

namespace MIMELIO.Data
{
    [Serializable]
    public class TutorialStep
    {
        public string MessageKey;
        public TutorialMessagePos MessagePosition;
        public bool ContinueButton;
        public string HighlightElement;
        public string EnableElement;
        public TutorialTrigger Trigger;
        public bool DisableAnyInput;
        public bool EnableAnyInput;
        public StringArg[] SubArgs;
        public float Delay;
        public Color HighlightColor = Color.white;

        /// <summary>
        /// displayMessage sets ContinueButton; MessagePosition, Delay and the input flags keep
        /// their defaults.
        /// </summary>
        public TutorialStep(string key = null, bool displayMessage = false, string highlightElement = null, string enableElement = null, TutorialTrigger triggeredBy = TutorialTrigger.None)
        {
            this.MessageKey = key;
            this.ContinueButton = displayMessage;
            this.HighlightElement = highlightElement;
            this.EnableElement = enableElement;
            Trigger = triggeredBy;
        }

        public static TutorialStep SelectBookCard(string element, float delay = 0)
        {
            // Highlights and enables the same element and waits for a Select trigger.
            var step = new TutorialStep("Select", false, element, element, triggeredBy: TutorialTrigger.Select);
            step.MessagePosition = TutorialMessagePos.Bottom;
            // The argument set next fills the message with the title string found in the BookDeck
            // domain under the element name plus -Title.
            step.Delay = delay;
            // inject the name in
            step.SubArgs = new[]
            {
                    new StringArg(StringDomain.BookDeck, element + "-Title")
                };
            return step;
        }

        public static TutorialStep SelectHandCard(string element, float delay = 0)
        {
            // Same as SelectBookCard, except the title comes from the CharDeck domain and
            // MessagePosition keeps its default.
            var step = new TutorialStep("Select", false, element, element, triggeredBy: TutorialTrigger.Select);
            step.Delay = delay;
            // inject the name in
            step.SubArgs = new[]
            {
                    new StringArg(StringDomain.CharDeck, element + "-Title")
                };
            return step;
        }

        public static TutorialStep ZoomBookCard(string key, string element)
        {
            var step = new TutorialStep(key, false, element, element, triggeredBy: TutorialTrigger.Zoom);
            step.MessagePosition = TutorialMessagePos.Bottom;
            // Sets DisableAnyInput, which the select steps leave off.
            step.DisableAnyInput = true;
            return step;
        }

        public static TutorialStep ZoomHandCard(string key, string element)
        {
            // Like ZoomBookCard, but MessagePosition keeps its default.
            var step = new TutorialStep(key, false, element, element, triggeredBy: TutorialTrigger.Zoom);
            step.DisableAnyInput = true;
            return step;
        }

        public static TutorialStep Wait(float duration)
        {
            // No message key; the ElapsedTime trigger and Delay carry the whole step.
            return new TutorialStep(null, triggeredBy: TutorialTrigger.ElapsedTime) { Delay = duration };
        }
    }

}
