// Kind of game being set up or played; Solitaire..Online index the setup screen's five game-type tabs.
// Undefined is the name the play screen's save checks give a game played alone, so it is the same value as Solitaire.
namespace MIMELIO.Data {
public enum GameType {
  Solitaire = 0,
  Undefined = Solitaire,
  Hotseat = 1,
  Lan = 2,
  Direct = 3,
  Online = 4,
  SimBot = 5
}
}
