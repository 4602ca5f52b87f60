/*
 * Serializable card and showdown id lists, both starting as empty arrays, not null.
 */
using System;

namespace MIMELIO.Data {
[Serializable]
public class SideJobsOptions {
  public int[] Cards = Array.Empty<int>();
  public int[] Showdowns = Array.Empty<int>();
}
}
