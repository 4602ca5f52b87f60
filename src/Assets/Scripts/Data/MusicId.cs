// Music tracks of MusicLibrary; shuffling picks (MusicId)Random.Range(0, 1), so track 0 must exist.
namespace MIMELIO.Data {
public enum MusicId {
  MainTheme = 0
}
}
