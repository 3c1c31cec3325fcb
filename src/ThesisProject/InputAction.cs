using Microsoft.Xna.Framework.Input;

namespace ThesisProject
{
    /// <summary>
    /// Defines a logical input action, which could be decoded by
    /// several different physical buttons.
    /// </summary>
    public class InputAction
    {
        readonly Buttons[] buttons;
        readonly bool newPressOnly;

        // constructors start ****************************
        public InputAction(Buttons[] buttons, bool newPressOnly)
        {
            // The array is copied so that later changes by the caller have no effect. A null array
            // gives an action that never fires.
            this.buttons = buttons != null ? buttons.Clone() as Buttons[] : new Buttons[0];
            this.newPressOnly = newPressOnly;
        }
        // constructors end ******************************

        /// <summary>
        /// Evaluates the current input state and returns true
        /// if this action has been triggered.
        /// </summary>
        public bool Evaluate(InputState state)
        {
            ButtonPress isButtonPressed;

            // newPressOnly fires only on the frame when a button goes from up to down, so holding
            // it does not trigger again.
            if (newPressOnly)
            {
                isButtonPressed = state.IsNewButtonPress;
            }
            else
            {
                isButtonPressed = state.IsButtonPressed;
            }

            // The first pressed button in the list is enough for the action to fire.
            foreach (Buttons button in buttons)
            {
                if (isButtonPressed(button))
                    return true;
            }

            return false;
        }

        delegate bool ButtonPress(Buttons button);
    }
}
