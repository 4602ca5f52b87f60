/*
 * Describes a hosted game: id, version, name, book, player capacity and current count, difficulty,
 * table-talk mode and a receive time. It also lists the chosen characters and the network
 * endpoints for reaching the host.
 */
using System;
using System.Collections.Generic;

namespace MIMELIO.Data {
    public class GameHostInformation {
        public string Id;
        public string Version;
        public string Name;
        public BookId Book;
        public int NumberOfPlayers;
        public int CurrentPlayers;
        public Difficulty Difficulty;
        public TableTalkMode TableTalkMode;
        public float receiveTime;
        public List<CharacterId> Characters = new List<CharacterId>();
        public List<Net.ServiceEndpoint> Endpoints = new List<Net.ServiceEndpoint>();
    }
}
