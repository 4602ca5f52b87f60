/*
 * Serializable description of an ambient audio track: resource, id, book and loop-in and loop-out
 * times.
 */
using System;

using UnityEngine.Serialization;

namespace MIMELIO.Data {
    [Serializable]
    public class AmbientTrackSpec {
        public string audioResource = string.Empty;
        public AmbientAudioId id;
        public BookId book;
        public float loopInTime;
        public float loopOutTime;
    }
}
