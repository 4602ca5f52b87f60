/*
 * Tracks whether the game is fullscreen and which resolution to use in each mode. Start records
 * the current mode and a fullscreen resolution, and derives the windowed one from it. Update
 * compares Screen.fullScreen with the recorded mode every frame; on a difference it applies the
 * stored resolution for the new mode and raises FullscreenToggled. SetFullscreen stores a
 * resolution and either applies it directly or flips Screen.fullScreen, leaving the switch to
 * Update.
 */
using System;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Core
{
    public class ScreenSizeHelper : MonoBehaviour
    {
        // -------------------------------------------------------------------------
        #region Singleton implementation

        public static ScreenSizeHelper Instance { get; private set; }

        /// <summary>
        /// A second instance destroys the earlier instance's whole GameObject, so the newest one
        /// wins.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Multiple instances of ScreenSizeHelper!");
                var oldInstance = Instance;
                Instance = null;
                UnityEngine.Object.DestroyObject(oldInstance.gameObject);
            }

            Instance = this;
        }

        private bool _isFullscreen;
        private Resolution  _fullscreenResolution;
        private Resolution _windowedResolution;

        void Start()
        {
            //Get current screen mode
            _isFullscreen = Screen.fullScreen;

            if(_isFullscreen)
            {
                _fullscreenResolution = Screen.currentResolution;
            }
            else
            {
                if(Screen.resolutions.Length > 0)
                {
                    Resolution highestResolution = Screen.resolutions[0];
                    for (int i = 0; i < Screen.resolutions.Length; i++)
                    {
                        var res = Screen.resolutions[i];
                        // A mode replaces the best only if both width and height are larger, so
                        // 2560x1080 does not replace 1920x1080.
                        if (res.width > highestResolution.width && res.height > highestResolution.height)
                        {
                            highestResolution = res;
                        }
                    }

                    _fullscreenResolution = highestResolution;
                }
            }

            // 95 percent of the fullscreen size, truncated: 1920x1080 gives 1824x1026.
            _windowedResolution = new Resolution
            {
                width = (int)(_fullscreenResolution.width * 0.95f),
                height = (int)(_fullscreenResolution.height * 0.95f),
                refreshRate = _fullscreenResolution.refreshRate
            };
        }
        #endregion

        /// <summary>
        /// Invoked by Update with the new Screen.fullScreen value after it handles a mode change.
        /// </summary>
        public Action<bool> FullscreenToggled;


        void Update()
        {
            if (Screen.fullScreen != _isFullscreen)
            {
                if (_isFullscreen)
                {
                    SwitchToWindowedMode();
                }
                else
                {
                    SwitchToFullScreen();
                    SetFullscreen(true, _fullscreenResolution);
                }

                FullscreenToggled?.Invoke(Screen.fullScreen);
            }
        }

        private void SwitchToWindowedMode()
        {
            if(_isFullscreen)
            {
                // Updating _isFullscreen before the resize keeps Update from treating the same
                // change as new again.
                _isFullscreen = false;
                Screen.SetResolution(_windowedResolution.width, _windowedResolution.height, false);
            }
        }

        private void SwitchToFullScreen()
        {
            if(!_isFullscreen)
            {
                _isFullscreen = true;
                Screen.SetResolution(_fullscreenResolution.width, _fullscreenResolution.height, true, _fullscreenResolution.refreshRate);
            }
        }

        public void SetFullscreen(bool fullscreen, Resolution resolution)
        {
            if(fullscreen)
            {
                _fullscreenResolution = resolution;
                if(!_isFullscreen)
                {
                    // Flipping Screen.fullScreen leaves the resolution change to Update, which
                    // notices the mismatch and switches with the stored resolution.
                    Screen.fullScreen = true;
                }
                else
                {
                    Screen.SetResolution(resolution.width, resolution.height, true, resolution.refreshRate);
                }
            }
            else
            {
                _windowedResolution = resolution;
                if(_isFullscreen)
                {
                    Screen.fullScreen = false;
                }
                else
                {
                    Screen.SetResolution(resolution.width, resolution.height, false);
                }
            }
        }

        /// <summary>
        /// Applies the size in the current mode without storing it, so a later mode switch uses the
        /// stored resolution again.
        /// </summary>
        public void SetResolution(int width, int height, int refreshRate)
        {
            if(_isFullscreen)
            {
                Screen.SetResolution(width, height, true, refreshRate);
            }
            else
            {
                Screen.SetResolution(width, height, false);
            }
        }
    }
}
