// Kind of game being set up or played; Solitaire..Online index the setup screen's five game-type tabs.
namespace MIMELIO.Data {
public enum GameType {
  Undefined = -1,
  Solitaire = 0,
  Hotseat = 1,
  Lan = 2,
  Direct = 3,
  Online = 4,
  SimBot = 5
}
}
