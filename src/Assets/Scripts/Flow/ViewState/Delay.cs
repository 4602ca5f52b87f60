/*
 * Waits the given number of seconds using a LeanTween delayed call, then ends.
 */
using MIMELIO.Core;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class Delay : ViewStateNode
    {
        private readonly float _time;
        
        public Delay(float time)
        {
            _time = time;
        }
        
        public override void Start()
        {
            LeanTween.delayedCall(_time, End);
        }
    }
}
