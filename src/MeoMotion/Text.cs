using System;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    // Screen text, click-text and a typed line, drawn through the QuadBatch so it keeps its
    // place among the quads. Color, Size and dark_border are shared state: callers set them
    // before a line and they stay set.
    public class Text
    {
        // Size is a scale of this pixel height; 0.76 gives about 24 px.
        const int BASE_PX = 32;
        // The font of batch.font, for batch.DrawString; small enough for part labels.
        const int BATCH_PX = 16;

        public Color Color = Color.White;
        public float Size = 0.76f;
        public bool dark_border;
        public bool center_input;
        // Set while the mouse is over a click-text (and by reset_clicks); the game's next Update
        // reads and clears it, so a click on a click-text is not also taken by the editing modes.
        public bool was_over_click_text;

        QuadBatch batch;
        Input inp;
        FontSystem font_system;
        int screen_width, screen_height;

        Color saved_color;
        float saved_size;
        bool saved_dark_border;

        public Text(QuadBatch batch, Input inp, FontSystem font_system, int screen_width, int screen_height)
        {
            this.batch = batch;
            this.inp = inp;
            this.font_system = font_system;
            this.screen_width = screen_width;
            this.screen_height = screen_height;
            if (batch.font == null)
                batch.font = font_system.GetFont(BATCH_PX);
        }

        public void SaveStates()
        {
            saved_color = Color;
            saved_size = Size;
            saved_dark_border = dark_border;
        }

        public void RestoreStates()
        {
            Color = saved_color;
            Size = saved_size;
            dark_border = saved_dark_border;
        }

        // Rasterised at the drawn size rather than scaled, so glyphs stay sharp whatever sampler
        // the batch was begun with. The font system keeps one font per pixel size.
        SpriteFontBase Font()
        {
            int px = (int)Math.Round(BASE_PX * Size);
            if (px < 4)
                px = 4;
            return font_system.GetFont(px);
        }

        Vector2 Measure(SpriteFontBase font, string s)
        {
            // The line height, not the ink, so that boxes of different strings line up.
            return new Vector2(font.MeasureString(s).X, font.LineHeight);
        }

        void Draw(SpriteFontBase font, int x, int y, string s, Color color, bool border)
        {
            if (border == true)
            {
                Color dark = new Color(0, 0, 0, (int)color.A);
                int dy = -1;
                do
                {
                    int dx = -1;
                    do
                    {
                        if (dx != 0 || dy != 0)
                            batch.DrawString(font, s, new Vector2(x + dx, y + dy), dark);
                        dx++;
                    } while (dx <= 1);
                    dy++;
                } while (dy <= 1);
            }
            batch.DrawString(font, s, new Vector2(x, y), color);
        }

        // Top-left of the text centred on (x, y) from the screen centre.
        Point CenteredCorner(SpriteFontBase font, int x, int y, string s)
        {
            Vector2 size = Measure(font, s);
            return new Point(screen_width / 2 + x - (int)(size.X / 2), screen_height / 2 + y - (int)(size.Y / 2));
        }

        public void DrawText(int x, int y, string s)
        {
            Draw(Font(), x, y, s, Color, dark_border);
        }

        public void DrawCenteredText(int x, int y, string s)
        {
            SpriteFontBase font = Font();
            Point p = CenteredCorner(font, x, y, s);
            Draw(font, p.X, p.Y, s, Color, dark_border);
        }

        public bool DrawClickText(int x, int y, string s, int mx, int my, bool click)
        {
            return ClickText(Font(), x, y, s, mx, my, click);
        }

        public bool DrawClickTextCentered(int x, int y, string s, int mx, int my, bool click)
        {
            SpriteFontBase font = Font();
            Point p = CenteredCorner(font, x, y, s);
            return ClickText(font, p.X, p.Y, s, mx, my, click);
        }

        bool ClickText(SpriteFontBase font, int x, int y, string s, int mx, int my, bool click)
        {
            Vector2 size = Measure(font, s);
            Rectangle box = new Rectangle(x, y, (int)size.X, (int)size.Y);
            bool over = box.Contains(mx, my);
            if (over == true)
            {
                was_over_click_text = true;
                // Lighter and outlined, so the hover shows on light and dark backgrounds alike.
                Color light = Color.Lerp(Color, Color.White, 0.5f);
                light.A = 255;
                Draw(font, x, y, s, light, true);
            }
            else
                Draw(font, x, y, s, Color, dark_border);

            if (over == true && click == true)
            {
                return true;
            }
            return false;
        }

        // Adds the keys typed this frame to s, draws it with a blinking cursor, and is true on
        // Enter once s has at least min characters.
        public bool Input(int x, int y, ref string s, int min, int max, GameTime gameTime, bool centered)
        {
            if (s == null)
                s = "";
            bool shift = inp.ShiftDown();
            Keys k = Keys.A;
            do
            {
                if (inp.KeyPressed(k) && s.Length < max)
                    s += shift == true ? k.ToString() : k.ToString().ToLower();
                k++;
            } while (k <= Keys.Z);
            int n = 0;
            do
            {
                if ((inp.KeyPressed(Keys.D0 + n) || inp.KeyPressed(Keys.NumPad0 + n)) && s.Length < max)
                    s += (char)('0' + n);
                n++;
            } while (n <= 9);
            if (inp.KeyPressed(Keys.Space) && s.Length < max)
                s += " ";
            if (inp.KeyPressed(Keys.OemMinus) && s.Length < max)
                s += shift == true ? "_" : "-";
            if (inp.KeyPressed(Keys.Subtract) && s.Length < max)
                s += "-";
            if ((inp.KeyPressed(Keys.OemPeriod) || inp.KeyPressed(Keys.Decimal)) && s.Length < max)
                s += ".";
            if (inp.KeyPressed(Keys.Back) && s.Length > 0)
                s = s.Substring(0, s.Length - 1);

            SpriteFontBase font = Font();
            Point p = new Point(x, y);
            if (centered == true || center_input == true)
                p = CenteredCorner(font, x, y, s);
            Draw(font, p.X, p.Y, s, Color, dark_border);
            // Drawn after the text, not as part of it, so the centred line does not jump as the
            // cursor blinks.
            if (gameTime.TotalGameTime.TotalMilliseconds % 1000 < 500)
                Draw(font, p.X + (int)font.MeasureString(s).X, p.Y, "_", Color, dark_border);

            return inp.KeyPressed(Keys.Enter) && s.Length >= min;
        }
    }
}
