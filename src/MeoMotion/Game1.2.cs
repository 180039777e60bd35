/*
 * Renders one editor frame and, in the same pass, reads the keyboard and mouse to switch the
 * editor mode held in input_action. Drawing goes into renderTarget in three batches. The first, on
 * editorTex, draws the background, the grid and the global Ctrl/Shift shortcuts. The second, on
 * sheetTex, draws the current mode's scene and is skipped while inputs1 is true. The third, on
 * editorTex, draws the toolbar, the file menu and per-mode prompts. A mode change made early in
 * the frame is seen by the later switches in that same frame. The target is then copied to the
 * screen, with an optional magnified inset, and the previous input states are stored and the click
 * flags cleared.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MeoMotion
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Many clicks are handled here, not only drawn: DrawClickText and DrawClickTextCentered
        /// receive the mouse position and mouseClick, and when one returns true the mode change is
        /// applied at once. So the order of the buttons inside a case decides which reaction runs
        /// first.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            bool b1;
            // is_panning is set again by most cases. The animation_editor overlay in the second
            // switch passes to DrawBBoxes the value left by the scene switch, or false when
            // inputs1 skipped that switch.
            bool is_panning = false;
            // j and k first hold grid row and column positions. Later, j is reused as the
            // colour-picker part index and as the earlier animation_number in select_bbox, and k
            // as a box count, so their grid values mean nothing after the grid loop.
            int j, k, ex1;
            // newbox is a box being built or extended, bbox is the box whose fields are loaded
            // into the shared edit fields, and bbox2 reloads those fields when the box menu's DONE
            // is clicked.
            Bbox newbox, bbox, bbox2;

            // The frame goes to renderTarget instead of the back buffer so the finished image can
            // be sampled twice at the end: once at full size and once for the magnifier inset.
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            // DarkGray remains only where no later layer covers the target.
            graphics.GraphicsDevice.Clear(Color.DarkGray);

            // The background image is placed at backPos plus pan_offset and scaled by backScale,
            // so panning moves it together with the sheet and the parts. It is drawn first;
            // everything later in this pass, including the full-screen fill when the grid is off,
            // is layered over it.
            if (background_loaded)
            {
                batch.Begin(backgroundTex, BLEND_TYPE);
                // The source rectangle spans the whole background texture, so the image is only
                // scaled, never cropped.
                Rectangle r = new Rectangle(0, 0, backgroundTex.Width, backgroundTex.Height);
                batch.Draw(r, backPos + pan_offset, backScale, 0, Color.White, SpriteEffects.None);
                batch.End();
            }

            // This pass uses NonPremultiplied blending, not the BLEND_TYPE of the later passes. It
            // stays open through the global keyboard shortcuts below.
            batch.Begin(editorTex, BlendState.NonPremultiplied);
            // Ctrl+' toggles the grid. The same test sits in both branches, but only one branch
            // runs per frame, so one press flips showGrid exactly once.
            if (!showGrid)
            { // just a full screen bg
                batch.FillRect(pixel, new Rectangle(0, 0, s_width, s_height), bg_col);
                if (inp.ControlDown() && inp.KeyPressed(Keys.OemQuotes))
                    showGrid = true;
            }
            else
            { // all the lines
                // With no background image loaded, the background texture is stretched over the
                // whole screen in light gray beneath the grid cells.
                if (!background_loaded)
                    batch.DrawDest(background, new Rectangle(0, 0, s_width, s_height), Color.LightGray, SpriteEffects.None);
                // The first row is chosen so that a cell edge lands on the vertical centre.
                // Example: s_height 720 gives 360 - 360/128*128 = 360 - 256 = 104, minus 128 is
                // -24, so rows fall at -24, 104, 232, 360 and so on.
                j = (s_height / 2 - (s_height / 2) / 128 * 128) - 128;
                k = 0;
                // The first column is found the same way, with +1 inside the integer division.
                // Example: s_width 1280 gives 640 - 641/128*128 = 640 - 640 = 0, minus 128 is
                // -128, so columns fall at -128, 0, 128 and on up to 640 and beyond.
                ex1 = (s_width / 2 - ((s_width / 2) + 1) / 128 * 128) - 128;
                // Nested do-while loops tile grid_rect in 128-pixel steps until each coordinate
                // reaches the screen edge. The negative start values mean the first row and column
                // begin above and to the left of the screen.
                do
                {
                    // k goes back to the first column at the start of every row.
                    k = ex1;
                    do
                    {
                        batch.Draw(grid_rect, new Vector2(k, j), grid_color, SpriteEffects.None);
                        k += 128;
                    } while (k < s_width);
                    j += 128;
                } while (j < s_height);
                // Two gray lines, 2 pixels wide, mark the centre axes at h_height and h_width, on
                // top of the cells.
                batch.DrawLine(pixel, new Vector2(0, h_height), new Vector2(s_width, h_height), Color.Gray, 2.0f);
                batch.DrawLine(pixel, new Vector2(h_width, 0), new Vector2(h_width, s_height), Color.Gray, 2.0f);
                // toggle grid off
                if ((inp.ControlDown() && inp.KeyPressed(Keys.OemQuotes)))
                    showGrid = false;
            }

            // This start-screen prompt shows only while inputs1 is set and the mode is
            // starting_new_project. In that state the sheet pass below is skipped, so these two
            // clickable lines are the only scene over the grid. text.Color and text.Size persist
            // on the text object, which is why each line sets them before drawing.
            if (inputs1 && input_action == intype.starting_new_project)
            { // waits for user to click
                text.Color = Color.Red;
                if (text.DrawClickTextCentered(0, -40 + 0, "Load SpriteSheet (New Project)", ms.X, ms.Y, mouseClick))
                {
                    // Clicking the first line moves to load_sheet and the second to
                    // make_sheet_new_project. The toolbar test further down already sees the new
                    // mode in this frame.
                    input_action = intype.load_sheet;
                    text.Color = Color.Lime;
                }
                text.Color = Color.DarkRed;
                text.Size = 0.6f;
                if (text.DrawClickTextCentered(0, 20 + 20, "Make SpriteSheet From Folder (New Project)", ms.X,
                    ms.Y, mouseClick))
                {
                    input_action = intype.make_sheet_new_project;
                    text.Color = Color.Lime;
                }
                // Size 0.76 is restored after the smaller second line and stays the size for later
                // text.
                text.Size = 0.76f;
            }

            // Ctrl shortcuts are checked every frame whatever the mode, so Ctrl+O, Ctrl+S, Ctrl+B,
            // Ctrl+K, Ctrl+C and Ctrl+V can interrupt any editor screen.
            if (inp.ControlDown())
            {
                if (inp.KeyPressed(Keys.O))
                {
                    // last_action keeps the mode to return to if the open_project save prompt is
                    // cancelled.
                    last_action = input_action;
                    input_action = intype.open_project;
                    reset_clicks();
                }
                // Saving is refused while first_pivot_edit is true. The pivot editor's Done below
                // clears that flag after moving part offsets by their pivots, and the file menu's
                // save rows follow the same rule.
                if (inp.KeyPressed(Keys.S) && !first_pivot_edit)
                {
                    // Shift+Ctrl+S always asks for a file name. Plain Ctrl+S asks only when
                    // ProjectFileName is still empty and otherwise saves under the existing name.
                    if (inp.ShiftDown())
                    {
                        input_action = intype.save_project_as;
                        reset_clicks();
                    }
                    else
                    {
                        if (ProjectFileName.Length < 1)
                        {
                            input_action = intype.save_project_as;
                            reset_clicks();
                        }
                        else
                        {
                            input_action = intype.save_project;
                            reset_clicks();
                        }
                    }
                }
                // resize background with ctrl+b
                if (background_loaded && inp.KeyPressed(Keys.B))
                {
                    input_action = intype.resize_background;
                    reset_clicks();
                }
                // blend keys for selected parts
                if (inp.KeyPressed(Keys.K))
                {
                    if (count_active_keys() > 1)
                    {
                        input_action = intype.key_blend;
                        color_only = false;
                        store_pan_offset = pan_offset;
                        pan_offset = Vector2.Zero;
                    }
                    keyblend_index.Clear();
                    reset_clicks();
                }
                // Ctrl+C works like Ctrl+K for the copy picker, and also records the current key
                // in copy_key_srce, which Ctrl+V needs to be set.
                if (inp.KeyPressed(Keys.C))
                {
                    if (count_active_keys() > 1)
                    {
                        input_action = intype.copy_key_for_part;
                        color_only = false;
                        store_pan_offset = pan_offset;
                        pan_offset = Vector2.Zero;
                        copy_key_srce = keyControl.current_key;
                    }
                    keycopy_index.Clear();
                    reset_clicks();
                }
                // Ctrl+V pastes only when copy_key_srce and CopyPose are both non-negative. Both
                // go back to -1 afterwards, so each copy pastes once, and another paste needs a
                // new copy first.
                if (inp.KeyPressed(Keys.V))
                {
                    if (copy_key_srce >= 0 && CopyPose >= 0)
                    {
                        PasteKey();
                        keycopy_index.Clear();
                        reset_clicks();
                        copy_key_srce = -1;
                        CopyPose = -1;
                        color_only = false;
                    }
                }
            }

            // position background
            if (inp.ShiftDown() && background_loaded && inp.KeyPressed(Keys.B))
            {
                input_action = intype.position_background;
                reset_clicks();
            }
            // Ends the first editorTex pass before the sheet texture is bound.
            batch.End();

            int i1, i2, i3;
            i1 = 0;
            i2 = 0;
            i3 = 0;
            // The scene pass is skipped entirely while inputs1 is true. The toolbar and overlay
            // switch further down still run in that state.
            if (!inputs1)
            {
                // In the sheet cases, batch.Draw with only a position places the sheet texture at
                // (0, 20). This is why part rectangles, pivots and markers elsewhere in this
                // method add 20 to their Y.
                batch.Begin(sheetTex, BLEND_TYPE);
                switch (input_action)
                {
                    case intype.starting_new_project:
                        break;

                    //---
                    // waits for user to enter new file for spritesheet
                    case intype.wait_for_MakeSpriteSheet_folder:
                        // Stage 1 asks whether to overwrite an existing image file. When
                        // text.Input reports the entry confirmed, make_spr_stage moves to 2.
                        if (make_spr_stage == 1)
                        {
                            text.Color = Color.Green;
                            text.DrawCenteredText(0, -40, "File: '" + image_filename + "' already exists.");
                            text.DrawCenteredText(0, -20, "Press enter to overwrite it or type in a new name:");
                            text.center_input = true;
                            if (text.Input(0, 0, ref new_image_filename, 1, 20, gameTime, true))
                            {
                                make_spr_stage = 2;
                            }
                        }
                        break;
                    //---
                    // set pivot points mode
                    case intype.set_pivot_points:
                        if (pan_offset == Vector2.Zero)
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        break;

                    //---
                    // part editor
                    case intype.arrange_parts:
                        // Pattern used by most cases: panning counts as active whenever pan_offset
                        // is non-zero. GetMousePan is then called before drawing, and the draw
                        // helpers get is_panning so they apply the offset.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        // return_to records this editor so the position and resize background
                        // modes draw parts, not the animated character, and return here when DONE
                        // is clicked.
                        return_to = intype.arrange_parts;
                        // While one part is isolated, a centred button ends the isolation. It also
                        // clears selected, scale_select and hovering_over, so no index still
                        // points at the former part.
                        if (isolated_arrange >= 0)
                        {
                            if (isolated_arrange >= 0)
                            {
                                if (text.DrawClickTextCentered(0, s_height / 3, "Click HERE when done with isolated part",
                                    ms.X, ms.Y, mouseClick))
                                {
                                    isolated_arrange = -1;
                                    reset_clicks();
                                    selected = -1;
                                    scale_select = -1;
                                    hovering_over = -1;
                                }
                            }
                        }
                        // Parts are drawn under sheetTex; the batch is then restarted on editorTex
                        // for the group selector and buttons. It is restarted on sheetTex before
                        // the break, so the batch.End after the switch closes a matching Begin.
                        DrawParts(is_panning);
                        batch.End();
                        batch.Begin(editorTex, BLEND_TYPE, SAMPLE, DepthStencilState.None, Matrix.Identity);
                        // Holding Ctrl outside isolation draws the group selector and clears
                        // hovering_over and selected every frame, so ordinary part picking cannot
                        // act while a group is gathered.
                        if (isolated_arrange < 0 && inp.ControlDown())
                        {
                            DrawGroupSelector(is_panning);
                            hovering_over = -1;
                            selected = -1;
                        }

                        // The Animation button builds the bone system first. With no key frames
                        // yet, key 0 is created empty, copied to temp, and key_count becomes 1;
                        // otherwise ModifyPose(false, true) is called. Selection, scale handle,
                        // hover and isolation are all reset.
                        if (text.DrawClickText(s_width - 260, s_height - 100, "Animation", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.animation_editor;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            isolated_arrange = -1;
                            SetupBoneSystem();
                            if (key_count < 1)
                            {
                                CreateEmptyKeyFrame(0);
                                CopyToTemp(0);
                                key_count = 1;
                            }
                            else
                            {
                                ModifyPose(false, true);
                            }
                            if (animated_before == false)
                                remove_background();
                            else
                                animated_before = true;
                        }

                        // Leaving for the pivot editor calls clear_stacks and then
                        // ModifyPose(false, true) before the mode changes, resets selection and
                        // isolation, and calls remove_background.
                        if (text.DrawClickText(s_width - 260, s_height - 40, "Pivot Editor", ms.X, ms.Y, mouseClick))
                        {
                            clear_stacks();
                            ModifyPose(false, true);
                            input_action = intype.set_pivot_points;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            isolated_arrange = -1;
                            remove_background();
                        }

                        // Entering the bone editor resets current_parent. bone_mode becomes
                        // pick_parent only when root_select is above -1; otherwise bone_mode keeps
                        // its last value.
                        if (text.DrawClickText(s_width - 260, s_height - 70, "Bones Editor", ms.X, ms.Y, mouseClick))
                        {
                            clear_stacks();
                            ModifyPose(false, true);
                            input_action = intype.edit_bones;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            current_parent = -1;
                            isolated_arrange = -1;
                            if (root_select > -1)
                                bone_mode = EditBone.pick_parent;
                            remove_background();
                        }

                        // Pick Part and Additive open helper modes. Their prompts, outlines and
                        // DONE buttons are drawn by the overlay switch further down.
                        text.Color = Color.Red;
                        if (text.DrawClickText(10, s_height - 170, "Pick Part", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.arrange_picker;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            reset_clicks();
                        }
                        if (text.DrawClickText(10, s_height - 140, "Additive", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.additive_picker;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            reset_clicks();
                        }
                        // The help lines use temporary sizes and colours. dark_border is left on
                        // and text.Color is left red for later text this frame.
                        text.Size = 0.5f;
                        text.Color = new Color(0, 150, 40, 150);
                        text.DrawText(10, (int)(s_height - 110), "(hold Ctrl + Mouse: select group)");
                        text.DrawText(10, (int)(s_height - 90), "(hold space to pan) [ ALT-Space resets ]");
                        text.Size = 0.6f;
                        text.Color = Color.Orange;
                        text.dark_border = true;
                        text.DrawText(10, s_height - 70, "(Layer Order: Up/Down arrows) [ Shift Up/Down send to front/back ]");
                        text.DrawText(10, s_height - 50, "(Scale: Right Mouse drag)     [ ALT-S resets ]");
                        text.DrawText(10, s_height - 30, "(Rotate: Mouse Wheel or < >)  [ ALT-R resets ]");
                        text.Color = Color.Red;

                        batch.End();
                        batch.Begin(sheetTex, BLEND_TYPE, SAMPLE, DepthStencilState.None, Matrix.Identity);
                        break;

                    //--
                    // for gathering sections of parts into a group via inp.ControlDown() key
                    case intype.arrange_group:
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        DrawGroupParts(is_panning);
                        break;

                    //--
                    // bone editor
                    case intype.edit_bones:
                        // The bone editor draws its buttons inside the sheet batch without
                        // switching to editorTex, unlike arrange_parts. The bone lines are drawn
                        // in the overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (isolated_arrange >= 0)
                        {
                            if (isolated_arrange >= 0)
                            {
                                if (text.DrawClickTextCentered(0, s_height / 3, "Click HERE when done with isolated part",
                                    ms.X, ms.Y, mouseClick))
                                {
                                    isolated_arrange = -1;
                                    reset_clicks();
                                    selected = -1;
                                    scale_select = -1;
                                    hovering_over = -1;
                                }
                            }
                        }
                        DrawParts(is_panning);

                        // From the bone editor, Animation also clears the stacks, refreshes the
                        // pose and zeroes pan_offset before building the bone system and making
                        // sure key 0 exists.
                        if (text.DrawClickText(s_width - 260, s_height - 100, "Animation", ms.X, ms.Y, mouseClick))
                        {
                            clear_stacks();
                            ModifyPose(false, true);
                            input_action = intype.animation_editor;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            pan_offset = Vector2.Zero;
                            SetupBoneSystem();
                            if (key_count < 1)
                            {
                                CreateEmptyKeyFrame(0);
                                CopyToTemp(0);
                                key_count = 1;
                            }
                            else
                            {
                                ModifyPose(false, true);
                            }
                        }

                        if (text.DrawClickText(s_width - 260, s_height - 70, "Move Parts", ms.X, ms.Y, mouseClick))
                        {
                            clear_stacks();
                            ModifyPose(false, true);
                            input_action = intype.arrange_parts;
                            pan_offset = Vector2.Zero;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }

                        if (text.DrawClickText(s_width - 260, s_height - 40, "Pivot Editor", ms.X, ms.Y, mouseClick))
                        {
                            clear_stacks();
                            ModifyPose(false, true);
                            input_action = intype.set_pivot_points;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }

                        text.Color = Color.Red;
                        // Pick Part saves and zeroes the pan like the other pickers. Connection
                        // Map also saves last_action so its DONE returns to the bone editor with
                        // the saved pan.
                        if (text.DrawClickText(10, s_height - 170, "Pick Part", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.bone_picker;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            reset_clicks();
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        if (text.DrawClickText(10, s_height - 140, "Connection Map", ms.X, ms.Y, mouseClick))
                        {
                            last_action = input_action;
                            input_action = intype.connection_mapper;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            reset_clicks();
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        text.Size = 0.6f;
                        text.Color = Color.Orange;
                        text.DrawText(10, s_height - 100, "( Left-Click to add bone )");
                        text.DrawText(10, s_height - 70, "( Delete/Backspace to delete bone )");
                        text.DrawText(10, s_height - 40, "( Right-Click to stop adding )");
                        break;
                    //---
                    // animation editor
                    case intype.animation_editor:
                        // UpdateAnimation runs before drawing so the character appears at this
                        // frame's animation state. return_to lets the background modes come back
                        // here.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        return_to = intype.animation_editor;
                        UpdateAnimation();
                        DrawAnimatedCharacter(is_panning);
                        break;

                    //---
                    // vertex animation
                    case intype.vertex_animation:
                        // Vertex mode takes panning from GetPanningInput, not from a non-zero
                        // pan_offset. posi is the mouse position used for dragging, switched to
                        // pan_mosV while panning.
                        Vector2 posi = mosV;
                        is_panning = GetPanningInput();
                        if (is_panning)
                        {
                            GetMousePan();
                            posi = pan_mosV;
                        }
                        // Both DONE and RESET set vert_mov to zero, so no offset drag carries on
                        // after the click.
                        if (text.DrawClickText(30, 160, "DONE", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.animation_editor;
                            reset_clicks();
                            vert_mov = 0;
                        }
                        // RESET pushes the hovered part's pose for undo and then zeroes its four
                        // offsets o1 to o4. It indexes pose with hovering_over, so it depends on
                        // that being a valid part index while this mode is active.
                        if (text.DrawClickText(30, 120, "RESET", ms.X, ms.Y, mouseClick))
                        {
                            StoreOldPose(hovering_over);
                            pose[hovering_over].o1 = Vector2.Zero;
                            pose[hovering_over].o2 = Vector2.Zero;
                            pose[hovering_over].o3 = Vector2.Zero;
                            pose[hovering_over].o4 = Vector2.Zero;
                            reset_clicks();
                            vert_mov = 0;
                        }
                        UpdateAnimation();
                        DrawVertexAnimatedCharacter(is_panning);
                        // Releasing the left button ends any offset drag.
                        if (ms.LeftButton == ButtonState.Released)
                            vert_mov = 0;
                        // This compares vert_mov with the previous frame's value. On the first
                        // frame of a drag the hovered part's vertices are pushed for undo once,
                        // not on every frame of the drag.
                        if (old_vert_mov == 0 && vert_mov > 0)
                        {
                            StoreOldPoseVerts(hovering_over);
                        }
                        // During a drag (vert_mov 1 to 4), the arrow keys nudge mosV by one pixel
                        // and move the system cursor there with Mouse.SetPosition, so later frames
                        // read the nudged position too.
                        if (vert_mov >= 1 && vert_mov <= 4)
                        {
                            if (inp.KeyPressed(Keys.Left))
                            {
                                mosV.X--;
                                Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                            }
                            if (inp.KeyPressed(Keys.Right))
                            {
                                mosV.X++;
                                Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                            }
                            if (inp.KeyPressed(Keys.Up))
                            {
                                mosV.Y--;
                                Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                            }
                            if (inp.KeyPressed(Keys.Down))
                            {
                                mosV.Y++;
                                Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                            }
                            // After a nudge, while panning, pan_mosV is recomputed so posi follows
                            // the moved cursor.
                            if (is_panning)
                            {
                                GetMousePan();
                                posi = pan_mosV;
                            }
                        }
                        // vert_mov picks which of the four offsets is dragged. The offset becomes
                        // old_off plus the mouse travel since start_mos. Example: start_mos
                        // (100,100), posi (112,95) and old_off (3,0) give (15,-5).
                        if (vert_mov == 1)
                        {
                            Vector2 movv = posi - start_mos;
                            pose[hovering_over].o1 = old_off + movv;
                        }
                        else if (vert_mov == 2)
                        {
                            Vector2 movv = posi - start_mos;
                            pose[hovering_over].o2 = old_off + movv;
                        }
                        else if (vert_mov == 3)
                        {
                            Vector2 movv = posi - start_mos;
                            pose[hovering_over].o3 = old_off + movv;
                        }
                        else if (vert_mov == 4)
                        {
                            Vector2 movv = posi - start_mos;
                            pose[hovering_over].o4 = old_off + movv;
                        }

                        // Ctrl+Z in this mode undoes only when the top of stack_edit_type is 100.
                        // That entry is popped, then the part index and pose are popped as a pair
                        // and a copy of the pose is written back. Entries of any other type are
                        // left on the stack.
                        if (inp.ControlDown() && inp.KeyPressed(Keys.Z))
                        {
                            if (stack_edit_type.count > 0)
                            {
                                int lct = stack_edit_type.count;
                                if (stack_edit_type.items[lct - 1] == 100)
                                {
                                    stack_edit_type.Pop();
                                    if (stack_edit_index1.count > 0 &&
                                        stack_pose.count > 0)
                                    {
                                        hovering_over = stack_edit_index1.Pop();
                                        pose[hovering_over] = stack_pose.Pop().Copy<Pose>();
                                    }
                                }
                            }
                        }
                        // Stored last, so the next frame's drag-start test compares against this
                        // frame's value.
                        old_vert_mov = vert_mov;
                        break;

                    //--
                    // part swap
                    case intype.swap_parts:
                        // swap_parts draws the animated character. Its prompt and Escape cancel
                        // are handled in the overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        DrawAnimatedCharacter(is_panning);
                        break;

                    //--
                    // part swap
                    case intype.swap_parts2:
                        // In the second swap step the whole sheet is shown, shifted by pan_offset,
                        // so the replacing part can be clicked. The part outlines come from the
                        // overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        break;


                    //--
                    // part picker
                    case intype.pick_part:
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (!is_panning)
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        break;

                    //--
                    // additive picker
                    case intype.additive_picker:
                        // The additive picker outlines every part, red for i_red. Parts with
                        // additive set get an "A" at the part rectangle's top edge on screen
                        // (rect.Y + 20). Parts with a particle index get a "P" label 20 pixels
                        // lower.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (!is_panning)
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);

                        if (input_action == intype.additive_picker)
                        {
                            for (var i = 0; i < cnt; i++)
                            {
                                if (i_red == i)
                                    DrawRect(parts[i].rect, Color.Red, is_panning);
                                else
                                    DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                                if (parts[i].additive)
                                {
                                    if (is_panning)
                                        batch.DrawStringFast("A", new Vector2(parts[i].rect.X,
                                            parts[i].rect.Y + 20) + pan_offset,
                                            Color.Red);
                                    else
                                        batch.DrawStringFast("A", new Vector2(parts[i].rect.X,
                                            parts[i].rect.Y + 20),
                                            Color.Red);
                                }
                                // A particle value of -1 or below gets no label. Other values are
                                // shown one-based, so particle 0 is labelled P1 and particle 2 is
                                // labelled P3.
                                if (parts[i].particle > -1)
                                {
                                    if (is_panning)
                                        batch.DrawStringFast("P" + (parts[i].particle + 1),
                                            new Vector2(parts[i].rect.X, parts[i].rect.Y + 40)
                                            + pan_offset, Color.DarkOrange);
                                    else
                                        batch.DrawStringFast("P" + (parts[i].particle + 1),
                                            new Vector2(parts[i].rect.X, parts[i].rect.Y + 40),
                                            Color.DarkOrange);
                                }
                            }
                        }
                        break;

                    //--
                    // part picker to arrange
                    case intype.arrange_picker:
                        // The arrange and bone pickers only show the sheet here; their shared
                        // prompt is drawn in the overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (!is_panning)
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        break;

                    //--
                    // part picker
                    case intype.bone_picker:
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (!is_panning)
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        break;


                    //--
                    // connection mapper
                    case intype.connection_mapper:
                        // Connection map scene: the sheet, the isolation release button, and
                        // hovering_over. FindRectWithMouse sets hovering_over, but an isolated
                        // part overrides it so only that part can be targeted.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }

                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);

                        if (isolated_arrange >= 0)
                        {
                            if (isolated_arrange >= 0)
                            {
                                if (text.DrawClickTextCentered(0, s_height / 3, "Click HERE when done with isolated part",
                                    ms.X, ms.Y, mouseClick))
                                {
                                    isolated_arrange = -1;
                                    reset_clicks();
                                    selected = -1;
                                    scale_select = -1;
                                    hovering_over = -1;
                                }
                            }
                        }
                        hovering_over = -1;
                        hovering_over = FindRectWithMouse(is_panning);
                        if (isolated_arrange >= 0)
                            hovering_over = isolated_arrange;

                        // Walks DrawOrder's first column for the first cnt entries, so parts
                        // appear in layer order. When show_connectmap_char is on, each part is
                        // drawn at half alpha at its four transformed vertices, and Tab in the
                        // overlay switch toggles that flag.
                        i1 = 0;
                        i2 = 0;
                        do
                        {
                            i1 = DrawOrder[i2, 0];
                            if (show_connectmap_char)
                            {
                                if (is_panning)
                                {
                                    batch.DrawTransformedVertices(parts[i1].rect, screen_center,
                                        (parts[i1].v1 + pan_offset), (parts[i1].v2 + pan_offset),
                                        (parts[i1].v3 + pan_offset), (parts[i1].v4 + pan_offset),
                                        new Color(1, 1, 1, 0.5f), SpriteEffects.None);
                                }
                                else
                                {
                                    batch.DrawTransformedVertices(parts[i1].rect, screen_center,
                                    (parts[i1].v1), (parts[i1].v2),
                                    (parts[i1].v3), (parts[i1].v4),
                                    new Color(1, 1, 1, 0.5f), SpriteEffects.None);
                                }
                            }
                            i2++;
                        } while (i2 < cnt);

                        text.Color = Color.Red;
                        text.Size = 0.6f;
                        text.Color = Color.Orange;
                        text.DrawText(10, s_height - 100, "( Left-Click to add bone )");
                        text.DrawText(10, s_height - 70, "( Delete/Backspace to delete bone )");
                        text.DrawText(10, s_height - 40, "( Right-Click to stop adding )");
                        break;

                    //--
                    // parent helper
                    case intype.set_parent:
                        // set_parent and set_color only show the sheet here; their prompts are in
                        // the overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        break;

                    //--
                    // color helper
                    case intype.set_color:
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        break;

                    //--
                    // color helper
                    case intype.choose_color:
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        // An isolated_part above 99999 stands for all parts: the preview tints the
                        // whole sheet with the chosen colour, and DONE in the overlay switch
                        // writes it to every pose. Otherwise only that part's rectangle is redrawn
                        // tinted, at its screen position (Y + 20) plus pan_offset.
                        j = isolated_part;
                        if (j > 99999)
                        {
                            col_sel = new Color(red_sel, green_sel, blue_sel, alpha_sel);
                            if (is_panning)
                                batch.Draw(new Vector2(0, 20) + pan_offset, col_sel, SpriteEffects.None);
                            else
                                batch.Draw(new Vector2(0, 20), col_sel, SpriteEffects.None);
                        }
                        else
                        {
                            col_sel = new Color(red_sel, green_sel, blue_sel, alpha_sel);
                            batch.Draw(parts[j].rect, new Vector2(parts[j].rect.X, parts[j].rect.Y + 20)
                                + pan_offset, col_sel, SpriteEffects.None);
                        }

                        break;

                    //--
                    // select parts to hide/show
                    case intype.part_hide_show:
                        // Hide/show picker: DONE goes back to the animation editor and restores
                        // the pan saved when the mode was entered. Parts with low alpha are
                        // crossed out by the overlay switch.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "( Click parts to hide / show )");
                        text.Color = Color.LimeGreen;
                        if (text.DrawClickTextCentered(0, s_height / 2 - 140, "DONE", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.animation_editor;
                            pan_offset = store_pan_offset;
                        }
                        text.Color = Color.Green;
                        break;

                    //--
                    // select parts to add/remove for animation
                    case intype.part_visibility:
                        // Add/remove picker: DONE rebuilds the bone system and makes sure key 0
                        // exists. When keys already exist, it calls ModifyPose with the toolbar's
                        // scale_children flag rather than the false used by the editor buttons.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "(Click a part to toggle as add/remove for animation)");

                        if (text.DrawClickTextCentered(0, s_height / 2 - 40, "DONE", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.animation_editor;
                            pan_offset = store_pan_offset;
                            SetupBoneSystem();
                            if (key_count < 1)
                            {
                                CreateEmptyKeyFrame(0);
                                CopyToTemp(0);
                                key_count = 1;
                            }
                            else
                            {
                                ModifyPose(scale_children, true);
                            }
                        }
                        break;

                    //--
                    // position background
                    case intype.position_background:
                        // The position mode draws instructions and a DONE button that returns to
                        // return_to. The dragging that moves the background is not handled in this
                        // method.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, s_height / 2 - 100, "Hold LEFT mouse and drag to position the background");
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "(Alt Click to reset position)");
                        text.Color = Color.Red;
                        if (text.DrawClickTextCentered(0, s_height / 2 - 40, "DONE", ms.X, ms.Y, mouseClick))
                        {
                            reset_clicks();
                            text.Color = Color.Green;
                            input_action = return_to;
                        }
                        // return_to is the editor that DONE goes back to: the part editor, or
                        // the animation editor and its box modes.
                        if (return_to != intype.arrange_parts)
                            DrawAnimatedCharacter(is_panning);
                        if (return_to == intype.arrange_parts)
                            DrawParts(is_panning);
                        break;

                    //--
                    // resize background
                    case intype.resize_background:
                        // The resize mode mirrors the position mode, with right-mouse and Shift
                        // instructions and the same return_to handling.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, s_height / 2 - 100, "Hold RIGHT mouse and drag to resize the background");
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "(Alt Click to reset size)");
                        text.DrawCenteredText(0, s_height / 2 - 60, "(Hold SHIFT to resize uniformally)");
                        text.Color = Color.Red;
                        if (text.DrawClickTextCentered(0, s_height / 2 - 40, "DONE", ms.X, ms.Y, mouseClick))
                        {
                            reset_clicks();
                            text.Color = Color.Green;
                            input_action = return_to;
                        }
                        // return_to is the editor that DONE goes back to: the part editor, or
                        // the animation editor and its box modes.
                        if (return_to != intype.arrange_parts)
                            DrawAnimatedCharacter(is_panning);
                        if (return_to == intype.arrange_parts)
                            DrawParts(is_panning);
                        break;

                    //--
                    // select part to copy
                    case intype.copy_key_for_part:
                        // Copy-key picker: DONE appears only once keycopy_index holds at least one
                        // part. It plays targ_snd, restores the saved pan, calls CapturePose and
                        // returns to the animation editor. The two colour-only lines are a single
                        // toggle drawn in two states: gray for off, green for on.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        text.Color = Color.Green;
                        if (keycopy_index.Count > 0 && text.DrawClickTextCentered(0, s_height / 2 - 100, "DONE",
                            ms.X, ms.Y, mouseClick))
                        {
                            targ_snd.Play(0.5f, 0, 0);
                            reset_clicks();
                            pan_offset = store_pan_offset;
                            CapturePose();
                            input_action = intype.animation_editor;
                        }
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "Click the part you want to copy a key for.");
                        text.Color = Color.Orchid;
                        text.DrawCenteredText(0, s_height / 2 - 60, "[Hold control to select multiple parts]");
                        if (color_only == false)
                        {
                            text.Color = Color.DarkGray;
                            if (text.DrawClickTextCentered(0, s_height / 2 - 30, "[Click here to copy COLOR only = OFF]"
                                , ms.X, ms.Y, mouseClick))
                            {
                                reset_clicks();
                                color_only = !color_only;
                            }
                        }
                        else
                        {
                            text.Color = Color.Green;
                            if (text.DrawClickTextCentered(0, s_height / 2 - 30, "[Click to change: copy COLOR only = ON]"
                                , ms.X, ms.Y, mouseClick))
                            {
                                reset_clicks();
                                color_only = !color_only;
                            }
                        }
                        text.Color = Color.Red;

                        break;

                    //--
                    // select part to map a key to (blend)
                    case intype.key_blend:
                        // The blend picker mirrors the copy picker. Its DONE needs a non-empty
                        // keyblend_index and moves on to key_blend2, where the start key is chosen
                        // on the timeline.
                        is_panning = false;
                        if (pan_offset != Vector2.Zero)
                        {
                            is_panning = true;
                            GetMousePan();
                        }
                        if (is_panning)
                            batch.Draw(new Vector2(0, 20) + pan_offset, Color.White, SpriteEffects.None);
                        else
                            batch.Draw(new Vector2(0, 20), Color.White, SpriteEffects.None);
                        text.Color = Color.Green;
                        if (keyblend_index.Count > 0 && text.DrawClickTextCentered(0, s_height / 2 - 100, "DONE",
                            ms.X, ms.Y, mouseClick))
                        {
                            targ_snd.Play(0.5f, 0, 0);
                            reset_clicks();
                            input_action = intype.key_blend2;
                            pan_offset = store_pan_offset;
                        }
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "Click the part you want to blend keys for.");
                        text.Color = Color.Orchid;
                        text.DrawCenteredText(0, s_height / 2 - 60, "[Hold control to select multiple parts]");
                        if (color_only == false)
                        {
                            text.Color = Color.DarkGray;
                            if (text.DrawClickTextCentered(0, s_height / 2 - 30, "[Click here to blend COLOR only = OFF]"
                                , ms.X, ms.Y, mouseClick))
                            {
                                reset_clicks();
                                color_only = !color_only;
                            }
                        }
                        else
                        {
                            text.Color = Color.Green;
                            if (text.DrawClickTextCentered(0, s_height / 2 - 30, "[Click to change: blend COLOR only = ON]"
                                , ms.X, ms.Y, mouseClick))
                            {
                                reset_clicks();
                                color_only = !color_only;
                            }
                        }
                        text.Color = Color.Red;
                        break;

                    // key_blend2 and key_blend3 animate the character, with panning from
                    // GetPanningInput. Escape goes straight to the animation editor. Their
                    // timelines and DONE buttons are in the overlay switch.
                    case intype.key_blend2:
                        is_panning = GetPanningInput();
                        if (is_panning)
                            GetMousePan();
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            input_action = intype.animation_editor;
                        }
                        UpdateAnimation();
                        DrawAnimatedCharacter(is_panning);
                        break;

                    case intype.key_blend3:
                        is_panning = GetPanningInput();
                        if (is_panning)
                            GetMousePan();
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            input_action = intype.animation_editor;
                        }
                        UpdateAnimation();
                        DrawAnimatedCharacter(is_panning);
                        break;

                    //--
                    // get animation name
                    case intype.get_animation_name:
                        // Text entry for the animation name. text.Input edits animation_name
                        // through the ref, and when it returns true control goes back to the
                        // animation editor.
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, -20, "Animation Name:");
                        text.center_input = true;
                        if (text.Input(0, 0, ref animation_name, 1, 20, gameTime, true))
                        {
                            input_action = intype.animation_editor;
                        }
                        break;

                    // Report screen: shows str_report, and OK returns to last_action.
                    case intype.no_combine:
                        text.Color = Color.Red;
                        text.DrawCenteredText(0, -20, str_report);
                        if (text.DrawClickTextCentered(0, s_height / 2 - 40, "OK", ms.X, ms.Y, mouseClick))
                        {
                            reset_clicks();
                            input_action = last_action;
                            text.Color = Color.Green;
                        }
                        break;


                    // Only the question is drawn in this case; neither X nor A is read here.
                    case intype.determine_export_type:
                        text.Color = Color.Red;
                        text.DrawCenteredText(0, -20, "A matching character exists in this file.");
                        text.DrawCenteredText(0, 0, "Press 'X' to rewrite its animations or 'A' to append(add) to its animations");
                        break;

                    // Box creation, step 1. The animation is drawn without part selection, with
                    // the drag rectangle in box_color. A drag rect of positive size creates a Bbox
                    // whose first and last key are both the current key. The rect is stored for
                    // that key directly and through AddBoxKey, the box is appended to the current
                    // animation's list, and the mode moves to naming it.
                    case intype.create_bbox:
                        is_panning = GetPanningInput();
                        return_to = intype.create_bbox;
                        UpdateAnimation();
                        DrawAnimatedCharacter_NoSelect(is_panning);
                        if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            DrawRect(box_select_rect, box_color, is_panning);
                        text.Color = Color.LimeGreen;
                        text.DrawCenteredText(0, -s_height / 2 + 40, "1) Choose start key,  2) Left-mouse drag to create bbox");
                        text.DrawCenteredText(0, -s_height / 2 + 60, "[ < , > = change color,  0-9 = assign type ]");
                        text.DrawCenteredText(0, s_height / 2 - 135, "Type of BBox: " + bbox_type_name + " " + bbox_type);
                        text.Color = Color.Red;
                        // IsEmpty is false for any rectangle that is not all zeros, including one
                        // of zero or negative size at a non-zero position. Such a rect shows the
                        // button but fails the size test below and takes the else branch.
                        if (box_select_rect.IsEmpty == false &&
                            text.DrawClickTextCentered(0, s_height / 2 - 180, "ADD NEXT KEY", ms.X, ms.Y, mouseClick))
                        {
                            if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            {
                                input_action = intype.get_bbox_name;
                                int ki = keyControl.current_key;
                                newbox = new Bbox();
                                newbox.col = box_color;
                                newbox.bbox_type_id = bbox_type;
                                newbox.bbox_type_name = bbox_type_name;
                                newbox.first_key = ki;
                                newbox.last_key = ki;
                                newbox.box_keys[ki].active = true;
                                newbox.box_keys[ki].frame = ki;
                                newbox.box_keys[ki].rec = box_select_rect;
                                newbox.AddBoxKey(ki, box_select_rect);
                                box_anims[animation_number].bboxes.Add(newbox);
                            }
                            else
                            {
                                // In the fallback the mode returns to last_action, except that
                                // create_bbox, which would reopen this screen, is replaced by the
                                // animation editor.
                                input_action = last_action;
                                if (last_action == intype.create_bbox)
                                    input_action = intype.animation_editor;
                            }
                            reset_clicks();
                        }
                        break;

                    // Names the newest box of the current animation, the one create_bbox just
                    // appended. It then selects that box, records its animation, clears the drag
                    // rect and moves to add_bbox_frame.
                    case intype.get_bbox_name:
                        text.Color = Color.Green;
                        text.DrawCenteredText(0, -20, "3)BBox Name:");
                        text.center_input = true;
                        if (text.Input(0, 0, ref bbox_name, 1, 20, gameTime, true))
                        {
                            box_anims[animation_number].bboxes[box_anims[animation_number].bboxes.Count - 1]
                                .SetName(bbox_name);
                            bbox_name = "";
                            input_action = intype.add_bbox_frame;
                            create_box_stage = 0;
                            selected_bbox = box_anims[animation_number].bboxes.Count - 1;
                            selected_bbox_anim = animation_number;
                            box_select_rect = Rectangle.Empty;
                            reset_clicks();
                        }
                        break;

                    // Adding keys to the new box: the current drag rect is drawn solid; failing
                    // that, box_ghost_rec is drawn at alpha 50. Other boxes are drawn faintly once
                    // the list holds two or more.
                    case intype.add_bbox_frame:
                        is_panning = GetPanningInput();
                        return_to = intype.add_bbox_frame;
                        UpdateAnimation();
                        DrawAnimatedCharacter_NoSelect(is_panning);
                        if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            DrawRect(box_select_rect, box_color, is_panning);
                        else if (box_ghost_rec.Width > 0 && box_ghost_rec.Height > 0)
                            DrawRect(box_ghost_rec, new Color(box_color.R,
                                    box_color.G, box_color.B, (byte)50), is_panning);

                        if (box_anims[animation_number].bboxes.Count >= 2)
                            DrawBBoxes(is_panning, 50, false);
                        text.Color = Color.LimeGreen;
                        text.DrawCenteredText(0, -s_height / 2 + 40, "4) Select new Key,  5) Left-mouse drag: new BBox to blend to");
                        text.DrawCenteredText(0, -s_height / 2 + 60, "[ < , > = edit color, 0-9 = re-assign type ]");
                        text.DrawCenteredText(0, s_height / 2 - 135, "Type of BBox: " + bbox_type_name + " " + bbox_type);
                        text.Color = Color.Red;

                        // b1 lets ADD NEXT KEY reuse the ALL DONE block below while staying in
                        // this mode. Only a real ALL DONE click switches to the animation editor.
                        b1 = false;
                        if (box_select_rect.IsEmpty == false &&
                            text.DrawClickTextCentered(0, s_height / 2 - 195, "ADD NEXT KEY", ms.X, ms.Y, mouseClick))
                        {
                            b1 = true;
                            reset_clicks();
                            create_box_stage = 0;
                        }

                        if (text.DrawClickTextCentered(0, s_height / 2 - 165, "ALL DONE", ms.X, ms.Y, mouseClick) || b1)
                        {
                            // A positive rect is stored as a key at the current key, and the box's
                            // key range widens to include it. Example: keys 2 to 5 with current
                            // key 8 make last_key 8, while current key 0 would make first_key 0.
                            if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            {
                                if (!b1)
                                    input_action = intype.animation_editor;
                                int ki = keyControl.current_key;
                                // In this mode the box extended is always the newest in the list,
                                // and selected_bbox is set to it.
                                selected_bbox = box_anims[animation_number].bboxes.Count - 1;
                                newbox = box_anims[animation_number].bboxes[selected_bbox];
                                newbox.col = box_color;
                                newbox.bbox_type_id = bbox_type;
                                newbox.bbox_type_name = bbox_type_name;
                                if (ki < newbox.first_key)
                                    newbox.first_key = ki;
                                if (newbox.last_key < ki)
                                    newbox.last_key = ki;
                                newbox.AddBoxKey(ki, box_select_rect);
                                box_select_rect = Rectangle.Empty;
                            }
                            else
                            {
                                input_action = intype.animation_editor;
                                if (box_anims[animation_number].bboxes.Count > 0 &&
                                    selected_bbox < box_anims[animation_number].bboxes.Count && selected_bbox >= 0 &&
                                    box_anims[animation_number].bboxes[selected_bbox].box_keys.Length > 0)
                                {
                                    box_anims[animation_number].bboxes[selected_bbox].bbox_type_id = bbox_type;
                                    box_anims[animation_number].bboxes[selected_bbox].bbox_type_name = bbox_type_name;
                                    box_anims[animation_number].bboxes[selected_bbox].col = box_color;
                                }
                            }
                            reset_clicks();
                            transition = true;
                        }
                        break;

                    // Same flow as add_bbox_frame, but it is entered from the box menu and extends
                    // the box at selected_bbox instead of the newest box.
                    case intype.add_bbox_frame2:
                        is_panning = GetPanningInput();
                        return_to = intype.add_bbox_frame2;
                        UpdateAnimation();
                        DrawAnimatedCharacter_NoSelect(is_panning);
                        if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            DrawRect(box_select_rect, box_color, is_panning);
                        else if (box_ghost_rec.Width > 0 && box_ghost_rec.Height > 0)
                            DrawRect(box_ghost_rec, new Color(box_color.R,
                                    box_color.G, box_color.B, (byte)50), is_panning);
                        if (box_anims[animation_number].bboxes.Count >= 2)
                            DrawBBoxes(is_panning, 50, false);
                        text.Color = Color.LimeGreen;
                        text.DrawCenteredText(0, -s_height / 2 + 40, "4) Select new Key,  5) Left-mouse drag: new BBox to blend to");
                        text.DrawCenteredText(0, -s_height / 2 + 60, "[ < , > = edit color, 0-9 = re-assign type ]");
                        text.DrawCenteredText(0, s_height / 2 - 135, "Type of BBox: " + bbox_type_name + " " + bbox_type);
                        text.Color = Color.Red;

                        b1 = false;
                        if (box_select_rect.IsEmpty == false &&
                            text.DrawClickTextCentered(0, s_height / 2 - 195, "ADD NEXT KEY", ms.X, ms.Y, mouseClick))
                        {
                            b1 = true;
                            reset_clicks();
                            create_box_stage = 0;
                        }

                        if (text.DrawClickTextCentered(0, s_height / 2 - 165, "ALL DONE", ms.X, ms.Y, mouseClick)
                            || b1)
                        {
                            if (box_select_rect.Width > 0 && box_select_rect.Height > 0)
                            {
                                if (!b1)
                                    input_action = intype.animation_editor;
                                int ki = keyControl.current_key;
                                newbox = box_anims[animation_number].bboxes[selected_bbox];
                                newbox.col = box_color;
                                newbox.bbox_type_id = bbox_type;
                                newbox.bbox_type_name = bbox_type_name;
                                if (ki < newbox.first_key)
                                    newbox.first_key = ki;
                                if (newbox.last_key < ki)
                                    newbox.last_key = ki;
                                newbox.AddBoxKey(ki, box_select_rect);
                                box_select_rect = Rectangle.Empty;
                            }
                            else
                            {
                                input_action = intype.animation_editor;
                                if (box_anims[animation_number].bboxes.Count > 0 &&
                                    selected_bbox < box_anims[animation_number].bboxes.Count && selected_bbox >= 0 &&
                                    box_anims[animation_number].bboxes[selected_bbox].box_keys.Length > 0)
                                {
                                    box_anims[animation_number].bboxes[selected_bbox].bbox_type_id = bbox_type;
                                    box_anims[animation_number].bboxes[selected_bbox].bbox_type_name = bbox_type_name;
                                    box_anims[animation_number].bboxes[selected_bbox].col = box_color;
                                }
                            }
                            reset_clicks();
                            transition = true;
                        }
                        break;

                    // Selection view: every box is drawn at alpha 100 with DrawBBoxes' last flag
                    // set. Only the prompt is drawn in this case.
                    case intype.select_bbox:
                        is_panning = GetPanningInput();
                        return_to = intype.select_bbox;
                        UpdateAnimation();
                        DrawAnimatedCharacter_NoSelect(is_panning);
                        if (box_anims[animation_number].bboxes.Count >= 1)
                            DrawBBoxes(is_panning, 100, true);
                        text.Color = new Color(20, 255, 0, 230);
                        text.DrawCenteredText(0, -s_height / 2 + 40, "Bbox Select (click or 0-9 to pick by index)");
                        break;

                    // Remove confirmation: CANCEL is tested first, then N, then Y, so at most one
                    // of them acts per frame. Y removes the box at selected_bbox from
                    // box_anims[selected_bbox_anim].
                    case intype.remove_bbox:
                        is_panning = GetPanningInput();
                        return_to = intype.remove_bbox;
                        UpdateAnimation();
                        DrawAnimatedCharacter_NoSelect(is_panning);
                        if (box_anims[animation_number].bboxes.Count >= 1)
                            DrawBBoxes(is_panning, 150, false);
                        text.Color = new Color(20, 255, 0, 230);
                        text.DrawCenteredText(0, 0, "Remove selected BBox? (Y/N)");
                        if (text.DrawClickTextCentered(0, 40, "[CANCEL]", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.animation_editor;
                            reset_clicks();
                        }
                        else if (inp.KeyPressed(Keys.N))
                        {
                            input_action = intype.animation_editor;
                            reset_clicks();
                        }
                        else if (inp.KeyPressed(Keys.Y))
                        {
                            reset_clicks();
                            box_anims[selected_bbox_anim].bboxes.RemoveAt(selected_bbox);
                            input_action = intype.animation_editor;
                        }
                        break;

                    // Box menu: Escape leaves at once. The four buttons form an else-if chain, so
                    // at most one acts per frame. RENAME and SET TYPE / COLOR copy the box's name,
                    // type name, colour and type id into the shared edit fields, so the next
                    // screen starts from the stored values.
                    case intype.edit_bbox:
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            reset_clicks();
                            create_box_stage = 0;
                            input_action = intype.animation_editor;
                        }
                        else
                        {
                            is_panning = GetPanningInput();
                            return_to = intype.edit_bbox;
                            UpdateAnimation();
                            DrawAnimatedCharacter_NoSelect(is_panning);
                            if (box_anims[animation_number].bboxes.Count >= 2)
                                DrawBBoxes(is_panning, 150, false);
                            text.Color = new Color(20, 255, 0, 230);
                            if (text.DrawClickText(30, s_height - 280, "RENAME", ms.X, ms.Y, mouseClick))
                            {
                                input_action = intype.rename_bbox;
                                reset_clicks();
                                box_select_stage = 0;
                                bbox = box_anims[selected_bbox_anim].bboxes[selected_bbox];
                                bbox_name = bbox.name;
                                bbox_type_name = bbox.bbox_type_name;
                                box_color = bbox.col;
                                bbox_type = bbox.bbox_type_id;
                            }
                            else if (text.DrawClickText(30, s_height - 250, "SET TYPE / COLOR", ms.X, ms.Y, mouseClick))
                            {
                                input_action = intype.set_box_type;
                                reset_clicks();
                                box_select_stage = 0;
                                box_select_rect = Rectangle.Empty;
                                bbox = box_anims[selected_bbox_anim].bboxes[selected_bbox];
                                bbox_name = bbox.name;
                                bbox_type_name = bbox.bbox_type_name;
                                box_color = bbox.col;
                                bbox_type = bbox.bbox_type_id;
                            }
                            else if (text.DrawClickText(30, s_height - 220, "ADD / EDIT KEY", ms.X, ms.Y, mouseClick))
                            {
                                // ADD / EDIT KEY opens add_bbox_frame2 with last_action set to
                                // edit_bbox, last_drawn_midbox as the ghost, an empty drag rect,
                                // and box_edit_mode and transition both set.
                                input_action = intype.add_bbox_frame2;
                                last_action = intype.edit_bbox;
                                box_select_stage = 0;
                                bbox = box_anims[selected_bbox_anim].bboxes[selected_bbox];
                                bbox_name = bbox.name;
                                bbox_type_name = bbox.bbox_type_name;
                                box_color = bbox.col;
                                bbox_type = bbox.bbox_type_id;
                                box_ghost_rec = last_drawn_midbox;
                                box_select_rect = Rectangle.Empty;
                                box_edit_mode = true;
                                transition = true;
                                reset_clicks();
                            }
                            else if (text.DrawClickText(30, s_height - 160, "DONE", ms.X, ms.Y, mouseClick))
                            {
                                // DONE reloads the edit fields from the selected box only when
                                // that box belongs to the current animation, selected_bbox is
                                // non-negative and the box has keys.
                                input_action = intype.animation_editor;
                                reset_clicks();
                                box_select_stage = 0;
                                box_select_rect = Rectangle.Empty;
                                if (selected_bbox_anim == animation_number && selected_bbox >= 0 &&
                                    box_anims[animation_number].bboxes[selected_bbox].box_keys.Length > 0)
                                {
                                    bbox2 = box_anims[selected_bbox_anim].bboxes[selected_bbox];
                                    bbox_name = bbox2.name;
                                    bbox_type_name = bbox2.bbox_type_name;
                                    box_color = bbox2.col;
                                    bbox_type = bbox2.bbox_type_id;
                                }
                            }
                        }
                        break;

                    // Rename: Escape returns to the box menu without renaming. A confirmed entry
                    // is stored with SetName, and bbox_name is cleared for the next use.
                    case intype.rename_bbox:
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            reset_clicks();
                            create_box_stage = 0;
                            input_action = intype.edit_bbox;
                        }
                        else
                        {
                            text.Color = Color.Green;
                            text.DrawCenteredText(0, -20, "BBox Name:");
                            text.center_input = true;
                            if (text.Input(0, 0, ref bbox_name, 1, 20, gameTime, true))
                            {
                                box_anims[selected_bbox_anim].bboxes[selected_bbox].SetName(bbox_name);
                                bbox_name = "";
                                input_action = intype.edit_bbox;
                                create_box_stage = 0;
                                reset_clicks();
                            }
                        }
                        break;

                    // Type and colour: the box is written only when MENU is clicked. Escape leaves
                    // the box unchanged, while the edit fields keep whatever was last chosen.
                    case intype.set_box_type:
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            reset_clicks();
                            create_box_stage = 0;
                            input_action = intype.edit_bbox;
                        }
                        else
                        {
                            is_panning = GetPanningInput();
                            return_to = intype.set_box_type;
                            UpdateAnimation();
                            DrawAnimatedCharacter_NoSelect(is_panning);
                            if (box_anims[animation_number].bboxes.Count >= 1)
                                DrawBBoxes(is_panning, 150, false);
                            text.Color = Color.LimeGreen;
                            text.center_input = true;
                            text.DrawCenteredText(0, -s_height / 2 + 60, "[ < , > = edit color, 0-9 = re-assign type ]");
                            text.DrawCenteredText(0, s_height / 2 - 135, "Type of BBox: " + bbox_type_name + " " + bbox_type);
                            if (text.DrawClickTextCentered(0, s_height / 2 - 165, "MENU", ms.X, ms.Y, mouseClick))
                            {
                                bbox = box_anims[selected_bbox_anim].bboxes[selected_bbox];
                                bbox.col = box_color;
                                bbox.bbox_type_id = bbox_type;
                                bbox.bbox_type_name = bbox_type_name;
                                input_action = intype.edit_bbox;
                                reset_clicks();
                                create_box_stage = 0;
                                box_select_rect = Rectangle.Empty;
                            }
                        }
                        break;
                }
                // No scene case handles file_menu_mode, so when the menu was opened from the part
                // or bone editor the parts are drawn here and stay visible behind it.
                if (input_action == intype.file_menu_mode)
                {
                    if (last_action == intype.arrange_parts || last_action == intype.edit_bones)
                        DrawParts(false);
                }
                // Closes whichever sheetTex batch the active case left open.
                batch.End();
            }

            // --------------------------------------	
            batch.Begin(editorTex, BLEND_TYPE, SAMPLE, DepthStencilState.None, Matrix.Identity);
            // toolbar and file menu
            int startx;
            // The toolbar shows in every mode except sheet loading, filename entry, the file menu
            // and the start screen. In file_menu_mode the else branch draws the menu instead.
            if (input_action != intype.load_sheet && input_action != intype.wait_for_filename
                && input_action != intype.file_menu_mode && input_action != intype.starting_new_project)
            {
                startx = 0;
                // menu_rect is drawn dimmed at the origin and redrawn in white while hovered. A
                // click opens the file menu and saves the current mode in last_action.
                batch.Draw(menu_rect, Vector2.Zero, new Color(200, 200, 200), SpriteEffects.None);
                if (mosV.X < menu_rect.Width && mosV.Y < menu_rect.Height)
                {
                    batch.Draw(menu_rect, Vector2.Zero, Color.White, SpriteEffects.None);
                    if (mouseClick)
                    {
                        reset_clicks();
                        last_action = input_action;
                        input_action = intype.file_menu_mode;
                    }
                }
                // The tools for moving parts appear only in the part editor.
                if (input_action == intype.arrange_parts)
                {
                    DrawToolsMenu_for_arrange();
                }
                // Alt+M and End toggle the magnifier and child scaling from the keyboard; the two
                // toolbar buttons below toggle the same flags.
                if (inp.AltDown() && inp.KeyPressed(Keys.M))
                {
                    magnify = !magnify;
                }
                if (inp.KeyPressed(Keys.End))
                {
                    scale_children = !scale_children;
                }
                // Toolbar buttons are placed left to right, with startx moved past each width.
                // Example: widths 60 and 200 put the magnify button at x 260. The hover test needs
                // mosV.X strictly greater than startx and less than startx plus the button width.
                startx += menu_rect.Width + tools_rect1.Width;
                if (mosV.Y < menu_rect.Height && mosV.X < startx + magnify_rect_off.Width && mosV.X > startx)
                {
                    // A hovered button is drawn brighter than an idle one, and the on and off
                    // images differ. A click while hovered flips the flag.
                    if (magnify)
                    {
                        batch.Draw(magnify_rect_on, new Vector2(startx, 0), new Color(240, 240, 240), SpriteEffects.None);
                    }
                    else
                    {
                        batch.Draw(magnify_rect_off, new Vector2(startx, 0), new Color(230, 230, 230), SpriteEffects.None);
                    }
                    if (mouseClick)
                        magnify = !magnify;
                }
                else
                {
                    if (magnify)
                    {
                        batch.Draw(magnify_rect_on, new Vector2(startx, 0), new Color(190, 190, 190), SpriteEffects.None);
                    }
                    else
                    {
                        batch.Draw(magnify_rect_off, new Vector2(startx, 0), new Color(180, 180, 180), SpriteEffects.None);
                    }
                }
                // The scale-children button follows the magnify button and uses the same hover and
                // click rules.
                startx += magnify_rect_off.Width;
                if (mosV.Y < menu_rect.Height && mosV.X < startx + scale_children_rect_off.Width && mosV.X > startx)
                {
                    if (scale_children)
                    {
                        batch.Draw(scale_children_rect_on, new Vector2(startx, 0), new Color(250, 250, 250), SpriteEffects.None);
                    }
                    else
                    {
                        batch.Draw(scale_children_rect_off, new Vector2(startx, 0), new Color(240, 240, 240), SpriteEffects.None);
                    }
                    if (mouseClick)
                        scale_children = !scale_children;
                }
                else
                {
                    if (scale_children)
                    {
                        batch.Draw(scale_children_rect_on, new Vector2(startx, 0), new Color(190, 190, 190), SpriteEffects.None);
                    }
                    else
                    {
                        batch.Draw(scale_children_rect_off, new Vector2(startx, 0), new Color(180, 180, 180), SpriteEffects.None);
                    }
                }
            }
            else
            {
                // File menu: each row is hit-tested with MouseInRect and, when hovered,
                // highlighted by drawing a region of the editor texture over it. Clicking a row
                // sets the next mode.
                if (input_action == intype.file_menu_mode)
                {
                    batch.Draw(file_menu_rect, Vector2.Zero, Color.LightGray, SpriteEffects.None);
                    // Moving the mouse outside file_menu_rect closes the menu back to last_action.
                    // This does not happen while the export submenu is open and the mouse is over
                    // the export row or the submenu.
                    bool is_in_file_menu = true;
                    if (export_menu_open)
                    {
                        if (MouseInRect(6, 101, 280, 17) || MouseInRect(278, 101,
                            export_menu_rect.Width, export_menu_rect.Height))
                        {
                            is_in_file_menu = false;
                        }
                    }
                    if (is_in_file_menu)
                        if (mosV.X > file_menu_rect.Width || mosV.Y > file_menu_rect.Height)
                        {
                            input_action = last_action;
                        }
                    if (MouseInRect(6, 23, 265, 16))
                    {
                        batch.Draw(new Rectangle(6, 107, 265, 16), new Vector2(6, 23), Color.White, SpriteEffects.None);
                        if (mouseClick)
                        {
                            input_action = intype.starting_new_project;
                            reset_clicks();
                        }
                    }
                    if (MouseInRect(6, 39, 270, 17))
                    {
                        batch.Draw(new Rectangle(6, 123, 270, 17), new Vector2(6, 39), Color.White, SpriteEffects.None);
                        if (mouseClick)
                        {
                            input_action = intype.open_project;
                            reset_clicks();
                        }
                    }
                    // The Save and Save As rows ignore hover and clicks while first_pivot_edit is
                    // true, matching Ctrl+S. Save asks for a name when ProjectFileName is empty.
                    if (MouseInRect(6, 66, 270, 17) && !first_pivot_edit)
                    {
                        batch.Draw(new Rectangle(6, 150, 270, 17), new Vector2(6, 66), Color.White, SpriteEffects.None);
                        if (mouseClick)
                        {
                            if (ProjectFileName.Length < 1)
                            {
                                input_action = intype.save_project_as;
                                reset_clicks();
                            }
                            else
                            {
                                input_action = intype.save_project;
                                reset_clicks();
                            }
                        }
                    }
                    if (MouseInRect(6, 84, 270, 17) && !first_pivot_edit)
                    {
                        batch.Draw(new Rectangle(6, 168, 270, 17), new Vector2(6, 84), Color.White, SpriteEffects.None);
                        if (mouseClick)
                        {
                            input_action = intype.save_project_as;
                            reset_clicks();
                        }
                    }
                    // Hovering the export row opens the submenu, and export_menu_open keeps it
                    // open on later frames while the mouse stays over the slightly larger row area
                    // or the submenu. Leaving both closes it.
                    if ((MouseInRect(6, 101, 270, 17) && !first_pivot_edit) || export_menu_open == true)
                    {
                        batch.Draw(new Rectangle(6, 185, 270, 17), new Vector2(6, 101), Color.White, SpriteEffects.None);
                        batch.Draw(export_menu_rect, new Vector2(278, 101), Color.LightGray, SpriteEffects.None);
                        export_menu_open = true;
                        if (MouseInRect(6, 99, 282, 19) || MouseInRect(278, 98,
                                                          export_menu_rect.Width, export_menu_rect.Height + 4))
                        {
                            // Both export entries prepare the animation first. They rebuild the
                            // bone system; with no keys they create key 0 and make it current,
                            // otherwise they call ModifyPose(false, true). Then they enter export
                            // or export_combine.
                            if (MouseInRect(282, 104, 268, 18))
                            {
                                batch.Draw(new Rectangle(4, 387, 268, 18), new Vector2(282, 104), Color.White, SpriteEffects.None);
                                if (mouseClick)
                                {
                                    mouseClick = false;
                                    selected = -1;
                                    scale_select = -1;
                                    hovering_over = -1;
                                    isolated_arrange = -1;
                                    SetupBoneSystem();
                                    if (key_count < 1)
                                    {
                                        CreateEmptyKeyFrame(0);
                                        CopyToTemp(0);
                                        key_count = 1;
                                        keyControl.current_key = 0;
                                    }
                                    else
                                    {
                                        ModifyPose(false, true);
                                    }
                                    input_action = intype.export;
                                    reset_clicks();
                                }
                            }
                            if (MouseInRect(282, 133, 268, 18))
                            {
                                batch.Draw(new Rectangle(4, 416, 268, 18), new Vector2(282, 133), Color.White, SpriteEffects.None);
                                if (mouseClick)
                                {
                                    mouseClick = false;
                                    selected = -1;
                                    scale_select = -1;
                                    hovering_over = -1;
                                    isolated_arrange = -1;
                                    SetupBoneSystem();
                                    if (key_count < 1)
                                    {
                                        CreateEmptyKeyFrame(0);
                                        CopyToTemp(0);
                                        key_count = 1;
                                        keyControl.current_key = 0;
                                    }
                                    else
                                    {
                                        ModifyPose(false, true);
                                    }
                                    input_action = intype.export_combine;
                                    reset_clicks();
                                }
                            }
                        }
                        else
                        {
                            export_menu_open = false;
                        }
                    }
                    else
                    {
                        export_menu_open = false;
                    }
                    // The exit row goes through exit_verify, which asks about saving first.
                    if (MouseInRect(6, 128, 270, 16))
                    {
                        batch.Draw(new Rectangle(6, 212, 270, 16), new Vector2(6, 128), Color.White, SpriteEffects.None);
                        if (mouseClick)
                        {
                            input_action = intype.exit_verify;
                            reset_clicks();
                        }
                    }
                }
            }

            // allow showing connection map mode with/without character underneath
            if (input_action != intype.connection_mapper)
                show_connectmap_char = false;


            // Overlay switch: drawn on editorTex after the toolbar, so prompts, outlines, bone
            // lines and timelines appear over the scene. It runs even when inputs1 skipped the
            // scene pass.
            switch (input_action)
            {

                // With inputs1 false a save question is shown. CANCEL returns to last_action, N
                // sets inputs1 and opens the sheet loader, and Y saves first. The three tests are
                // separate ifs, so a click and a key in the same frame can both act.
                case intype.starting_new_project:
                    if (inputs1 == false)
                    {
                        text.DrawCenteredText(0, 0, "Save current project first? (Y/N)");
                        if (text.DrawClickTextCentered(0, 40, "[CANCEL]", ms.X, ms.Y, mouseClick))
                        {
                            input_action = last_action;
                            reset_clicks();
                        }
                        if (inp.KeyPressed(Keys.N))
                        {
                            inputs1 = true;
                            input_action = intype.load_sheet;
                            reset_clicks();
                        }
                        if (inp.KeyPressed(Keys.Y))
                        {
                            input_action = intype.save_project;
                            reset_clicks();
                        }
                    }
                    // The start screen has no earlier action; it keeps its two prompts instead
                    // of opening the sheet dialog at once.
                    else if (last_action != intype.none)
                    {
                        input_action = intype.load_sheet;
                        reset_clicks();
                    }
                    break;

                // N, or inputs1 being true, calls Exit(). Exit returns normally, so the rest of
                // this method still draws the frame. Y goes to save first.
                case intype.exit_verify:
                    if (inputs1 == false)
                    {
                        text.DrawCenteredText(0, 0, "Save current project first? (Y/N)");
                        if (text.DrawClickTextCentered(0, 40, "[CANCEL]", ms.X, ms.Y, mouseClick))
                        {
                            input_action = last_action;
                            reset_clicks();
                        }
                        if (inp.KeyPressed(Keys.N))
                        {
                            Exit();
                        }
                        if (inp.KeyPressed(Keys.Y))
                        {
                            input_action = intype.save_project;
                            reset_clicks();
                        }
                    }
                    else
                    {
                        Exit();
                    }
                    break;

                // N, or inputs1 being true, goes straight to load_project. Y goes to save first
                // and also sets trip_open.
                case intype.open_project:
                    if (inputs1 == false)
                    {
                        text.DrawCenteredText(0, 0, "Save current project first? (Y/N)");
                        if (text.DrawClickTextCentered(0, 40, "[CANCEL]", ms.X, ms.Y, mouseClick))
                        {
                            input_action = last_action;
                            reset_clicks();
                        }
                        if (inp.KeyPressed(Keys.N))
                        {
                            input_action = intype.load_project;
                            reset_clicks();
                        }
                        if (inp.KeyPressed(Keys.Y))
                        {
                            input_action = intype.save_project;
                            trip_open = true;
                            reset_clicks();
                        }
                    }
                    else
                    {
                        input_action = intype.load_project;
                        reset_clicks();
                    }
                    break;

                // waits for user to click
                case intype.set_pivot_points:
                    // middlecenter is a 340 by 130 box centred on the screen. The Set Pivots title
                    // and the pan hint are hidden while the cursor is inside it.
                    Rectangle middlecenter = new Rectangle(s_width / 2 - 170, s_height / 2 - 65, 340, 130);
                    if (!middlecenter.Contains(ms.Position))
                    {
                        text.DrawCenteredText(0, -10, "Set Pivots");
                    }
                    if (!middlecenter.Contains(ms.Position))
                    {
                        // SaveStates and RestoreStates bracket the smaller hint text, so the size
                        // and colour set here do not carry over to later text.
                        text.SaveStates();
                        text.Size = 0.5f;
                        text.Color = new Color(0, 150, 50, 150);
                        text.DrawCenteredText(0, 30, "(Hold Space To Pan With Mouse)");
                        if (pan_offset != Vector2.Zero)
                            text.DrawCenteredText(0, 50, "Pan Pos: " + pan_offset);
                        text.RestoreStates();
                    }

                    is_panning = GetPanningInput();
                    if (is_panning == true)
                        GetMousePan();
                    // Each part is outlined, red for i_red with its name at the top right. A
                    // crosshair marks each pivot at pivot plus rect position, shifted up and left
                    // by 8 and down by the sheet's 20, plus pan_offset while panning. A final
                    // crosshair follows the mouse.
                    for (var i = 0; i < cnt; i++)
                    {
                        if (i_red == i)
                        {
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                            batch.DrawString(parts[i].name, new Vector2(s_width - 120, 50), new Color(0, 255, 0, 200), Alignment.RightAlign);
                        }
                        else
                        {
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                        }
                        if (is_panning)
                            batch.Draw(crosshairRect, new Vector2(parts[i].pivot.X + parts[i].rect.X - 8 + pan_offset.X,
                                parts[i].pivot.Y + parts[i].rect.Y - 8 + 20 + pan_offset.Y), Color.GhostWhite, SpriteEffects.None);
                        else
                            batch.Draw(crosshairRect, new Vector2(parts[i].pivot.X + parts[i].rect.X - 8,
                                parts[i].pivot.Y + parts[i].rect.Y - 8 + 20), Color.GhostWhite, SpriteEffects.None);
                    }
                    batch.Draw(crosshairRect, mosV - new Vector2(8, 8), Color.White, SpriteEffects.None);
                    text.Color = Color.OrangeRed;
                    // Done returns to the part editor with the pan cleared and plays open_snd. It
                    // also sets previousScrollValue to the wheel's current value, so the next
                    // wheel change is measured from here.
                    if (text.DrawClickTextCentered(0, h_height - 60, "Done", ms.X, ms.Y, mouseClick))
                    {
                        pan_offset = Vector2.Zero;
                        input_action = intype.arrange_parts;
                        open_snd.Play(0.5f, 0, 0);
                        previousScrollValue = Mouse.GetState().ScrollWheelValue;
                        mouseClick = false;
                        // On the first pivot edit, each part's offset is moved by its pivot once,
                        // and first_pivot_edit is cleared, which allows saving again. Example:
                        // offset (10,0) with pivot (16,24) becomes (26,24).
                        if (first_pivot_edit)
                        {
                            for (var i = 0; i < cnt; i++)
                                parts[i].offset = parts[i].offset + parts[i].pivot;
                            first_pivot_edit = false;
                        }
                    }
                    text.Color = Color.LimeGreen;
                    break;

                //---
                // bone editor
                case intype.edit_bones:
                    // Bone overlay: or3 is the loose end of the bone being placed, the mouse or
                    // the panned mouse. Each parented part draws a bone to its parent and clears
                    // the parent's temp_point. A part whose temp_point has both X and Y non-zero
                    // draws a bone to that point. Because clearing happens inside this loop, a
                    // parent with a lower index than its child has already drawn its temp bone
                    // this frame.
                    Vector2 or3 = mosV;
                    is_panning = GetPanningInput();
                    if (is_panning)
                    {
                        GetMousePan();
                        or3 = pan_mosV;
                    }

                    for (var i = 0; i < cnt; i++)
                    {
                        if (parts[i].parent >= 0)
                        {
                            DrawConnectingBone(i, parts[i].parent, is_panning);
                            parts[parts[i].parent].temp_point = Vector2.Zero;
                        }
                        if (parts[i].temp_point.X != 0 && parts[i].temp_point.Y != 0)
                        {
                            DrawBoneToPoint(i, parts[i].temp_point, is_panning);
                        }
                    }

                    // While a child is being picked, a bone runs from current_parent to the
                    // cursor.
                    if (bone_mode == EditBone.pick_child)
                    {
                        DrawBoneToPoint(current_parent, or3, is_panning);
                    }
                    break;

                // Blend step 2 shows the timeline for choosing the start key. DONE clears both
                // blend keys, restores the pan saved by Ctrl+K and returns to the animation
                // editor.
                case intype.key_blend2:
                    DrawTimeLine2();
                    text.Color = Color.GreenYellow;
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the START key to blend from.");
                    if (DEPTH_ONLY)
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "[ Layer depth only ]");
                    text.Color = Color.Red;
                    if (text.DrawClickTextCentered(0, s_height / 2 - 140, "DONE", ms.X, ms.Y, mouseClick))
                    {
                        reset_clicks();
                        input_action = intype.animation_editor;
                        text.Color = Color.Green;
                        blend_key1 = -1;
                        blend_key2 = -1;
                        pan_offset = store_pan_offset;
                    }
                    break;

                // Blend step 3's DONE does the same and also turns DEPTH_ONLY off. The hint text
                // changes with DEPTH_ONLY.
                case intype.key_blend3:
                    DrawTimeLine2();
                    text.Color = Color.Red;
                    if (text.DrawClickTextCentered(0, s_height / 2 - 140, "DONE", ms.X, ms.Y, mouseClick))
                    {
                        reset_clicks();
                        input_action = intype.animation_editor;
                        text.Color = Color.Green;
                        blend_key1 = -1;
                        blend_key2 = -1;
                        pan_offset = store_pan_offset;
                        DEPTH_ONLY = false;
                    }
                    text.Color = Color.Orange;
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the next key to blend to.");
                    text.Color = Color.Orange;
                    if (DEPTH_ONLY)
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN,
                            "Depths will be copied between any selected keys after first key (left-most).");
                    else
                        text.DrawCenteredText(0, s_height / 2 - MAX_CHILDREN, "(Hold letter O to duplicate layer order across keys)");
                    text.Color = Color.Red;
                    break;

                // Animation editor overlay. last_action is set every frame, so the file menu and
                // the colour helper return here.
                case intype.animation_editor:
                    last_action = intype.animation_editor;
                    DrawToolsMenu();
                    DrawTimeLine();
                    // Boxes are drawn only when show_bboxes is on, animation_number is below 1000
                    // and within box_anims, and that animation has boxes; the range checks keep
                    // the index valid.
                    if (show_bboxes)
                    {
                        if (animation_number < 1000 && box_anims.Count > animation_number)
                        {
                            if (box_anims[animation_number].bboxes.Count > 0)
                                DrawBBoxes(is_panning, 255, false);
                        }
                    }

                    // The editor-switch buttons clear the stacks and reset selection. Move Parts
                    // also zeroes the pan, and Bones Editor sets pick_parent when a root part
                    // exists.
                    if (text.DrawClickText(s_width - 260, s_height - 200, "Bones Editor", ms.X, ms.Y, mouseClick))
                    {
                        clear_stacks();
                        input_action = intype.edit_bones;
                        mouseClick = false;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                        current_parent = -1;
                        if (root_select > -1)
                            bone_mode = EditBone.pick_parent;
                    }

                    if (text.DrawClickText(s_width - 260, s_height - 170, "Move Parts", ms.X, ms.Y, mouseClick))
                    {
                        clear_stacks();
                        input_action = intype.arrange_parts;
                        pan_offset = Vector2.Zero;
                        mouseClick = false;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                    }

                    if (text.DrawClickText(s_width - 260, s_height - 140, "Pivot Editor", ms.X, ms.Y, mouseClick))
                    {
                        clear_stacks();
                        input_action = intype.set_pivot_points;
                        mouseClick = false;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                    }

                    // options switches between a single Part Options entry and a column of part
                    // tools. The picker tools save and zero the pan so their modes start unpanned.
                    // Colors also sets last_action and clears isolated_part, and choose_color
                    // returns to last_action.
                    if (options == OptionType.part_options)
                    {
                        if (text.DrawClickText(10, s_height - 140, "Part Swap", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.swap_parts;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }
                        if (text.DrawClickText(10, s_height - 170, "Pick Part", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.pick_part;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        if (text.DrawClickText(10, s_height - 200, "Add/Remove", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.part_visibility;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        if (text.DrawClickText(10, s_height - 230, "Colors", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.set_color;
                            last_action = intype.animation_editor;
                            isolated_part = -1;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        if (text.DrawClickText(10, s_height - 260, "Hide/Show", ms.X, ms.Y, mouseClick))
                        {
                            input_action = intype.part_hide_show;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                            store_pan_offset = pan_offset;
                            pan_offset = Vector2.Zero;
                        }
                        if (text.DrawClickText(10, s_height - 290, "Options: [X]", ms.X, ms.Y, mouseClick))
                        {
                            options = OptionType.none;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }
                        text.dark_border = false;
                        text.DrawText(10, s_height - 280, "-----------");
                        text.dark_border = true;
                    }
                    else
                    {
                        if (text.DrawClickText(10, s_height - 140, "Part Options", ms.X, ms.Y, mouseClick))
                        {
                            options = OptionType.part_options;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }
                    }

                    // In the animation editor, isolation uses isolated_part rather than
                    // isolated_arrange; this button clears it.
                    if (isolated_part >= 0)
                    {
                        if (text.DrawClickTextCentered(0, s_height / 3, "Click HERE when done with isolated part",
                            ms.X, ms.Y, mouseClick))
                        {
                            isolated_part = -1;
                            mouseClick = false;
                            selected = -1;
                            scale_select = -1;
                            hovering_over = -1;
                        }
                    }

                    // Help toggles a list of key bindings. The current key number is drawn at x
                    // 135 in the smaller size, inside a SaveStates/RestoreStates pair.
                    if (text.DrawClickText(s_width - 160, 10, "Help", ms.X, ms.Y, mouseClick))
                        showHelp = !showHelp;
                    text.SaveStates();
                    text.Size = 0.5f;
                    text.DrawText(135, (int)(s_height - (MAX_CHILDREN)), keyControl.current_key.ToString());
                    if (showHelp)
                    {
                        text.Size = 0.5f;
                        text.Color = Color.BurlyWood;
                        text.DrawText(s_width - 500, 10, "Hold M = move only");
                        text.DrawText(s_width - 500, 30, "Alt+Q = reset pos");
                        text.DrawText(s_width - 500, 50, "Alt+R = reset rot");
                        text.DrawText(s_width - 500, 70, "Alt+S = reset size");
                        text.DrawText(s_width - 500, 90, "Shift+R-mouse = scale evenly");
                        text.Color = Color.Orange;
                        text.DrawText(s_width - 500, 110, "Alt+V(mid mouse click) = vertex animation");
                        text.DrawText(s_width - 500, 130, "Alpha: Hold L-mouse on edge and use - +");
                        text.Color = Color.Red;
                        text.DrawText(s_width - 500, 150, "R-Mouse + drag = move keyframe");
                        text.DrawText(s_width - 500, 170, "Shift R-Mouse + drag = copy keyframe");
                        text.Color = Color.Lime;
                        text.DrawText(s_width - 500, 190, "Ctr+Alt+Shift+numpad = move root origin");
                    }
                    text.RestoreStates();
                    break;

                //---
                // pick the part to replace
                case intype.swap_parts:
                    // Escape cancels the swap from its first step.
                    is_panning = false;
                    if (pan_offset != Vector2.Zero)
                    {
                        is_panning = true;
                        GetMousePan();
                    }
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the part you'd like to replace");
                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = intype.animation_editor;
                    }
                    break;

                //---
                // pick the replacing part
                case intype.swap_parts2:
                    // The second swap step outlines every part, red for i_red.
                    is_panning = false;
                    if (pan_offset != Vector2.Zero)
                    {
                        is_panning = true;
                        GetMousePan();
                    }
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the part you want to use");

                    for (var i = 0; i < cnt; i++)
                    {
                        if (i_red == i)
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                    }
                    break;

                //---
                // select part to copy a key for
                case intype.copy_key_for_part:
                    // The copy and blend pickers outline parts already chosen in red, so several
                    // parts picked with Ctrl held stay visible.
                    is_panning = false;
                    if (pan_offset != Vector2.Zero)
                    {
                        is_panning = true;
                        GetMousePan();
                    }

                    for (var i = 0; i < cnt; i++)
                    {
                        if (keycopy_index.Contains(i))
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                    }
                    break;

                //---
                // select part to map a key to
                case intype.key_blend:
                    is_panning = false;
                    if (pan_offset != Vector2.Zero)
                    {
                        is_panning = true;
                        GetMousePan();
                    }
                    for (var i = 0; i < cnt; i++)
                    {
                        if (keyblend_index.Contains(i))
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                    }
                    break;

                // part find in order to modify pose	
                case intype.pick_part:
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the part you'd like to work on");
                    break;

                //--
                // additive picker
                case intype.additive_picker:
                    // Additive DONE returns to the part editor. The two instructions describe left
                    // and right clicks, which are not read in this case.
                    if (text.DrawClickTextCentered(0, s_height / 2 - 120, "DONE", ms.X, ms.Y, mouseClick))
                    {
                        mouseClick = false;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                        input_action = intype.arrange_parts;
                        reset_clicks();
                    }
                    text.DrawCenteredText(0, s_height / 2 - 90, "Left Click:  set part to use Additive BlendState");
                    text.DrawCenteredText(0, s_height / 2 - 70, "[additive will be seen in animation editor]");
                    text.Color = Color.LimeGreen;
                    text.DrawCenteredText(0, s_height / 2 - 50, "Right Click:  set part to use for Particle Effect");
                    text.Color = Color.Red;
                    break;

                //---
                // part finder helper for arranging parts
                case intype.arrange_picker:
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the part you'd like to work on");
                    break;

                //---
                // part finder helper for bones
                case intype.bone_picker:
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click the part you'd like to work on");
                    break;

                //---
                // connection map
                case intype.connection_mapper:
                    // Map overlay: every part gets an outline and a gray crosshair. Each parent
                    // link draws the map bone, plus the normal bone when the character is shown.
                    // For a part with a temp_point, zv is its own pivot in screen terms with the
                    // sheet offset and pan already added, so DrawBoneTo_MAP_Point is told not to
                    // pan again.
                    Vector2 or4 = mosV;
                    is_panning = GetPanningInput();
                    if (is_panning)
                    {
                        GetMousePan();
                        or4 = pan_mosV;
                    }
                    for (var i = 0; i < cnt; i++)
                    {
                        if (i_red == i)
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                        if (is_panning)
                            batch.Draw(crosshairRect, new Vector2(parts[i].pivot.X + parts[i].rect.X - 8,
                                parts[i].pivot.Y + parts[i].rect.Y - 8 + 20) + pan_offset, new Color(0.5f, 0.5f, 0.5f, 0.5f), SpriteEffects.None);
                        else
                            batch.Draw(crosshairRect, new Vector2(parts[i].pivot.X + parts[i].rect.X - 8,
                                parts[i].pivot.Y + parts[i].rect.Y - 8 + 20), new Color(0.5f, 0.5f, 0.5f, 0.5f), SpriteEffects.None);
                    }

                    for (var i = 0; i < cnt; i++)
                    {
                        if (parts[i].parent >= 0)
                        {
                            if (show_connectmap_char)
                                DrawConnectingBone(i, parts[i].parent, is_panning);
                            DrawConnecting_MAP_Bone(i, parts[i].parent, is_panning);
                            parts[parts[i].parent].temp_point = Vector2.Zero;
                        }
                        if (parts[i].temp_point.X != 0 && parts[i].temp_point.Y != 0)
                        {
                            int n1;
                            Vector2 zv;
                            n1 = parts[i].parent;
                            zv = new Vector2(parts[i].rect.X + parts[i].pivot.X, parts[i].rect.Y
                                + parts[i].pivot.Y + 20);
                            if (is_panning)
                            {
                                zv = zv + pan_offset;
                            }
                            DrawBoneTo_MAP_Point(n1, zv, false);
                        }
                    }

                    if (bone_mode == EditBone.pick_child)
                        DrawBoneTo_MAP_Point(current_parent, or4, is_panning);
                    text.DrawText(s_width - 280, s_height - 100, "( Space to pan )");
                    text.DrawText(s_width - 280, s_height - 70, "( TAB - hide/show )");

                    // Tab toggles show_connectmap_char, and the flag is cleared whenever any other
                    // mode is active.
                    if (inp.KeyPressed(Keys.Tab))
                    {
                        show_connectmap_char = !show_connectmap_char;
                    }

                    // DONE returns to the mode that opened the map and restores its pan.
                    if (text.DrawClickTextCentered(0, s_height / 2 - 100, "DONE", ms.X, ms.Y, mouseClick))
                    {
                        mouseClick = false;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                    }
                    break;


                //---
                // a part to be a parent to another
                case intype.set_parent:
                    // The prompt depends on whether a child part has been chosen yet, that is
                    // whether isolated_part is at least 0.
                    if (isolated_part < 0)
                        text.DrawCenteredText(0, s_height / 2 - 100, "Click part you want to set parent for.");
                    else
                        text.DrawCenteredText(0, s_height / 2 - 100, "Click on parent. (escape = cancel  [Delete = remove parenting].");
                    break;

                //---
                // set a color for a part
                case intype.set_color:
                    text.DrawCenteredText(0, s_height / 2 - 100, "Click part you want to set color for.");
                    text.DrawCenteredText(0, s_height / 2 - 70, "(Ctrl-A = Color-All)");
                    break;

                //---
                // pick a color
                case intype.choose_color:
                    // DONE writes red_sel, green_sel, blue_sel and alpha_sel into every pose when
                    // isolated_part is above 99999, and otherwise into that part's pose only. It
                    // then returns to last_action with the saved pan.
                    DrawColorPicker();
                    text.DrawCenteredText(0, s_height / 2 - 100, "Pick a color.");
                    if (text.DrawClickTextCentered(0, s_height / 2 - 130, "DONE", ms.X, ms.Y, mouseClick))
                    {
                        if (isolated_part > 99999)
                        {
                            for (i3 = 0; i3 < cnt; i3++)
                            {
                                pose[i3].red = red_sel;
                                pose[i3].green = green_sel;
                                pose[i3].blue = blue_sel;
                                pose[i3].alpha = alpha_sel;
                            }
                        }
                        else
                        {
                            pose[isolated_part].red = red_sel;
                            pose[isolated_part].green = green_sel;
                            pose[isolated_part].blue = blue_sel;
                            pose[isolated_part].alpha = alpha_sel;
                        }
                        mouseClick = false;
                        isolated_part = -1;
                        selected = -1;
                        scale_select = -1;
                        hovering_over = -1;
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                    }
                    break;

                //---
                // select parts to have animate or not during editing
                case intype.part_visibility:
                    // Add/remove picker overlay: a part with no parent that is not root_select
                    // gets a red cross. The cross positions add pan_offset directly.
                    is_panning = GetPanningInput();
                    if (is_panning)
                    {
                        GetMousePan();
                        or4 = pan_mosV;
                    }
                    for (var i = 0; i < cnt; i++)
                    {
                        if (i_red == i)
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                        if (parts[i].parent < 0 && i != root_select)
                        {
                            batch.DrawLine(pixel, new Vector2(parts[i].rect.X, parts[i].rect.Y + 20) + pan_offset, new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + parts[i].rect.Height + 20) + pan_offset, Color.Red, 2);
                            batch.DrawLine(pixel, new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + 20) + pan_offset, new Vector2(parts[i].rect.X, parts[i].rect.Y + parts[i].rect.Height + 20) + pan_offset, Color.Red, 2);
                        }
                    }
                    break;

                //---
                // select parts to hide/show
                case intype.part_hide_show:
                    // Parts whose pose alpha is below 0.4 are crossed out; for example, alpha 0.3
                    // is crossed and 0.5 is not.
                    or4 = mosV;
                    is_panning = GetPanningInput();
                    if (is_panning)
                    {
                        GetMousePan();
                        or4 = pan_mosV;
                    }
                    for (var i = 0; i < cnt; i++)
                    {
                        if (i_red == i)
                            DrawRect(parts[i].rect, Color.Red, is_panning);
                        else
                            DrawRect(parts[i].rect, Color.GhostWhite, is_panning);
                        if (pose[i].alpha < 0.4f)
                        {
                            if (is_panning)
                            {
                                batch.DrawLine(pixel, new Vector2(parts[i].rect.X, parts[i].rect.Y + 20) + pan_offset, new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + parts[i].rect.Height + 20) + pan_offset, Color.Red, 2);
                                batch.DrawLine(pixel, new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + 20) + pan_offset, new Vector2(parts[i].rect.X, parts[i].rect.Y + parts[i].rect.Height + 20) + pan_offset, Color.Red, 2);
                            }
                            else
                            {
                                batch.DrawLine(pixel, new Vector2(parts[i].rect.X, parts[i].rect.Y + 20), new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + parts[i].rect.Height + 20), Color.Red, 2);
                                batch.DrawLine(pixel, new Vector2(parts[i].rect.X + parts[i].rect.Width, parts[i].rect.Y + 20), new Vector2(parts[i].rect.X, parts[i].rect.Y + parts[i].rect.Height + 20), Color.Red, 2);
                            }
                        }
                    }
                    break;

                //---
                // select bbox
                case intype.select_bbox:
                    // j keeps animation_number from before DrawToolsMenu and DrawTimeLine run. If
                    // the number changed, selected_bbox is fitted to the new animation: -1 for no
                    // boxes, 0 for one, and otherwise clamped to the last index. Example: three
                    // boxes with selected_bbox 5 give 2.
                    last_action = intype.animation_editor;
                    j = animation_number;
                    DrawToolsMenu();
                    DrawTimeLine();
                    selected_bbox_anim = animation_number;
                    if (j != animation_number)
                    {
                        k = box_anims[animation_number].bboxes.Count;
                        if (k < 1)
                        {
                            selected_bbox = -1;
                        }
                        else if (k < 2)
                        {
                            selected_bbox = 0;
                        }
                        else if (selected_bbox >= k)
                             selected_bbox = k - 1;
                    }
                    break;

                //---
                // create bbox
                case intype.create_bbox:
                // The box creation modes show the tools and timeline so the current key can be
                // changed. add_bbox_frame2 sets last_action to edit_bbox, so the file menu returns
                // to the box menu.
                case intype.add_bbox_frame:
                case intype.add_bbox_frame2:
                    last_action = intype.animation_editor;
                    if (input_action == intype.add_bbox_frame2)
                        last_action = intype.edit_bbox;
                    DrawToolsMenu();
                    DrawTimeLine();
                    break;

                //---
                // edit bbox
                case intype.edit_bbox:
                    // Box editing shows its own box timeline instead of the normal tools and
                    // timeline.
                    last_action = intype.animation_editor;
                    DrawBoxTimeLine();
                    break;

                case intype.set_box_type:
                    last_action = intype.edit_bbox;
                    break;
            }

            // error_show counts frames: show_error stays on screen for that many Draw calls.
            // Example: a value of 120 shows the message for 120 frames.
            if (error_show > 0)
            {
                text.DrawCenteredText(0, 0, show_error);
                error_show--;
            }

            // Closes the last editor batch, switches back to the back buffer, and copies the whole
            // target to it with opaque blending.
            batch.End();
            graphics.GraphicsDevice.SetRenderTarget(null);
            graphics.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            spriteBatch.Draw(renderTarget, new Rectangle(0, 0, s_width, s_height), Color.White);
            // Magnifier: in the listed modes, with the mouse below y 20, a 100 by 100 area around
            // the cursor is clipped to the screen and drawn as a 200 by 200 inset. Example: mouse
            // (30,400) on a 1280 by 720 screen gives source (0,350,80,100) and inset
            // (0,300,200,200), so the clipped area is stretched.
            if (magnify)
            {
                bool do_blowup = false;
                if (input_action == intype.animation_editor || input_action == intype.arrange_parts ||
                    input_action == intype.edit_bones || input_action == intype.starting_new_project 
                    || input_action == intype.set_pivot_points || input_action == intype.vertex_animation 
                    || input_action == intype.setup_style_part || input_action == intype.connection_mapper)
                {
                    do_blowup = true;
                }
                if (ms.Y > 20)
                {
                    if (do_blowup)
                    {
                        int left, top, right, bottom;
                        left = ms.X - 50;
                        top = ms.Y - 50;
                        right = ms.X + 50;
                        bottom = ms.Y + 50;
                        if (left < 0)
                            left = 0;
                        if (top < 0)
                            top = 0;
                        if (right >= s_width)
                            right = s_width - 1;
                        if (bottom >= s_height)
                            bottom = s_height - 1;
                        int width = right - left;
                        int height = bottom - top;
                        // The inset centre is clamped to x between 100 and s_width - 200 and y
                        // between 100 and s_height - 300, which keeps the 200-pixel inset on
                        // screen.
                        int mx = (int)MathHelper.Clamp(ms.X, 100, s_width - 200);
                        int my = (int)MathHelper.Clamp(ms.Y, 100, s_height - 300);
                        spriteBatch.Draw(renderTarget, new Rectangle(mx - 100, my - 100, 200, 200),
                            new Rectangle(left, top, width, height), Color.White);
                    }
                }
            }
            spriteBatch.End();
            // The current keyboard and mouse states become the previous ones for next frame's
            // comparisons.
            old_kb = kb;
            old_ms = ms;
            // Click flags are cleared so a click is acted on in one frame only.
            mouseClick = false;
            leftClick = false;

            // base.Draw draws the game's registered drawable components after the editor frame.
            base.Draw(gameTime);
        }
    }
}
