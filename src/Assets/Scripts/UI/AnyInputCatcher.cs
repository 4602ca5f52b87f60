using UnityEngine;
using UnityEngine.Events;

namespace MIMELIO.UI
{
    // Singleton that watches for any user input, in order to dismiss screens that have such an affordance
	public class AnyInputCatcher : MonoBehaviour
    {
        [System.Serializable]
        // UnityEvent type to hold a function that is called by the system
        public class AnyInputEvent : UnityEvent { }

        // Reference to the script instance 
        public static AnyInputCatcher Instance { get; private set; }
        // An event object to be triggered if there is any input detected in the scene
        private AnyInputEvent _onInput = new AnyInputEvent();
        // Digit to block this class from reacting to inputs
        private int _hold = 0;
        // Number of listeners added at runtime
        private int _listenerCount = 0;

        /// <summary>
        /// Instance points at whichever object woke last.
        /// </summary>
        void Awake()
        {
            Instance = this;
            // This script cannot run like a normal component. Disable it so it doesn't run
            // any Update() methods.
            this.enabled = false;
        }

        void OnDestroy()
        {
            // Remove all other objects listening to this script
            _onInput.RemoveAllListeners();
            _listenerCount = 0;
            // Clear the static variable, so it doesn't interfere with other instances of this
            // game object
            Instance = null;
        }

        // Function to listen for an input
        void Update()
        {
            // Check for any keyboard input if we are allowing this functionality
            if (Input.anyKeyDown && _hold == 0)
            {
                // Tell all listeners any input has been detected
                _onInput.Invoke();
            }
        }

        // To register a script that wishes to listen for any user input, it must pass its callback/hook
        public void RegisterListener(UnityAction call)
        {
            Debug.Log("Registering listener for " + nameof(AnyInputCatcher) + '.');
            Debug.Log("> ENABLED: " + this.enabled);
            // Add a new callback to the event object that will trigger a return whenever there is an input
            _onInput.AddListener(call);
            // The count, not the event, decides when to disable. Each RegisterListener needs
            // exactly one UnregisterListener, or the component stays enabled or disables too
            // early.
            _listenerCount += 1;
            // Make sure this component is enabled so it can watch for user input
            if(this.enabled == false) { Debug.Log("Enabling " + nameof(AnyInputCatcher)); this.enabled = true; }
            Debug.Log("< ENABLED: " + this.enabled);
        }

        public void UnregisterListener(UnityAction call)
        {
            Debug.Log("Unregistering listener for " + nameof(AnyInputCatcher) + '.');
            Debug.Log("> ENABLED: " + this.enabled);
            _onInput.RemoveListener(call);
            // The count is clamped at zero, so extra unregisters cannot make it negative. An
            // unregister at zero still disables the component.
            if (_listenerCount > 0)
                _listenerCount -= 1;
            // If there are no other listeners for this event, disable processing input
            if (_listenerCount == 0)
            {
                Debug.Log("Disabling " + nameof(AnyInputCatcher));
                this.enabled = false;
            }
            Debug.Log("< ENABLED: " + this.enabled);
        }

        // Pass requests to disable any-input catching to this object. Any other script may call this
        // function to stop the system in this script from processing user input. The responding
        // scripts are likely to call that function to prevent certain logic from execution until
        // another event has finished, e.g., prevent any input catching while a dialog is being
        // displayed.
        public void RequestHold()
        {
            // Holds nest: two RequestHold calls need two ReleaseHold calls before input is
            // reported again. Key presses made while held are dropped, not queued.
            _hold += 1;
            Debug.Log("AnyInputCatcher Hold is now " + _hold);
        }

        // The script requesting the "hold" will be releasing it in another function
        public void ReleaseHold()
        {
            _hold -= 1;
            // Surplus releases clamp to zero instead of leaving a debt that later holds would
            // cancel out.
            if (_hold < 0)
                _hold = 0;
            Debug.Log("AnyInputCatcher Hold is now " + _hold);
        }
    }
}
