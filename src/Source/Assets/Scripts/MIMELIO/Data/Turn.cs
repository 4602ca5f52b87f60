using System;

namespace MIMELIO.Data
{
    /// <summary>
    /// Struct to record one character of a player that can perform an action.
    /// </summary>
    [Serializable]
    public struct Turn
    {
        /// <summary>
        /// default(Turn) is player 0, character 0, which cannot be told apart from a real first
        /// turn.
        /// </summary>
        public int PlayerIdx;
        public int CharacterIdx;

        public Turn(int playerIdx, int characterIdx)
        {
            this.PlayerIdx = playerIdx;
            this.CharacterIdx = characterIdx;
        }
    }
}
