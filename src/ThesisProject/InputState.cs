using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace ThesisProject
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class InputState
    {
        public GamePadState CurrentGamePadState;
        public GamePadState LastGamePadState;

        public bool GamePadWasConnected;

        public TouchCollection TouchState;
        public readonly List<GestureSample> Gestures = new List<GestureSample>();

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            CurrentGamePadState = new GamePadState();
            LastGamePadState = new GamePadState();

            GamePadWasConnected = false;
        }

        /// <summary>
        /// Must be called once per frame. The previous gamepad state is saved before the new one is
        /// read, so that new presses can be detected.
        /// </summary>
        public void Update()
        {
            LastGamePadState = CurrentGamePadState;

            // Only player one's gamepad is read.
            CurrentGamePadState = GamePad.GetState(PlayerIndex.One);

            // Keep track of whether a gamepad has ever been
            // connected, so we can detect if it is unplugged.
            if (CurrentGamePadState.IsConnected)
            {
                GamePadWasConnected = true;
            }

            #region Touch
            TouchState = TouchPanel.GetState();

            // All queued gestures are moved into this frame's list. Gestures that no one reads
            // this frame are lost on the next Update.
            Gestures.Clear();
            while (TouchPanel.IsGestureAvailable)
            {
                Gestures.Add(TouchPanel.ReadGesture());
            }
            #endregion
        }

        // the buttons are for game pad
        public bool IsButtonPressed(Buttons button)
        {
            return CurrentGamePadState.IsButtonDown(button);
        }

        public bool IsNewButtonPress(Buttons button)
        {
            return (CurrentGamePadState.IsButtonDown(button) &&
                 LastGamePadState.IsButtonUp(button));
        }
    }
}
