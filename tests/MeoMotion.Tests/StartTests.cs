/*
 * Checks that a fresh editor has a 1280-wide back buffer and, after five idle frames and a Ctrl+S
 * with nothing loaded, is still on the start prompts with inputs1 and showGrid set.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class StartTests
    {
        [Fact]
        public void Editor_opens_on_the_start_screen_and_stays_there()
        {
            TestGame game = new TestGame();
            Assert.Equal(1280, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            for (int i = 0; i < 5; i++) { game.Frame(10, 600); }
            // Nothing to save yet: Ctrl+S opens no dialog and leaves the start prompts.
            game.Press(Keys.LeftControl, Keys.S);
            game.Frame(10, 600);

            Assert.Equal(intype.starting_new_project, game.input_action);
            Assert.True(game.inputs1);
            Assert.True(game.showGrid);
        }
    }
}
