// How much players may tell each other; the setup dropdown and the network advertisement carry it as an int.
namespace MIMELIO {
public enum TableTalkMode {
  None = 0,
  Normal = 1,
  OpenHands = 2,
  AllPlayersCanTalkUntimed = 3
}
}
