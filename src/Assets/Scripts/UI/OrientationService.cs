/*
 * Polls Input.deviceOrientation every 0.25 s in a coroutine and calls a single subscriber when the
 * orientation changes to a known value. Subscribe replaces any earlier callback and starts
 * polling. The first reading becomes the baseline without a callback. Unknown readings are skipped
 * and do not replace the stored orientation. Unsubscribe and OnDisable clear _running, so the loop
 * exits after its current wait.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using System.Collections;

    public class OrientationService : MonoBehaviour
    {
        private const float CheckInterval = 0.25f;

        private DeviceOrientation _orientation;

        private bool _running = true;

        private event System.Action<DeviceOrientation> _onOrientationChange;

        private void OnEnable()
        {
            StartWatch();
        }

        private IEnumerator CheckOrientation()
        {
            _orientation = Input.deviceOrientation;
            while( _running ) {
                DeviceOrientation newOrientation = Input.deviceOrientation;
                if( newOrientation != _orientation ) {
                    if( newOrientation != DeviceOrientation.Unknown ) {
                        _orientation = newOrientation;
                        _onOrientationChange?.Invoke( _orientation );
                    }
                }

                yield return new WaitForSeconds( CheckInterval );
            }
        }

        private void OnDisable()
        {
            _running = false;
        }

        private void StartWatch()
        {
            if( _onOrientationChange != null ) {
                _running = true;
                StopAllCoroutines();
                // Stopping coroutines first means only one polling loop runs when Subscribe is
                // called again.
                StartCoroutine( CheckOrientation() );
            }
        }

        public void Subscribe( System.Action<DeviceOrientation> callback )
        {
            _onOrientationChange = callback;
            StartWatch();
        }

        public void Unsubscribe()
        {
            _onOrientationChange = null;
            _running = false;
        }
    }
}
