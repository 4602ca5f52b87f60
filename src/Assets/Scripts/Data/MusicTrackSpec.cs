/*
 * Serializable description of one music track: id, audio resource and loop times.
 */
using System;

namespace MIMELIO.Data {

[Serializable]
public class MusicTrackSpec {
  public MusicId id;
  public String audioResource = String.Empty;
  public float loopInTime;
  public float loopOutTime;
}

}
