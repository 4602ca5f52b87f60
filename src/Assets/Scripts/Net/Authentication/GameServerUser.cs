/*
 * Serializable record of a user's id and name, both held as strings.
 */
using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class GameServerUser
    {
        public string id;
        public string name;
    }
}
