/*
 * Binds the sound options to both AppManager.Instance.Options and AudioManager. The master sound
 * toggle drives everything else. Turning it off zeroes and locks all volume sliders, zeroes the
 * music and effects volumes and mutes AudioManager. The volumes stored in Options stay unchanged,
 * so turning sound back on restores them. _suppressEvents is raised whenever the code itself moves
 * a slider or toggle, so the matching change handler does not write that value back into Options.
 * The ambient-audio cycle button maps its three states onto two Options flags.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using MIMELIO.Core;

    public class OptionsSectionSound : IOptionsSection
    {
        [SerializeField]
        private Toggle _soundToggle;

        [SerializeField]
        private Slider _masterVolumeSlider;

        [SerializeField]
        private Slider _musicVolumeSlider;

        [SerializeField]
        private Slider _ambienceVolumeSlider;

        [SerializeField]
        private Slider _effectsVolumeSlider;

        [SerializeField]
        private CycleButton _ambientAudioCycleButton;
        
        /// <summary>
        /// True while the code sets toggles or sliders; without it, DisableSound setting the master
        /// slider to 0 would store MasterVolume = 0 and lose the saved level.
        /// </summary>
        private bool _suppressEvents;
        private bool _isGameInProgress;

        public override void Setup( bool isGameInProgress )
        {
            _isGameInProgress = isGameInProgress;
            // Covers the toggle and slider writes below, so loading the panel does not change
            // stored options.
            _suppressEvents = true;

            if( AppManager.Instance.Options.SoundOn ) {
                _soundToggle.isOn = true;
                EnableSound();
            } else {
                _soundToggle.isOn = false;
                DisableSound();
            }
            _suppressEvents = false;

            SetupAmbientAudioButtonState();
        }

        public override void Show()
        {
            // Outside a game, opening this section starts shuffled ambient tracks and hiding it
            // stops them; during a game the ambient audio already playing is left alone.
            if( !_isGameInProgress ) {
                AmbientAudioLibrary.Instance.ShuffleTracks();
            }
        }

        public override void Hide()
        {
            if( !_isGameInProgress ) {
                AmbientAudioLibrary.Instance.StopAmbientAudio();
            }
        }

        public override bool HandleBackButton()
        {
            return false;
        }

        private void SetupAmbientAudioButtonState()
        {
            // Index 0 means ambient audio off, 1 means on in order and 2 means on and shuffled;
            // OnAmbientAudioChanged applies the reverse mapping.
            int index = 0;
            if( AppManager.Instance.Options.EnableAmbientAudio ) {
                if( AppManager.Instance.Options.ShuffleAmbientAudio ) {
                    index = 2;
                } else {
                    index = 1;
                }
            }
            _ambientAudioCycleButton.CurrentState = index;
        }

        public void OnSoundToggleChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }
            // The flag is stored before EnableSound runs because EnableMusic and EnableEffects
            // restore their sliders only while SoundOn is true.
            AppManager.Instance.Options.SoundOn = value;

            _suppressEvents = true;
            if( value ) {
                EnableSound();
            } else {
                DisableSound();
            }
            _suppressEvents = false;
        }

        public void OnMasterVolumeChange( float value )
        {
            if( _suppressEvents ) {
                return;
            }
            AppManager.Instance.Options.MasterVolume = value;
            AudioManager.Instance.MasterVolume = value;
        }

        public void OnMusicToggleChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }
            // The music slider follows this flag, but EnableMusic still does nothing while SoundOn
            // is false.
            AppManager.Instance.Options.EnableMusic = value;

            _suppressEvents = true;
            if( value ) {
                EnableMusic();
            } else {
                DisableMusic();
            }
            _suppressEvents = false;
        }

        public void OnMusicVolumeChange( float value )
        {
            if( _suppressEvents ) {
                return;
            }
            AppManager.Instance.Options.MusicVolume = value;
            AudioManager.Instance.MusicVolume = value;
        }

        public void OnAmbienceVolumeChange( float value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.AmbienceVolume = value;
            AudioManager.Instance.AmbienceVolume = value;
        }

        public void OnEffectsToggleChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }
            AppManager.Instance.Options.EnableEffects = value;

            _suppressEvents = true;
            if( value ) {
                EnableEffects();
            } else {
                DisableEffects();
            }
            _suppressEvents = false;
        }

        public void OnEffectsVolumeChange( float value )
        {
            if( _suppressEvents ) {
                return;
            }
            AppManager.Instance.Options.EffectVolume = value;
            AudioManager.Instance.SfxVolume = value;
        }

        public void OnAmbientAudioChanged( int value )
        {
            Debug.LogFormat( "Ambient audio changed to {0} suppressed={1}", value, _suppressEvents);
            if ( _suppressEvents ) {
                return;
            }

            // Any value other than 0 or 1 is treated as shuffled playback.
            if( value == 0 ) {
                AppManager.Instance.Options.EnableAmbientAudio = false;
            } else if (value == 1 ) {
                AppManager.Instance.Options.EnableAmbientAudio = true;
                AppManager.Instance.Options.ShuffleAmbientAudio = false;
            } else {
                AppManager.Instance.Options.EnableAmbientAudio = true;
                AppManager.Instance.Options.ShuffleAmbientAudio = true;
            }
        }

        private void EnableSound()
        {
            // The master volume is only shown on the slider here; AudioManager.MasterVolume is set
            // by OnMasterVolumeChange.
            _masterVolumeSlider.value = AppManager.Instance.Options.MasterVolume;
            _masterVolumeSlider.interactable = true;

            EnableMusic();

            _ambienceVolumeSlider.value = AppManager.Instance.Options.AmbienceVolume;
            _ambienceVolumeSlider.interactable = true;

            EnableEffects();
            AudioManager.Instance.Mute = false;
        }

        private void DisableSound()
        {
            // Only the sliders and AudioManager are zeroed; Options keeps the volumes that
            // EnableSound reads back.
            _masterVolumeSlider.value = 0f;
            _masterVolumeSlider.interactable = false;

            DisableMusic();
            
            _ambienceVolumeSlider.value = 0f;
            _ambienceVolumeSlider.interactable = false;

            DisableEffects();
            AudioManager.Instance.Mute = true;
        }

        private void EnableMusic()
        {
            // Skipped while sound is off, so enabling music in that case leaves its slider at zero
            // and locked.
            if( AppManager.Instance.Options.SoundOn ) {
                _musicVolumeSlider.value = AppManager.Instance.Options.MusicVolume;
                _musicVolumeSlider.interactable = true;
                AudioManager.Instance.MusicVolume = AppManager.Instance.Options.MusicVolume;
            }
        }

        private void DisableMusic()
        {
            _musicVolumeSlider.value = 0f;
            _musicVolumeSlider.interactable = false;
            AudioManager.Instance.MusicVolume = 0f;
        }

        private void EnableEffects()
        {
            if( AppManager.Instance.Options.SoundOn ) {
                _effectsVolumeSlider.value = AppManager.Instance.Options.EffectVolume;
                _effectsVolumeSlider.interactable = true;
                AudioManager.Instance.SfxVolume = AppManager.Instance.Options.EffectVolume;
            }
        }

        private void DisableEffects()
        {
            _effectsVolumeSlider.value = 0f;
            _effectsVolumeSlider.interactable = false;
            AudioManager.Instance.SfxVolume = 0f;
        }
    }
}
