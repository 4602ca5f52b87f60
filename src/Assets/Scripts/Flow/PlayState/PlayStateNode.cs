using MIMELIO.Gameplay;

namespace MIMELIO.Flow
{
    /// <summary>
    /// Coordinates the  game logic play state.
    /// </summary>
    public abstract class PlayStateNode : State<PlayStateNode>
    {
        /// <summary>
        /// Only subclasses can create nodes. EndGame does nothing unless a subclass overrides it.
        /// </summary>
        protected PlayStateNode()
        {
        }

        /// <summary>
        /// Cleans up the currently active state, which is generally a PlayStateNode or ViewStateNode.
        /// </summary>
        public virtual void EndGame()
        {

        }       
    }
}
