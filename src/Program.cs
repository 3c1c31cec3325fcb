using System;

namespace AllaVel
{
    /// <summary>
    /// The desktop start: the game, with the stand-in for the phone's touch screen and Back key.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (AllaVelGame game = new AllaVelGame())
            {
                game.Components.Add(new PhoneInput(game));
                game.Run();
            }
        }
    }
}
