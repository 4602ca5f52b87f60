// Whether a showdown roll can be made against a target (Showdown.DetermineRollableStatus).
namespace MIMELIO.Data {
public enum RollableStatus {
  Rollable,
  NoRolls,
  NoHits,
  Impossible,
  Failed,
  Blocked
}
}
