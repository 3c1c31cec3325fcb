/*
 * Holds the settings for one level run: its name, time, level number, and whether it is a saved
 * game or multiplayer. The setters are private and only the constructor assigns them.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using ThesisProject;
#endregion

namespace AllaVel
{
    public class LevelInfo
    {
        #region Properties

        public string Name { get; private set; }

        public bool IsSavedGame { get; private set; }

        public bool IsMultiPlayer { get; private set; }
        
        public double Time { get; private set; }

        public int Level { get; private set; }

        #endregion Properties

        #region Public Members

        /// <summary>
        /// Time is filled from levelTime; no argument is checked, so any values are stored as
        /// given.
        /// </summary>
        public LevelInfo(string name, double levelTime, bool isSavedGame, bool isMultiPlayer, int level)
        {
            Name = name;

            Time = levelTime;

            IsSavedGame = isSavedGame;
            IsMultiPlayer = isMultiPlayer;

            this.Level = level;
        }

        #endregion Public Members
    }
}
