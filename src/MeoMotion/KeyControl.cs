using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    // The timeline controller: scrubbing, stepping and playing frames 0..1000, the add/remove key
    // buttons and the alpha slider. It only reads input; Game1.DrawTimeLine draws it from the
    // public rectangles below so that what is drawn is exactly what Update hit-tests.
    //
    // Layout on a 1280 x 720 screen (bottom 100 px strip, one row at y 660..695):
    //   play_button   (10, 660, 36, 36)     add_button (50, 660, 36, 36)
    //   remove_button (90, 660, 36, 36)     timeline_bar (140, 660, 1001, 36): key k at x 140 + k
    //   alpha_slider  (1160, 660, 110, 36)  (the right edge; value 0 at its left, 1 at its right)
    // The current key number is written by Game1 at (135, 640), just above the bar's start.
    public class KeyControl
    {
        public const int LAST_KEY = 1000;
        const float FRAMES_PER_SECOND = 800f;   // TIME in the export: 800 x time_scale keys a second
        const float ALPHA_STEP = 0.05f;

        public int current_key = 0;
        public int last_key = 0;                 // current_key as it was before this frame's Update
        public bool add_key_click = false;       // set by the add button; Game1 clears it
        public bool remove_key_click = false;    // set by the remove button; Game1 clears it
        public bool last_was_scrubbing = false;  // this frame's left drag belongs to the timeline bar
        public float time_scale = 1f;            // 1 = normal speed
        public bool playing = false;             // so DrawTimeLine can show play or pause
        public float alpha_value = 1f;           // the slider's value, 0..1, for drawing its knob

        // Snapping needs to know which frames hold a key. Game1 sets this once, e.g.
        // keyControl.is_key = f => keys[root_select, f].is_active; while it is null the
        // scrub does not snap even with keySnap on.
        public Func<int, bool> is_key = null;

        public Rectangle timeline_bar;
        public Rectangle play_button;
        public Rectangle add_button;
        public Rectangle remove_button;
        public Rectangle alpha_slider;

        bool scrubbing = false;     // a left press began on the bar and is still held
        bool sliding = false;       // a left press began on the alpha slider and is still held
        float play_pos = 0f;        // playing keeps the fraction of a frame between Updates

        public KeyControl(int screen_width, int screen_height)
        {
            int y = screen_height - 60;
            play_button = new Rectangle(10, y, 36, 36);
            add_button = new Rectangle(50, y, 36, 36);
            remove_button = new Rectangle(90, y, 36, 36);
            // 140 px kept at each end; on a 1280 wide screen that leaves 1001 px, one per key.
            timeline_bar = new Rectangle(140, y, screen_width - 279, 36);
            alpha_slider = new Rectangle(screen_width - 120, y, 110, 36);
        }

        public int KeyToX(int key)
        {
            return timeline_bar.X + (int)Math.Round(key * (timeline_bar.Width - 1) / (float)LAST_KEY);
        }

        public int XToKey(int x)
        {
            int key = (int)Math.Round((x - timeline_bar.X) * LAST_KEY / (float)(timeline_bar.Width - 1));
            return Math.Clamp(key, 0, LAST_KEY);
        }

        // Where DrawTimeLine puts the slider's knob for a value.
        public int AlphaToX(float a)
        {
            return alpha_slider.X + (int)Math.Round(a * (alpha_slider.Width - 1));
        }

        float XToAlpha(int x)
        {
            return MathHelper.Clamp((x - alpha_slider.X) / (float)(alpha_slider.Width - 1), 0f, 1f);
        }

        // Undo of colours puts the slider back to the restored alpha.
        public void fix_alpha_control(float a)
        {
            alpha_value = MathHelper.Clamp(a, 0f, 1f);
        }

        // The nearest frame holding a key (the earlier one on a tie); the key itself if there is none.
        int SnapToKey(int key)
        {
            if (is_key == null) return key;
            int d = 0;
            do
            {
                if (key - d >= 0 && is_key(key - d) == true) return key - d;
                if (key + d <= LAST_KEY && is_key(key + d) == true) return key + d;
                d++;
            } while (key - d >= 0 || key + d <= LAST_KEY);
            return key;
        }

        static bool Pressed(KeyboardState kb, KeyboardState old_kb, Keys k)
        {
            return kb.IsKeyDown(k) == true && old_kb.IsKeyUp(k) == true;
        }

        // alpha is the caller's current alpha: the slider starts from it every frame, so a mode
        // that ignores the return value never drifts away from it. Returns the slider's value.
        public float Update(MouseState ms, MouseState old_ms, KeyboardState kb, KeyboardState old_kb,
                            bool keySnap, GameTime gameTime, bool loop, float alpha, bool move_only)
        {
            last_key = current_key;
            last_was_scrubbing = false;
            alpha_value = MathHelper.Clamp(alpha, 0f, 1f);

            // Game1 sets current_key itself (new animation, key moved); playing goes on from there.
            if ((int)play_pos != current_key) play_pos = current_key;

            bool left_down = ms.LeftButton == ButtonState.Pressed;
            bool left_click = left_down == true && old_ms.LeftButton == ButtonState.Released;
            Point mp = new Point(ms.X, ms.Y);

            if (left_click == true)
            {
                if (timeline_bar.Contains(mp) == true)
                {
                    scrubbing = true;
                }
                else if (play_button.Contains(mp) == true)
                {
                    playing = !playing;
                    // A stopped animation at its end starts over.
                    if (playing == true && current_key >= LAST_KEY) { current_key = 0; play_pos = 0; }
                }
                else if (add_button.Contains(mp) == true)
                {
                    add_key_click = true;
                }
                else if (remove_button.Contains(mp) == true)
                {
                    remove_key_click = true;
                }
                else if (alpha_slider.Contains(mp) == true)
                {
                    sliding = true;
                    alpha_value = XToAlpha(ms.X);
                }
            }
            if (left_down == false)
            {
                scrubbing = false;
                sliding = false;
            }

            if (scrubbing == true)
            {
                // The drag keeps scrubbing when it leaves the bar; XToKey clamps to 0..1000.
                int key = XToKey(ms.X);
                if (keySnap == true) key = SnapToKey(key);
                current_key = key;
                play_pos = key;
                last_was_scrubbing = true;
            }

            if (sliding == true && left_click == false)
            {
                // The mouse sets the value only when it moves, so holding it still on the slider
                // lets -/+ fine-tune the value without the next frame undoing the step.
                if (ms.X != old_ms.X) alpha_value = XToAlpha(ms.X);
                if (Pressed(kb, old_kb, Keys.OemMinus) == true || Pressed(kb, old_kb, Keys.Subtract) == true)
                    alpha_value = MathHelper.Clamp(alpha_value - ALPHA_STEP, 0f, 1f);
                if (Pressed(kb, old_kb, Keys.OemPlus) == true || Pressed(kb, old_kb, Keys.Add) == true)
                    alpha_value = MathHelper.Clamp(alpha_value + ALPHA_STEP, 0f, 1f);
            }

            // With M held (or a part being nudged) the arrows move the part, not the frame.
            if (move_only == false && scrubbing == false)
            {
                if (Pressed(kb, old_kb, Keys.Left) == true && current_key > 0) { current_key--; play_pos = current_key; }
                if (Pressed(kb, old_kb, Keys.Right) == true && current_key < LAST_KEY) { current_key++; play_pos = current_key; }
            }

            if (playing == true && scrubbing == false)
            {
                play_pos += FRAMES_PER_SECOND * time_scale * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (play_pos >= LAST_KEY)
                {
                    if (loop == true)
                    {
                        play_pos %= LAST_KEY;   // keeps the overshoot so the speed stays even
                    }
                    else
                    {
                        play_pos = LAST_KEY;
                        playing = false;
                    }
                }
                current_key = (int)play_pos;
            }

            return alpha_value;
        }
    }
}
