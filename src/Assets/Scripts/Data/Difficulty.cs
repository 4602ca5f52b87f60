// Game difficulty; the setup slider, its string keys and the network advertisement carry it as 0..2.
namespace MIMELIO {
public enum Difficulty {
  Apprentice = 0,
  Wizard = 1,
  Merlin = 2
}
}
