using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Keyboard and mouse questions asked of Game1's current and last-frame states. Game1
    /// samples kb and ms in Update and keeps old_kb and old_ms at the end of Draw, so a press is
    /// seen in exactly one frame.
    /// </summary>
    public class Input
    {
        private Game1 game;

        public Input(Game1 game)
        {
            this.game = game;
        }

        public bool KeyPressed(Keys key)
        {
            return game.kb.IsKeyDown(key) && game.old_kb.IsKeyUp(key);
        }

        public bool KeyDown(Keys key)
        {
            return game.kb.IsKeyDown(key);
        }

        public bool ControlDown()
        {
            return game.kb.IsKeyDown(Keys.LeftControl) || game.kb.IsKeyDown(Keys.RightControl);
        }

        public bool ShiftDown()
        {
            return game.kb.IsKeyDown(Keys.LeftShift) || game.kb.IsKeyDown(Keys.RightShift);
        }

        public bool AltDown()
        {
            return game.kb.IsKeyDown(Keys.LeftAlt) || game.kb.IsKeyDown(Keys.RightAlt);
        }

        public bool LeftMouseClick()
        {
            return game.ms.LeftButton == ButtonState.Pressed && game.old_ms.LeftButton == ButtonState.Released;
        }

        public bool RightMouseClick()
        {
            return game.ms.RightButton == ButtonState.Pressed && game.old_ms.RightButton == ButtonState.Released;
        }

        public bool MiddleMouseClick()
        {
            return game.ms.MiddleButton == ButtonState.Pressed && game.old_ms.MiddleButton == ButtonState.Released;
        }

        public bool LeftMouseDown()
        {
            return game.ms.LeftButton == ButtonState.Pressed;
        }

        public bool RightMouseDown()
        {
            return game.ms.RightButton == ButtonState.Pressed;
        }

        // Backspace counts as Delete because laptop keyboards often lack a Delete key.
        public bool Delete()
        {
            return KeyPressed(Keys.Delete) || KeyPressed(Keys.Back);
        }
    }
}
