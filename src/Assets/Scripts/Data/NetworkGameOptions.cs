/*
 * Serializable network play settings with their defaults. The remembered server port and the
 * hosted port both start at 5728, hosted games start private, and searches cover two to five
 * players with SearchBook set to BookId.Undefined.
 */
using System;

namespace MIMELIO.Data {

[Serializable]
public class NetworkGameOptions {
  public bool PassiveHost;
  public bool AllowSpectators;
  public bool Spectator;
  public bool LastGameIsSteam;
  public String HostedGameName = String.Empty;
  public String LastServerAddress = String.Empty;
  public int LastServerPort = 5728;
  public String Password = String.Empty;
  public String PlayerName = String.Empty;
  public int HostedGamePort = 5728;
  public bool PrivateGame = true;
  public String SpectatorPassword = String.Empty;
  public int SearchMinPlayers = 2;
  public int SearchMaxPlayers = 5;
  public BookId SearchBook = BookId.Undefined;
}

}
