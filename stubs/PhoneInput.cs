// Stand-in for the phone's touch screen and Back key on MonoGame DesktopGL. The left mouse button
// is one finger: press, move while held and release become touch events in MonoGame's TouchPanel,
// whose own gesture engine makes the gestures. Escape is the Back key: a virtual SDL game
// controller presses its Back button, which MonoGame reads as GamePad Buttons.Back.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace AllaVel
{
    public class PhoneInput : GameComponent
    {
        private const string SdlLibrary = "libSDL2-2.0.so.0";
        private const int GameControllerJoystickType = 1;
        private const int BackButton = 4;
        private const int TouchId = 1;

        /// <summary>
        /// MonoGame keeps the method that takes touch events internal.
        /// </summary>
        private static readonly MethodInfo AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        private IntPtr controller;
        private bool wasPressed;

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);

        [DllImport(SdlLibrary)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(SdlLibrary)]
        private static extern uint SDL_GetMouseState(out int x, out int y);

        /// <summary>
        /// Runs before the screens, so they read this frame's input.
        /// </summary>
        public PhoneInput(Game game)
            : base(game)
        {
            UpdateOrder = -1;
        }

        public override void Initialize()
        {
            controller = SDL_JoystickOpen(SDL_JoystickAttachVirtual(GameControllerJoystickType, 6, 15, 0));
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            SDL_JoystickSetVirtualButton(controller, BackButton, (byte)(Keyboard.GetState().IsKeyDown(Keys.Escape) ? 1 : 0));

            // SDL gives the live position while the button is held.
            int x, y;
            uint buttons = SDL_GetMouseState(out x, out y);
            bool isPressed = Game.IsActive && (buttons & 1) != 0;
            if (isPressed || wasPressed)
            {
                TouchLocationState state = !wasPressed ? TouchLocationState.Pressed :
                    isPressed ? TouchLocationState.Moved : TouchLocationState.Released;
                AddTouchEvent.Invoke(null, new object[] { TouchId, state, new Vector2(x, y) });
            }
            wasPressed = isPressed;

            base.Update(gameTime);
        }
    }
}
