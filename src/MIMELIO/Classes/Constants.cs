/*
 * Shared compile-time constants for player counts, total fate, target grid size and input timing
 * thresholds.
 */
namespace MIMELIO{
    public class Constants{
        public const int AllOtherPlayers = -1;
        public const int DuoCharacterPlayers = 2;
        public const int TotalFate = 13;

        /// <summary>
        /// Two rows by six columns give 12 target slots.
        /// </summary>
        public const int TargetRows = 2;
        public const int TargetColumns = 6;

        public const float HoldInterval = 0.3f;
        public const float ZoomDelay = 0.5f;

        public const float ScrollDelay = 0.2f;
        public const float MinScrollThreshold = 2.5f;

        public const int MaxPlayers = 5;
    }
}
