/*
 * Runs one frame of an interactive sprite-rig editor. Each call reads keyboard and mouse while
 * ApplicationIsActivated() is true and derives per-frame flags such as ctrl_down, undo and
 * leftClick. It then dispatches on input_action, a state field that picks the single editing mode
 * that handles the frame. Command states call a routine once and move to a wait state, which acts
 * only when the shared done flag turns true, so file work spans several frames. Editing states
 * change parts (the arranged model), pose (the working pose of the animation editor), keys,
 * drawOrder, background placement or hit boxes, and push earlier values on stacks that the Ctrl+Z
 * branches pop in a matching order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Linq;
using System.IO;

namespace MeoMotion
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {

        /// <summary>
        /// Per-frame entry point called by the framework's game loop. Only one case of the switch
        /// runs per call, so a new input_action assigned inside a case is first handled on the next
        /// frame.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // These locals start fresh every frame. As a result undo lasts for one frame only: a
            // Ctrl+Z that the current state does not consume is dropped. An idx of -1 means no
            // part was found under the cursor.
            bool pan = false;
            bool ctrl_down = false;
            bool undo = false;
            int idx = -1;

            // When the window is not active, kb and ms are not read again and keep the states
            // captured on the last active frame. A key or button held at the moment focus was lost
            // therefore still counts as held in every check below.
            window_has_focus = ApplicationIsActivated();
            if (window_has_focus)
            {
                kb = Keyboard.GetState();
                ms = Mouse.GetState();
                
            }
            // mosV is rebuilt from ms every frame. Several states then nudge it with the arrow
            // keys and warp the real cursor to match, so the next frame reads the nudged position
            // back from the mouse.
            mosV = new Vector2(ms.X, ms.Y);

            // Right Shift plus Escape requests exit. Exit() does not end this call, so the rest of
            // the frame still runs, and a state that handles Escape may also react to the same
            // press.
            if (kb.IsKeyDown(Keys.RightShift) && kb.IsKeyDown(Keys.Escape))
            {
                Exit();
            }
                                   
            

            // ctrl_down copies inp.ControlDown() for the undo test below. undo becomes true only
            // on a frame in which Z is pressed while Control is down.
            if (inp.ControlDown() == true)
            {
                ctrl_down = true;
            }

            if (ctrl_down && inp.KeyPressed(Keys.Z))
            {
                undo = true;
            }

           
            // mouseClick and leftClick both follow inp.LeftMouseClick() each frame. The states
            // below read leftClick, which the next check can cancel, while mouseClick keeps the
            // unfiltered result.
            if (inp.LeftMouseClick())
            {
                mouseClick = true;
                leftClick = true;
            }
            else
            {
                mouseClick = false;
                leftClick = false;
            }

            // A click that was over click text is removed from leftClick for this frame, so the
            // same click does not also pick or link a part. The flag is cleared right after and
            // has to be set again before it can suppress another click.
            if (text.was_over_click_text)
            {
                leftClick = false;
            }
            text.was_over_click_text = false;

            // inputs1 is cleared once a sheet and its rectangles have been loaded (see
            // wait_for_filename). From then on, transformed parts are recalculated at the start of
            // every frame, before any state edits them.
            if (inputs1 == false)
            {
                CalculateTransformedParts();
            }


            // Holding M sets move_only for this frame only. The animation editor uses it to keep
            // mov_selected after the left button is released and to block the z-order keys.
            if (inp.KeyDown(Keys.M))
            {
                move_only = true;
            }
            else
            { 
                move_only = false; 
            }

            // move_by_arrows is true only while the left button was down on both this frame and
            // the previous one, that is, from the second frame of a held drag onward. The frame of
            // the press itself leaves it false.
            if (ms.LeftButton == ButtonState.Pressed && old_ms.LeftButton == ButtonState.Pressed)
            { 
                move_by_arrows = true; 
            }
            else { move_by_arrows = false; }


            // input centric main loop

            switch (input_action)
            {
                // Each command state runs its routine once and switches straight to a matching
                // wait state, so the routine is not repeated on following frames.
                case intype.save_project_as:
                    SaveProjectAs();
                    input_action = intype.wait_for_filename_save;
                    break;


                // done is cleared before ExportAs is called, so the wait state proceeds only once
                // done is set true again after this point.
                case intype.export_combine:
                    done = false;   // hack, hack
                    input_action = intype.wait_for_filename_combine;
                    ExportAs();
                    break;


                // Same sequence as the combined export, but it leads to wait_for_filename_export,
                // which writes with Export() and does not test for matches first.
                case intype.export:
                    done = false;   // hack, hack
                    input_action = intype.wait_for_filename_export;
                    ExportAs();
                    break;

                

                // With no project file name yet, saving falls back to the save-as path and its
                // wait state. Otherwise SaveProject() runs directly, and this case leaves
                // input_action unchanged.
                case intype.save_project:
                    
                    if (ProjectFileName.Length < 1)
                    {
                        SaveProjectAs();
                        input_action = intype.wait_for_filename_save;
                    }
                    else
                    {
                        SaveProject();  
                    }
                    break;


               

               

                // LoadProject() is called once, and the wait state reads the project when done
                // turns true.
                case intype.load_project:
                    LoadProject();
                    input_action = intype.wait_for_filename_open;
                    break;

                // The project is cleared and cnt goes back to 0, so the rectangle loader in
                // wait_for_filename fills parts from index 0 and does not append to an old model.
                case intype.load_sheet:
                    reset_project_variables();  // needed?
                    ClearProject();
                    LoadSpriteSheet();
                    input_action = intype.wait_for_filename;
                    cnt = 0;
                    break;


                // Same reset as load_sheet, but the sheet is first built from a folder.
                // wait_for_MakeSpriteSheet_folder then hands the resulting image to the normal
                // sheet loader.
                case intype.make_sheet_new_project:
                    reset_project_variables();  // needed?
                    ClearProject();
                    MakeSpriteSheet_GetFiles();
                    input_action = intype.wait_for_MakeSpriteSheet_folder;
                    cnt = 0;
                    break;

                // ImportBackground() is called once. The wait state below turns the chosen file
                // into backgroundTex.
                case intype.import_background:
                    ImportBackground();
                    input_action = intype.wait_for_filename_import_background;
                    break;
                
                    
                //---------------

                case intype.wait_for_filename_open:

                    // done is consumed before the name is checked. An empty ProjectFileName
                    // therefore reads nothing, and the case does not change input_action, so it
                    // keeps waiting for the next done. After a read, the project's folder is kept
                    // in RecentProjectFolder.
                    if (done == true)
                    {
                        done = false;
                        if (ProjectFileName.Length > 0)
                        {
                            ReadProject();
                            RecentProjectFolder = Path.GetDirectoryName(ProjectFileName);
                            Console.WriteLine("recent project=" + RecentProjectFolder);
                        }
                        
                    }
                    
                    break;


                // When done turns true, three steps run in order: the project folder is recorded,
                // the project is saved, and the recent folders are stored. The stored folder is
                // therefore the one just used.
                case intype.wait_for_filename_save:
                    if (done == true)
                    {
                        done = false;
                        RecentProjectFolder = Path.GetDirectoryName(ProjectFileName);
                        Console.WriteLine("recent project=" + RecentProjectFolder);
                        SaveProject();
                        StoreRecentFolders();
                    }

                    break;


                // Same pattern as the project save, using ExportFileName and RecentExportFolder.
                case intype.wait_for_filename_export:

                    if (done == true)
                    {
                        done = false;
                        RecentExportFolder = Path.GetDirectoryName(ExportFileName);
                        Console.WriteLine(RecentExportFolder);
                        Export();
                        StoreRecentFolders();
                    }

                    break;


                // str_report starts as "ok", so the later comparison only fails when
                // ExportCombine() returns something else. If TestExportForMatches() is true, the
                // choice is deferred to determine_export_type. Otherwise the combine runs at once,
                // and any report other than "ok" switches to no_combine.
                case intype.wait_for_filename_combine:

                    if (done == true)
                    {

                        done = false;
                        str_report = "ok";
                        RecentExportFolder = Path.GetDirectoryName(ExportFileName);
                        Console.WriteLine(RecentExportFolder);
                        if (TestExportForMatches() == true)
                        {
                            input_action = intype.determine_export_type;
                        }
                        else
                        {
                            str_report = ExportCombine();
                            if (str_report != "ok") { input_action = intype.no_combine; }
                        }
                        StoreRecentFolders();
                    }

                    break;


                // Waits for a key: X overwrites with ExportOverwrite(), A combines with
                // ExportCombine(), and Escape returns to last_action. str_report is reset to "ok"
                // each frame, so it holds a failure text only on the frame whose export returned
                // one. The X and A checks are separate ifs, so both run if both keys are pressed
                // in the same frame.
                case intype.determine_export_type:
                    str_report = "ok";
                    if (inp.KeyPressed(Keys.X))
                    {
                        str_report = ExportOverwrite();
                        if (str_report != "ok") { input_action = intype.no_combine; }
                    }
                    if (inp.KeyPressed(Keys.A))
                    {
                        str_report = ExportCombine();
                        if (str_report != "ok") { input_action = intype.no_combine; }
                    }
                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = last_action;
                        reset_clicks();
                    }
                    break;


                // An empty BackgroundFileName returns to last_action. Otherwise the image becomes
                // backgroundTex, background_loaded is set, and the editor moves straight into
                // position_background.
                case intype.wait_for_filename_import_background:

                    if (done == true)
                    {
                        done = false;
                        if (BackgroundFileName.Length > 0)
                        {
                            // The stream is closed right after the texture is created, or when
                            // the image fails to load, so the file is not kept locked.
                            using (FileStream fileStream = new FileStream(BackgroundFileName, FileMode.Open))
                                backgroundTex = Texture2D.FromStream(this.GraphicsDevice, fileStream);

                            background_loaded = true;
                            input_action = intype.position_background;
                        }
                        else
                        {
                            input_action = last_action;
                        }


                    }

                    break;


                // done is not cleared here, so MakeSpriteSheet() is called again every frame until
                // it returns true. After that, a report other than "ok" falls back to load_sheet.
                // An "ok" report copies image_filename into fileStr and leaves done true, so
                // wait_for_filename loads that image on the very next frame.
                case intype.wait_for_MakeSpriteSheet_folder:

                    if (done == true)  // actually a folder name here
                    {
                        if (MakeSpriteSheet() == true)
                        {
                            if (str_report != "ok")
                            {
                                input_action = intype.load_sheet;
                            }
                            else
                            {
                                done = true;
                                input_action = intype.wait_for_filename;
                                fileStr = image_filename;
                            }
                        }
                    }

                    break;


                // Loads a sheet image together with its rectangle list, which is the same path
                // with the extension changed to .txt; for example "hero.png" becomes "hero.txt".
                // If that file is missing, an error text is set, the state goes to none, and the
                // image is not loaded.
                case intype.wait_for_filename:
                    if (done == true)
                    {
                        
                        open_snd.Play(0.4f, 0, 0);
                        image_filename = fileStr;
                        //In here we need to load the TXT file and load all the rectangle data
                        txtFile = Path.ChangeExtension(image_filename, ".txt");

                        done = false;

                        if (File.Exists(txtFile) == false)
                        {
                            error_show = 300;
                            show_error = "Could not find TXT file containing rectangles for sprite-sheet.";
                            input_action = intype.none;
                        }
                        else
                        {
                            using (FileStream fileStream = new FileStream(image_filename, FileMode.Open))
                                sheetTex = Texture2D.FromStream(this.GraphicsDevice, fileStream);

                            // The selection indices are reset because the parts they referred to
                            // are about to be overwritten from cnt onward.
                            first_pivot_edit = true;
                            root_select = -1;   // used in editing system
                            current_parent = -1;


                            using (StreamReader SR = new StreamReader(txtFile))
                            {
                                // Every line in the file becomes one part, filled in order from
                                // cnt; a blank line is skipped, and a line without "=" or with fewer
                                // than four integers throws during parsing.
                                while (SR.EndOfStream == false)
                                {
                                    // Every field of parts[cnt] is reset before the line is read.
                                    // A blank line therefore resets this slot and continues
                                    // without advancing cnt, and the next line reuses the same
                                    // slot. Each part also gets a fresh child_list of MAX_CHILDREN
                                    // entries, the limit the bone tools test before adding a
                                    // child.
                                    parts[cnt].alpha = 1;
                                    parts[cnt].offset = Vector2.Zero;
                                    parts[cnt].pivot = Vector2.Zero;
                                    parts[cnt].rot = 0;
                                    parts[cnt].scale = Vector2.One;
                                    parts[cnt].parent = -1;
                                    parts[cnt].additive = false;
                                    parts[cnt].particle = -1;
                                    parts[cnt].temp_point = Vector2.Zero;

                                    parts[cnt].num_children = 0;
                                    parts[cnt].child_list = new int[MAX_CHILDREN];  // max is actually num sprites


                                    string line = SR.ReadLine();
                                    if (line.Trim().Length == 0) { continue; }
                                    // The name is the text before the first '='. The rectangle is
                                    // read from the text between the first and second '=', split
                                    // on spaces with empty entries dropped, so extra spaces are
                                    // accepted. Example: "arm = 10 20 30 40" gives name "arm" and
                                    // Rectangle(10, 20, 30, 40); any numbers after the fourth are
                                    // ignored.
                                    string[] sp = line.Split('=');
                                    string[] str_rect = sp[1].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

                                    parts[cnt].name = sp[0].Trim();

                                    parts[cnt].rect = new Rectangle(int.Parse(str_rect[0]), int.Parse(str_rect[1]), int.Parse(str_rect[2]), int.Parse(str_rect[3]));

                                    // middle of part relative to its image along the W and H
                                    parts[cnt].pivot.X = parts[cnt].rect.Width / 2;   // check order here
                                    parts[cnt].pivot.Y = parts[cnt].rect.Height / 2;

                                    // The offset is the rectangle's sheet position minus h_width
                                    // and h_height, with 20 added to Y; the same 20 shows up again
                                    // in pivot picking and box drawing. Example: a rectangle at
                                    // (100, 60) gets offset (100 - h_width, 80 - h_height).
                                    parts[cnt].offset.X = parts[cnt].rect.X - h_width;    // forgive me father for the hard-wiring
                                    parts[cnt].offset.Y = parts[cnt].rect.Y - h_height + 20;

                                    // Model vertices are computed for each part as soon as its
                                    // rect, pivot and offset are set, before cnt moves on.
                                    CalculateModelVertices(cnt);

                                    cnt++;
                                }
                            }
                            // After the whole list is read, cnt holds the part count and
                            // transforms are computed once. The editor then moves to pivot
                            // setting. Clearing inputs1 also turns on the per-frame
                            // CalculateTransformedParts call at the top of this method.
                            CalculateTransformedParts();

                            input_action = intype.set_pivot_points;
                            inputs1 = false;
                        }
                    }
                    break;


                case intype.set_pivot_points:

                    ask_exit = true;

                    // The arrow keys move the target point by one pixel and warp the real cursor
                    // with Mouse.SetPosition, so pivots can be placed pixel by pixel. The next
                    // frame reads the moved cursor back through ms.
                    if (inp.KeyPressed(Keys.Left))
                    {
                        mosV.X -= 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Right))
                    {
                        mosV.X += 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Up))
                    {
                        mosV.Y -= 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Down))
                    {
                        mosV.Y += 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    

                    // Here panning is inferred from a non-zero pan_offset rather than from
                    // GetPanningInput(), so pivot picking uses pan_mosV whenever the view is
                    // panned at all.
                    pan = false;
                    if (pan_offset != Vector2.Zero) 
                    { 
                        pan = true;
                        GetMousePan();
                    }
                    idx = FindRectWithMouse(pan);
                    
                    i_red = idx;
                    // Before a pivot changes, the part index and its old pivot are pushed on two
                    // separate stacks. The undo branch below pops one value from each, so pushes
                    // and pops must always come in pairs for the two stacks to stay matched.
                    if (idx >= 0 && leftClick == true)
                    {

                        Vector2 old_pivot = parts[idx].pivot;
                        
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        stack_pivot_int.Push(idx);
                        stack_pivot_vector2.Push(parts[idx].pivot);

                        if (pan == true)
                        {
                            // The pivot is the click position relative to the part's rectangle,
                            // shifted by the same 20 used for offsets at load time. Example: a
                            // rectangle at (100, 50) clicked at (115, 80) gives pivot (15, 80 -
                            // 70) = (15, 10).
                            parts[idx].pivot = pan_mosV - new Vector2(parts[idx].rect.X, parts[idx].rect.Y + 20);
                        }
                        else
                        {
                            parts[idx].pivot = mosV - new Vector2(parts[idx].rect.X, parts[idx].rect.Y + 20);
                        }
                        
                        // Once the arrangement has been edited, the offset moves by the same
                        // amount as the pivot, which keeps offset minus pivot unchanged. Example:
                        // moving the pivot from (15, 10) to (20, 10) adds (5, 0) to the offset.
                        if(arrange_edited == true){
                            parts[idx].offset += parts[idx].pivot - old_pivot;
                        }
                        
                        CalculateModelVertices(idx);
                    }
                    else if (undo && stack_pivot_int.count > 0 && stack_pivot_vector2.count > 0)
                    {
                        // Undo needs both stacks to be non-empty. The popped pivot gets the same
                        // offset correction as an edit, so the offset also returns to its earlier
                        // value, provided arrange_edited has not changed in between. undo is
                        // cleared so nothing later in the frame uses it again.
                        idx = stack_pivot_int.Pop();
                        i_red = idx;
                        Vector2 old_pivot = parts[idx].pivot;
                        parts[idx].pivot = stack_pivot_vector2.Pop();
                        undo = false;   // hack

                        if (arrange_edited == true)
                        {
                            parts[idx].offset += parts[idx].pivot - old_pivot;
                        }

                        CalculateModelVertices(idx);
                    }
                    break;


                

                // Moves every part in selection_group together; the arrow keys nudge the cursor.
                // Each offset is recomputed from the part's old_group_off entry plus the cursor
                // travel since start_mos, so repeated frames do not accumulate drift.
                // old_group_off is indexed by part number, not by position in selection_group.
                case intype.arrange_group:

                    if (inp.KeyPressed(Keys.Left))
                    {
                        mosV.X -= 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Right))
                    {
                        mosV.X += 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Up))
                    {
                        mosV.Y -= 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }
                    if (inp.KeyPressed(Keys.Down))
                    {
                        mosV.Y += 1;
                        Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                    }

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    // Example: start_mos (200, 100) with mosV (230, 90) places every selected part
                    // (30, -10) away from where it stood when the group move began.
                    Vector2 group_move = mosV - start_mos;

                    for (int i = 0; i < selection_group.Count; i++)
                    {
                        int idxa = selection_group[i];
                        parts[idxa].offset = old_group_off[idxa] + group_move;
                    }

                    // A right click cancels by writing the saved offsets back; a left click keeps
                    // the new offsets. Both clear the group and return to arrange_parts.
                    if (inp.RightMouseClick())
                    {
                        for (int i = 0; i < selection_group.Count; i++)
                        {
                            int idxa = selection_group[i];
                            parts[idxa].offset = old_group_off[idxa];
                        }
                        reset_group();
                        input_action = intype.arrange_parts;
                    }

                    if (inp.LeftMouseClick())
                    {
                        reset_group();
                        reset_clicks();
                        input_action = intype.arrange_parts;
                    } 
                       
                    break;


            case intype.arrange_parts:

                // Entering arrange mode sets arrange_edited, which makes later pivot edits shift
                // offsets too. A store_arrange(0) snapshot is taken on any frame where selected
                // differs from last frame's value, which prev_selected records at the end of this
                // case.
                pan = GetPanningInput();
                if (pan == true) { GetMousePan(); }
                ask_exit = true;

                arrange_edited = true;

                if (selected != prev_selected) { store_arrange(0); }

                // Releasing the left button ends a drag, and releasing the right button ends a
                // scale, whatever part is hovered.
                if (ms.LeftButton == ButtonState.Released) { selected = -1; } // ripple in stillness
                if (ms.RightButton == ButtonState.Released) { scale_select = -1; }

                // While dragging, the offset is old_off plus the cursor travel since start_mos, so
                // the part follows the cursor exactly and per-frame moves do not add up.
                if (selected >= 0)
                {
                    Vector2 temp_vec2a = mosV - start_mos;
                    parts[selected].offset = old_off + temp_vec2a;
                }
                else
                {
                    // Ctrl plus a click with nothing selected starts a box selection at the
                    // cursor, or at the panned cursor when pan_offset is non-zero. It also clears
                    // the hover and selection indices.
                    if (inp.ControlDown() && inp.LeftMouseClick())
                    {
                        start_box_select = mosV;
                        if (pan_offset != Vector2.Zero) { start_box_select = pan_mosV; }
                        hovering_over = -1;
                        selected = -1;
                    }
                }
                if (hovering_over >= 0)
                {
                    // While the left button is held over a part, the arrow keys nudge the cursor
                    // by a pixel, which moves the dragged part with it. With the button up, Up and
                    // Down change the part's draw order instead.
                    if (inp.LeftMouseDown())
                    {
                        if (inp.KeyPressed(Keys.Left))
                        {
                            mosV.X -= 1;
                            Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                        }
                        if (inp.KeyPressed(Keys.Right))
                        {
                            mosV.X += 1;
                            Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                        }
                        if (inp.KeyPressed(Keys.Up))
                        {
                            mosV.Y -= 1;
                            Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                        }
                        if (inp.KeyPressed(Keys.Down))
                        {
                            mosV.Y += 1;
                            Mouse.SetPosition((int)mosV.X, (int)mosV.Y);
                        }

                        if (pan == true) { GetMousePan(); }

                    }
                    else
                    {
                        // Each z-order change first records an undo entry (types 1 and 2 here, 3
                        // and 4 for front and back) and resets keyControl.current_key to 0. The
                        // arrange undo below treats types 1 to 4 as draw-order restores.
                        if (inp.ShiftDown() == false && inp.KeyPressed(Keys.Up))
                        {
                            store_arrange(1);
                            keyControl.current_key = 0;
                            resort_z(-1, hovering_over);
                            targ_snd.Play(0.5f, 0.6f, 0.5f);
                        }
                        if (inp.ShiftDown() == false && inp.KeyPressed(Keys.Down))
                        {
                            store_arrange(2);
                            keyControl.current_key = 0;
                            resort_z(1, hovering_over);
                            targ_snd.Play(0.5f, 0.4f, -0.5f);
                        }
                    }

                    // A right click starts scaling the hovered part. An undo snapshot is taken,
                    // and the start position and current scale are kept, so the scale is always
                    // computed from them and never accumulated.
                    if (inp.RightMouseClick())
                    {
                        store_arrange(0);
                        scale_select = hovering_over;
                        start_mos_scale = mosV;
                        old_scale = parts[scale_select].scale;
                    }
                    if (scale_select >= 0)
                    {
                        // Cursor travel is divided by the rectangle size, with Y negated so that
                        // dragging up grows the height. Example: a 40 by 20 part dragged by (20,
                        // -10) adds (0.5, 0.5) to old_scale. A rectangle with zero width or height
                        // makes the division yield an infinite or NaN factor.
                        Vector2 temp_vec2a = mosV - start_mos_scale;

                        temp_vec2a.X /= parts[scale_select].rect.Width;
                        temp_vec2a.Y /= -parts[scale_select].rect.Height;

                        // Holding Shift averages the two factors for a uniform scale: (0.5, 0.1)
                        // becomes (0.3, 0.3).
                        if (inp.ShiftDown() == true)
                        {
                            temp_vec2a.X = (temp_vec2a.X + temp_vec2a.Y) / 2;
                            temp_vec2a.Y = temp_vec2a.X;
                        }

                        parts[scale_select].scale = old_scale + temp_vec2a;
                    }

                    // Alt+S resets the hovered part's base scale to one and Alt+R resets its
                    // rotation to zero, each after an undo snapshot.
                    if (inp.AltDown() && inp.KeyPressed(Keys.S))
                    {
                        store_arrange(0);
                        parts[hovering_over].scale = Vector2.One;
                    }

                    if (inp.AltDown() && inp.KeyPressed(Keys.R))
                    {
                        store_arrange(0);
                        parts[hovering_over].rot = 0;
                    }

                    if (inp.ShiftDown() == true && inp.KeyPressed(Keys.Up))
                    {
                        store_arrange(3);
                        keyControl.current_key = 0;
                        send_front(hovering_over);
                    }
                    if (inp.ShiftDown() == true && inp.KeyPressed(Keys.Down))
                    {
                        store_arrange(4);
                        keyControl.current_key = 0;
                        send_back(hovering_over);
                    }


                    // The wheel is read straight from Mouse.GetState(), not from ms, and compared
                    // with the value kept from the last hovered frame. A lower value or the period
                    // key adds 0.1 to rot; a higher value or the comma key subtracts 0.1.
                    int scroll_value = Mouse.GetState().ScrollWheelValue;
                    if (scroll_value < previousScrollValue || inp.KeyPressed(Keys.OemPeriod))
                    {
                        store_arrange(0);
                        parts[hovering_over].rot += 0.1f;
                    }
                    if (scroll_value > previousScrollValue || inp.KeyPressed(Keys.OemComma))
                    {
                        store_arrange(0);
                        parts[hovering_over].rot -= 0.1f;
                    }

                    previousScrollValue = scroll_value;
                }

                // Arrange undo pops an entry type and a part index. Types 1 to 4 restore the whole
                // draw order by popping one value from each of the first cnt stack_arrange_orders
                // stacks, then rebuild it with FindTrueOrder(). Type 0 copies the saved part back
                // from stack_parts. Any other type uses up only the type and the index.
                if (undo == true && stack_arrange_type.count > 0)
                {
                    int arrange_type = stack_arrange_type.Pop();
                    hovering_over = stack_parts_int.Pop();
                    if (arrange_type > 0 && arrange_type < 5)
                    {
                        for (int i = 0; i < cnt; i++)
                        {
                            if (stack_arrange_orders[i].count > 0)
                            {
                                drawOrder[i] = stack_arrange_orders[i].Pop();
                            }
                        }
                        keyControl.current_key = 0;
                        FindTrueOrder();
                    }
                    else if (arrange_type == 0)
                    {
                        parts[hovering_over] = stack_parts.Pop().Copy();
                    }
                    undo = false;
                }

                // prev_selected is updated last, so the snapshot test at the top of this case
                // compares with the selection as it stood at the end of the previous frame.
                prev_selected = selected;

                break;


            //--------------------- Bone Mode here!!!


                case intype.edit_bones:

                    // Bone mode builds parent-child links by clicking parts in sequence, driven by
                    // bone_mode. Unlike connection_mapper, this case does not recompute
                    // hovering_over, and ending a chain also stores the cursor in temp_point.
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    ask_exit = true;

                    switch (bone_mode)
                    {
                        case EditBone.none:

                            // The first click with no root picks the root and makes it the current
                            // parent. The root's own parent link is cleared, so it heads the
                            // chain.
                            if (hovering_over >= 0 && root_select == -1 && leftClick == true)
                            {

                                store_arrange_i(hovering_over);

                                root_select = hovering_over;    // root is the mover/actor
                                current_parent = root_select;   // parent to receive a new sprite as answer
                                bone_mode = EditBone.pick_child;    // input needed

                                parts[hovering_over].parent = -1;
                                reset_clicks();

                            }

                            break;

                        case EditBone.pick_child:

                            // Clicking a different part links it under current_parent, then makes
                            // it the new current parent, so clicks on A, B and C build the chain A
                            // to B to C. When child_list is full, the parent link is still set but
                            // the child is not listed, and a warning is printed.
                            if (hovering_over >= 0)
                            {


                                if (leftClick == true)
                                {

                                    if (current_parent != hovering_over)
                                    {
                                        store_arrange_i(hovering_over, current_parent);

                                        parts[hovering_over].parent = current_parent;   // attachment made of child to each parent

                                        if (parts[current_parent].num_children >= MAX_CHILDREN)
                                        {
                                            Console.WriteLine("warning: exceeded max children");
                                        }
                                        else
                                        {
                                            parts[current_parent].child_list[parts[current_parent].num_children] = hovering_over;
                                            parts[current_parent].num_children += 1;
                                        }

                                        current_parent = hovering_over;

                                    }
                                    else
                                    {
                                        // Clicking the current parent again ends the chain there.
                                        // After a snapshot, the cursor (or pan_mosV when panning)
                                        // is stored in temp_point and the mode switches to
                                        // pick_parent.
                                        if (current_parent >= 0)
                                        {
                                            store_arrange(0);
                                            
                                            parts[hovering_over].temp_point = mosV;
                                            bone_mode = EditBone.pick_parent;
                                            if (pan == true) { parts[hovering_over].temp_point = pan_mosV; }
                                        }

                                    }
                                    reset_clicks();
                                }
                            }
                            else
                            {
                                // A click on empty space does the same for the current parent,
                                // after saving it with store_arrange_i.
                                if (leftClick == true && current_parent >= 0)
                                {
                                    store_arrange_i(current_parent);
                                    parts[current_parent].temp_point = mosV;
                                    bone_mode = EditBone.pick_parent;
                                    reset_clicks();
                                    if (pan == true) { parts[current_parent].temp_point = pan_mosV; }
                                }
                            }
                            // A right click leaves for pick_parent. If current_parent is still the
                            // root, the whole selection is dropped and the mode returns to none,
                            // so that a new root can be picked.
                            if (inp.RightMouseClick())
                            {
                                bone_mode = EditBone.pick_parent;
                                if (current_parent == root_select)
                                {
                                    root_select = -1;
                                    current_parent = -1;
                                    bone_mode = EditBone.none;
                                }
                            }

                            // Delete saves the hovered part with store_arrange_i and then calls
                            // DeleteBone on it.
                            if (inp.Delete() == true)
                            {
                                store_arrange_i(hovering_over);
                                DeleteBone(hovering_over);
                            }

                            break;

                        // In pick_parent, clicking any part makes it the parent for the next
                        // children, which lets a new branch start from a part that is already
                        // linked.
                        case EditBone.pick_parent:

                            if (hovering_over >= 0 && leftClick == true)
                            {

                                
                                current_parent = hovering_over;
                                bone_mode = EditBone.pick_child;
                                reset_clicks();

                            }
                            if (inp.Delete() == true)
                            {
                                store_arrange_i(hovering_over);
                                DeleteBone(hovering_over);
                            }

                            break;
                    }

                    // Undo pops an entry type. Type 10 is handled as a two-part entry: the saved
                    // child is restored, a second type entry is discarded, then the saved parent
                    // is restored, so both ends of the link go back. Any other type restores a
                    // single saved part.
                    if (undo == true && stack_arrange_type.count > 0)
                    {
                        if(stack_arrange_type.Pop() == 10){

                            hovering_over = stack_parts_int.Pop();
                            parts[hovering_over] = stack_parts.Pop().Copy();
                            stack_arrange_type.Pop();

                            current_parent = stack_parts_int.Pop();
                            parts[current_parent] = stack_parts.Pop().Copy();

                            undo = false;
                        }
                        else
                        {
                            hovering_over = stack_parts_int.Pop();
                            parts[hovering_over] = stack_parts.Pop().Copy();
                            undo = false;
                        }
                    }

                    break;

                //------------

                

                
                case intype.animation_editor:
                    
                    // msV is the cursor used for every pose edit in this mode. It switches to
                    // pan_mosV when panning, so edits use the panned position.
                    msV = mosV;

                    pan = GetPanningInput();
                    if (pan == true)
                    {
                        GetMousePan();
                        msV = pan_mosV;
                    }


                    // we can move parts of the model around with this!!!
                    if (inp.ControlDown() && inp.ShiftDown() && inp.AltDown())
                    {
                        // With Control, Shift and Alt held, the number-pad keys move three things
                        // by the same pixel step: the root's pose offset, every active key of the
                        // root, and every active box key of the current box animation. The keys
                        // are tested with KeyDown, so holding one moves a pixel per frame. NumPad2
                        // moves down because screen Y grows downward.
                        Vector2 temp_vec2 = Vector2.Zero;

                        if (inp.KeyDown(Keys.NumPad2))
                        {
                            temp_vec2.Y++;
                        }
                        if (inp.KeyDown(Keys.NumPad8))
                        {
                            temp_vec2.Y--;
                        }
                        if (inp.KeyDown(Keys.NumPad6))
                        {
                            temp_vec2.X++;
                        }
                        if (inp.KeyDown(Keys.NumPad4))
                        {
                            temp_vec2.X--;
                        }

                        if (temp_vec2 != Vector2.Zero)
                        {

                            pose[root_select].offset += temp_vec2;

                            // This loop reads keys[root_select, 0] through keys[root_select,
                            // 1000]. keys therefore needs at least 1001 slots per part, and
                            // root_select must be a valid part index whenever this key combination
                            // is used.
                            for (int i = 0; i <= 1000; i++)
                            {
                                int k = root_select;
                                if (keys[k, i].is_active == true)
                                {
                                    keys[k, i].offset += temp_vec2;
                                }
                            }

                            for (int i = 0; i < box_anims[animation_number].bboxes.Count; i++)
                            {
                                for (int j = 0; j < box_anims[animation_number].bboxes[i].sorted_active_box_keys.Count; j++)
                                {
                                    // Each box key's rectangle moves by the whole-pixel part of
                                    // the step. The result is written into box_keys at the key's
                                    // frame, so the frame-indexed entry agrees with the sorted
                                    // list.
                                    BoxKey bk = box_anims[animation_number].bboxes[i].sorted_active_box_keys[j];

                                    bk.rec.X += (int)temp_vec2.X;
                                    bk.rec.Y += (int)temp_vec2.Y;
                                    box_anims[animation_number].bboxes[i].box_keys[bk.frame].rec = bk.rec;
                                }
                            }

                        }
                    }
                    

                    ask_exit = true;    // abort now deprecated - might be worth putting in esc pressed escape mode to ask are you sure
                   
                    
                    // A pose snapshot is taken when mov_selected changes while msV still equals
                    // start_mos. That is the start of a move, before the cursor has travelled, so
                    // the snapshot holds the pose from before the move.
                    if (mov_selected != prev_mov_selected && start_mos == msV)
                    {
                        StoreOldPose(mov_selected);
                    }

                    // keyControl.Update receives the global alpha and returns it. During a held
                    // left drag, move_only is forced true just for this call and then restored, so
                    // the M-key state is not overwritten.
                    float old_alpha_on_all = alpha_on_all;
                    bool was_solo = move_only;
                    if (move_by_arrows) { move_only = true; }
                    alpha_on_all = keyControl.Update(ms, old_ms, kb, old_kb, keySnap, gameTime, loop, alpha_on_all, move_only);
                    move_only = was_solo;

                    // When the returned alpha differs, it is applied to every part's pose.
                    // StoreOldRGBA() runs only on the first changed frame of a gesture:
                    // prev_alphaz_match goes false and becomes true again only on a frame with no
                    // change and the left button up. A whole slider drag therefore becomes one
                    // undo step.
                    if (old_alpha_on_all != alpha_on_all)
                    {
                        if (prev_alphaz_match == true)
                        {

                            StoreOldRGBA();
                        }
                        
                        for (int i = 0; i < cnt; i++)
                        {
                            pose[i].alpha = alpha_on_all;
                        }
                        prev_alphaz_match = false;
                    }
                    else
                    {
                        if (inp.LeftMouseDown() == false) 
                        {
                            prev_alphaz_match = true;
                        }
                    }

                    // On left release the rotation drag ends. first_rotate is re-armed only if the
                    // wheel has not moved since previousScrollValue, and mov_selected is kept
                    // while M is held.
                    if (ms.LeftButton == ButtonState.Released) 
                    {
                        selected = -1;  // ripple in stillness

                        // if alt is held down it gets changed in hovering function
                        // we need to make it so basically if mouse has been idle and
                        // alt is not pressed down THEN set this to true!!!
                        if (Mouse.GetState().ScrollWheelValue == previousScrollValue)
                        {
                            first_rotate = true;
                        }

                        if (move_only == false && move_by_arrows == false)
                        {
                            mov_selected = -1; 
                        }

                    }

                        
                    
                    if (ms.RightButton == ButtonState.Released) { scale_select = -1; }



                    if (selected >= 0)
                    {
                        

                        // Drag rotation updates only on frames where the mouse moved and the key
                        // control is not scrubbing. It also skips frames where a part is isolated
                        // and the cursor is in the bottom 100 pixels of the screen.
                        if (ms.X != old_ms.X || ms.Y != old_ms.Y)
                        {

                            if (isolated_part >= 0 && mosV.Y >= s_height - 100)
                            {

                            }
                            else
                            {
                                if (keyControl.last_was_scrubbing == false)
                                {

                                    // The angle runs from the part's final pivot plus
                                    // screen_center to the cursor and is negated because screen Y
                                    // grows downward. Negative results are moved into the 0 to 2π
                                    // range; for example -π/2 becomes 3π/2.
                                    Vector2 p2 = msV - (parts[selected].final_pivot + screen_center);
                                    angle1 = (float)-Math.Atan2(p2.Y, p2.X);

                                    if (angle1 < 0)
                                    {
                                        angle1 = 2 * MathHelper.Pi - -(angle1);
                                    }

                                    // The change since old_angle is wrapped into -π to π, so
                                    // crossing the 0/2π seam does not count as a full turn.
                                    // Example: old 6.2 and new 0.1 give -6.1, which plus 2π is
                                    // about 0.18.
                                    float delta_angle = angle1 - old_angle;
                                    if (delta_angle >= MathHelper.Pi)
                                    {
                                        delta_angle -= MathHelper.Pi * 2;

                                    }
                                    if (delta_angle <= -MathHelper.Pi)
                                    {
                                        delta_angle += MathHelper.Pi * 2;
                                    }
                                    old_angle = angle1;
                                    

                                    // The wrapped change, with its sign flipped, is added up in
                                    // adding_angle. Pose rot is then set to original_angle plus
                                    // that total, an absolute value rather than a per-frame step.
                                    // A snapshot is taken only on the first rotated frame.
                                    adding_angle += -delta_angle;

                                    if (first_rotate) { StoreOldPose(selected); }
                                    pose[selected].rot = original_angle + adding_angle;

                                    // Alt+R here restores the part's arranged rotation from parts,
                                    // with a snapshot only if the value actually changes.
                                    if (inp.AltDown() && inp.KeyPressed(Keys.R))
                                    {
                                        if (pose[selected].rot != parts[selected].rot)
                                        {
                                            StoreOldPose(selected);
                                        }
                                        pose[selected].rot = parts[selected].rot;
                                    }

                                    first_rotate = false;
                                }
                            }
                        }

                        
                    }


                    // During a held drag, the arrow keys nudge the selected part's pose offset by
                    // one pixel, saving the previous offset in old_off first.
                    if (selected >= 0 && move_by_arrows)
                    {
                        if (inp.KeyPressed(Keys.Down))
                        {
                            old_off = pose[selected].offset;
                            pose[selected].offset.Y += 1;
                        }
                        if (inp.KeyPressed(Keys.Up))
                        {
                            old_off = pose[selected].offset;
                            pose[selected].offset.Y -= 1;
                        }
                        if (inp.KeyPressed(Keys.Left))
                        {
                            old_off = pose[selected].offset;
                            pose[selected].offset.X -= 1;
                        }
                        if (inp.KeyPressed(Keys.Right))
                        {
                            old_off = pose[selected].offset;
                            pose[selected].offset.X += 1;
                        }
                    }

                    // A moving part's offset is old_off plus the cursor travel since start_mos,
                    // recomputed every frame.
                    if (mov_selected >= 0)
                    {
                        Vector2 temp_vec2a = msV - start_mos;
                        pose[mov_selected].offset = old_off + temp_vec2a;
                    }


                    // Hover actions run only while move_key is negative, and the z-order keys are
                    // ignored while M is held or during a drag. Each reorder first calls
                    // StoreZOrders(), restored later by the type 2 undo below, and records the
                    // current key in draw_order_key.
                    if (hovering_over >= 0 && move_key < 0)
                    {

                        if (move_only == false && move_by_arrows == false)
                        {

                            if (inp.ShiftDown() == false && inp.KeyPressed(Keys.Up))
                            {
                                StoreZOrders();
                                resort_z(-1, hovering_over);
                                targ_snd.Play(0.5f, 0.6f, 0.5f);
                                draw_order_key = keyControl.current_key;
                            }
                            if (inp.ShiftDown() == false && inp.KeyPressed(Keys.Down))
                            {
                                StoreZOrders();
                                resort_z(1, hovering_over);
                                targ_snd.Play(0.5f, 0.4f, -0.5f);
                                draw_order_key = keyControl.current_key;
                            }
                            if (inp.ShiftDown() == true && inp.KeyPressed(Keys.Up))
                            {
                                StoreZOrders();
                                send_front(hovering_over);
                                targ_snd.Play(0.5f, 0.6f, 0.5f);
                                draw_order_key = keyControl.current_key;
                            }
                            if (inp.ShiftDown() == true && inp.KeyPressed(Keys.Down))
                            {
                                StoreZOrders();
                                send_back(hovering_over);
                                targ_snd.Play(0.5f, 0.4f, -0.5f);
                                draw_order_key = keyControl.current_key;
                            }
                        }


                        // Alt+Q clears the hovered part's pose offset. The root goes back to its
                        // arranged offset from parts, and any other part goes to zero. A snapshot
                        // is taken only if the value changes, so repeated presses add no undo
                        // entries.
                        if (inp.AltDown() && inp.KeyPressed(Keys.Q))
                        {
                            if (hovering_over == root_select)
                            {
                                if (pose[hovering_over].offset != parts[hovering_over].offset)
                                {
                                    StoreOldPose(hovering_over);
                                }
                                pose[hovering_over].offset = parts[hovering_over].offset;
                            }
                            else
                            {
                                if (pose[hovering_over].offset != Vector2.Zero)
                                {
                                    StoreOldPose(hovering_over);
                                }
                                pose[hovering_over].offset = Vector2.Zero;
                            }
                        }

                        // Pose scaling uses the same math as arrange mode: travel divided by the
                        // rectangle size, Y negated, Shift averaging. It starts from the pose
                        // scale, though, and is blocked while lock_scales is true.
                        if (lock_scales == false && inp.RightMouseClick())
                        {
                            StoreOldPose(hovering_over);
                            scale_select = hovering_over;
                            start_mos_scale = msV;
                            old_scale = pose[scale_select].scale;
                        }
                        if (scale_select >= 0)
                        {
                            Vector2 temp_vec2a = msV - start_mos_scale;

                            temp_vec2a.X /= parts[scale_select].rect.Width;
                            temp_vec2a.Y /= -parts[scale_select].rect.Height;

                            if (inp.ShiftDown() == true)
                            {
                                temp_vec2a.X = (temp_vec2a.X + temp_vec2a.Y) / 2;
                                temp_vec2a.Y = temp_vec2a.X;
                            }

                            // With scale_children on, ScaleChildren is called with the new scale
                            // when the part has children, and scale_pos is kept equal to the
                            // part's scale. With it off, only the scale changes and scale_pos
                            // keeps its value.
                            if (scale_children == true)
                            {
                                if (parts[scale_select].num_children > 0)
                                {
                                    ScaleChildren(scale_select, old_scale + temp_vec2a);
                                }
                                pose[scale_select].scale = old_scale + temp_vec2a;


                                if (scale_children == true) { pose[scale_select].scale_pos = pose[scale_select].scale; }
                                else { pose[scale_select].scale_pos = Vector2.One; }
                                    
                                // Alt+S during a scale drag returns the pose scale to the arranged
                                // scale from parts and sets scale_pos back to one.
                                if (inp.AltDown() && inp.KeyPressed(Keys.S))
                                {
                                    if (pose[scale_select].scale != parts[scale_select].scale )
                                    {
                                        StoreOldPose(scale_select);
                                    }
                                    pose[scale_select].scale = parts[scale_select].scale;
                                    pose[scale_select].scale_pos = Vector2.One;
                                }
                            }
                            else
                            {
                                pose[scale_select].scale = old_scale + temp_vec2a;
                                if (inp.AltDown() && inp.KeyPressed(Keys.S))
                                {
                                    if (pose[scale_select].scale != parts[scale_select].scale)
                                    {
                                        StoreOldPose(scale_select);
                                    }
                                    pose[scale_select].scale = parts[scale_select].scale;
                                    pose[scale_select].scale_pos = Vector2.One;
                                }
                            }
                        }
                        // Alt+S on a hovered part sets its pose scale and scale_pos to one. This
                        // check runs after the one inside the scale branch, so when both apply to
                        // the same part on one frame, the scale ends at one.
                        if (inp.AltDown() && inp.KeyPressed(Keys.S))
                        {
                            if (pose[hovering_over].scale != Vector2.One)
                            {
                                StoreOldPose(hovering_over);
                            }
                            pose[hovering_over].scale = Vector2.One;
                            pose[hovering_over].scale_pos = Vector2.One;
                        }

                        // Alt+R on a hovered part sets its pose rotation to zero, whereas the drag
                        // path above restores the arranged rotation.
                        if (inp.AltDown() && inp.KeyPressed(Keys.R))
                        {
                            if (pose[hovering_over].rot != 0)
                            {
                                StoreOldPose(hovering_over);
                            }
                            pose[hovering_over].rot = 0;
                        }


                        // The wheel and the period/comma keys add or subtract 0.1 per step. A
                        // snapshot is taken only while first_rotate is set, and clearing it makes
                        // later steps share that undo entry until an idle left-release frame
                        // re-arms it.
                        int scroll_value = Mouse.GetState().ScrollWheelValue;
                        if (scroll_value < previousScrollValue || inp.KeyPressed(Keys.OemPeriod))
                        {
                            if(first_rotate){StoreOldPose(hovering_over);}
                            pose[hovering_over].rot += 0.1f;
                            first_rotate = false;
                        }
                        if (scroll_value > previousScrollValue || inp.KeyPressed(Keys.OemComma))
                        {
                            if (first_rotate) { StoreOldPose(hovering_over); }
                            pose[hovering_over].rot -= 0.1f;
                            first_rotate = false;
                        }

                        previousScrollValue = scroll_value;
                    }


                    // The add and remove flags from keyControl are cleared before they are acted
                    // on, so each request is handled once.
                    if (keyControl.add_key_click == true)
                    {
                        keyControl.add_key_click = false;
                        targ_snd.Play(0.5f, 0.5f, 0.0f);
                        CaptureKeyframe();
                    }

                    if (keyControl.remove_key_click == true)
                    {
                        keyControl.remove_key_click = false;
                        targ_snd.Play(0.4f, -0.5f, 0.0f);
                        RemoveKeyframe();
                    }

                    // When the current key changes, the rotation total is reset and the working
                    // character is rebuilt for the new key, so a later drag starts from zero added
                    // angle.
                    if (keyControl.last_key != keyControl.current_key)
                    {
                        adding_angle = 0;
                        UpdateWorkingCharacter();
                    }

                    // A middle click, or Alt+V, on a hovered part switches to vertex_animation.
                    if (hovering_over >= 0)
                    {
                        if (inp.MiddleMouseClick() || (inp.AltDown() && inp.KeyPressed(Keys.V)))
                        {
                            input_action = intype.vertex_animation;
                        }
                    }

                    // Animation undo pops an edit type. Types 0 and 100 restore one part's pose
                    // from stack_pose. Type 1 restores colour and alpha for each part with a saved
                    // entry and syncs the alpha control to pose[0].alpha. Type 2 restores draw
                    // orders and rebuilds them with FindTrueOrder(), and type 4 calls
                    // RestoreOldKey(). Other types are popped with no restore.
                    if (undo == true && stack_edit_type.count > 0)
                    {
                        

                        int edit_type = stack_edit_type.Pop();
                        if (edit_type == 0 || edit_type == 100)
                        {
                            if (stack_edit_index1.count > 0 && stack_pose.count > 0)
                            {
                                selected = stack_edit_index1.Pop();
                                pose[selected] = stack_pose.Pop().Copy();
                            }
                        }
                        else if(edit_type == 1)
                        {
                            for (int i = 0; i < cnt; i++)
                            {
                                if (stack_pose_rgba[i].count > 0)
                                {
                                    RGBA temp_rgba = stack_pose_rgba[i].Pop();
                                    pose[i].red = temp_rgba.r;
                                    pose[i].green = temp_rgba.g;
                                    pose[i].blue = temp_rgba.b;
                                    pose[i].alpha = temp_rgba.a;
                                }
                            }

                            keyControl.fix_alpha_control(pose[0].alpha);
                            alpha_on_all = pose[0].alpha;
                        }
                        else if (edit_type == 2)
                        {
                            for (int i = 0; i < cnt; i++)
                            {
                                if (stack_z_orders[i].count > 0)
                                {
                                    drawOrder[i] = stack_z_orders[i].Pop();
                                }
                            }
                            FindTrueOrder();
                        }
                        else if (edit_type == 4)
                        {
                            RestoreOldKey();
                        }


                        undo = false;
                    }

                    // Saved last, so the snapshot test near the top of this case compares with the
                    // previous frame's moving part.
                    prev_mov_selected = mov_selected;
                    break;


                // The picker states share one pattern: find the part under the cursor, store it in
                // i_red, and act on a click. Here the clicked part becomes isolated_part, and the
                // animation editor resumes with the pan offset from store_pan_offset.
                case intype.pick_part:
                    
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    
                    i_red = idx;
                    if (idx >= 0 && leftClick == true)
                    {
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        isolated_part = idx;
                        input_action = intype.animation_editor;
                        pan_offset = store_pan_offset;
                        reset_clicks();
                    }
                    break;


                case intype.additive_picker:
                    
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    if (idx >= 0 && leftClick == true)
                    {
                        targ_snd.Play(0.7f, 0.0f, 0.0f);

                        // A left click toggles the part's additive flag. A right click clears its
                        // particle when it has one (above -1) and otherwise assigns
                        // current_particle.
                        parts[idx].additive = !parts[idx].additive;

                        reset_clicks();
                    }
                    if (idx >= 0 && inp.RightMouseClick())
                    {
                        targ_snd.Play(0.7f, 0.2f, 0.0f);

                        if (parts[idx].particle > -1) { parts[idx].particle = -1;}
                        else { parts[idx].particle = parts[idx].particle = current_particle; }
                    }
                    break;


                case intype.arrange_picker:
                    
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    // The clicked part becomes isolated_arrange and arrange_parts takes over. This
                    // picker leaves pan_offset as it is, while the bone picker below restores it.
                    if (idx >= 0 && leftClick == true)
                    {
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        isolated_arrange = idx;
                        input_action = intype.arrange_parts;
                        reset_clicks();
                    }
                    break;

                    case intype.bone_picker:
                    
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    if (idx >= 0 && leftClick == true)
                    {
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        isolated_arrange = idx;
                        input_action = intype.edit_bones;
                        reset_clicks();
                        pan_offset = store_pan_offset;
                    }
                    break;


                case intype.part_hide_show:

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    // Visibility toggles around 0.4: a part at or below 0.4 alpha becomes fully
                    // visible, and any higher value becomes 0. For example 0.3 goes to 1 and 0.5
                    // goes to 0. Colours are saved first, so the toggle can be undone as edit type
                    // 1.
                    if (idx >= 0 && leftClick == true)
                    {
                        StoreOldRGBA();

                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        
                        if (pose[idx].alpha <= 0.4f)
                        {
                            pose[idx].alpha = 1;
                        }
                        else if (pose[idx].alpha > 0.4f)
                        {
                            pose[idx].alpha = 0;                          
                        }
                       

                        reset_clicks();
                    }
                    break;


            //part visibility for dismembering models

                case intype.part_visibility:
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    // The root itself is excluded. Any other clicked part is attached to the root
                    // or detached from its current parent.
                    if (idx >= 0 && leftClick == true && idx != root_select)
                    {
                        reset_clicks();
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        // An unattached part is linked as a child of the root and made fully
                        // visible, while the root's child list has room.
                        if (parts[idx].parent < 0)
                        {
                            if (parts[root_select].num_children < MAX_CHILDREN)
                            {
                                parts[idx].parent = root_select;

                                parts[root_select].child_list[parts[root_select].num_children] = idx;
                                parts[root_select].num_children += 1;

                                pose[idx].alpha = 1;
                            }
                        }
                        else
                        {
                            // Detaching rebuilds the old parent's child_list from scratch by
                            // scanning parts 0 to cnt - 1 for that parent, in index order.
                            // Example: children 2, 5 and 7, with 5 detached, leave [2, 7] and
                            // num_children 2. The do-while visits index 0 even when cnt is 0.
                            int old_parent = parts[idx].parent;
                            parts[idx].parent = -1;

                            int i = 0;
                            int j = 0;
                            do
                            {
                                
                                if (parts[i].parent == old_parent)
                                {
                                    parts[old_parent].child_list[j] = i;
                                    j++;
                                }
                                ++i;
                            } while (i < cnt);
                            parts[old_parent].num_children = j;


                        }

                        
                    }
                    break;


                case intype.set_color:

                     pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    // Escape cancels colour picking: it clears isolated_part, returns to
                    // last_action and restores the saved pan offset.
                    if (inp.KeyPressed(Keys.Escape))
                    {
                        isolated_part = -1;
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                    }
                    else
                    {
                        if (isolated_part < 0)
                        {
                            idx = FindRectWithMouse(pan);
                            i_red = idx;

                            // Clicking a part isolates it and copies its pose colour and alpha
                            // into red_sel, green_sel, blue_sel and alpha_sel.
                            if (idx >= 0 && leftClick == true)
                            {
                                targ_snd.Play(0.7f, 0.0f, 0.0f);
                                isolated_part = idx;
                                red_sel = pose[idx].red;
                                green_sel = pose[idx].green;
                                blue_sel = pose[idx].blue;
                                alpha_sel = pose[idx].alpha;

                                reset_clicks();
                            }

                            // Ctrl+A sets isolated_part without a part click, so the state moves
                            // on to choose_color with the selection values left as they were.
                            if (inp.ControlDown() && inp.KeyPressed(Keys.A))
                            {

                                isolated_part = 999999;
                            }
                        }
                        // As soon as isolated_part is non-negative, the mode switches to
                        // choose_color, and the current colours are saved for undo in the same
                        // frame.
                        if (isolated_part >= 0)
                        {                        
                            input_action = intype.choose_color;
                            StoreOldRGBA();
                        }
                    }
                    break;

                case intype.choose_color:

                     pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }
                    

                    // choose_color only handles panning and Escape in this method; Escape ends the
                    // colour edit the same way as in set_color.
                    if (inp.KeyPressed(Keys.Escape))
                    {
                        isolated_part = -1;
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                    }
                    break;

                case intype.set_parent:

                     pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    // Parent assignment takes two clicks: the first picks the child as
                    // isolated_part, and the second picks its new parent.
                    if (isolated_part < 0)
                    {
                        idx = FindRectWithMouse(pan);
                        i_red = idx;

                        if (idx >= 0 && leftClick == true)
                        {
                            targ_snd.Play(0.7f, 0.0f, 0.0f);
                            isolated_part = idx;
                            reset_clicks();
                        }
                    }
                    else
                    {
                        idx = FindRectWithMouse(pan);
                        i_red = idx;

                        // A part cannot be its own parent.
                        if (idx >= 0 && idx != isolated_part && leftClick == true)
                        {
                            reset_clicks();
                            targ_snd.Play(0.7f, 0.0f, 0.0f);

                            // CalculateChildren() runs before SetupBoneSystem() and
                            // ModifyPose(scale_children, true), the same order the Delete branch
                            // uses. The editor then returns to animation mode with the saved pan.
                            parts[isolated_part].parent = idx;

                            CalculateChildren();
                            
                            input_action = intype.animation_editor;
                            pan_offset = store_pan_offset;
                            SetupBoneSystem();
                            ModifyPose(scale_children, true);
                        }
                        // Delete detaches the child instead, followed by the same rebuild calls.
                        // Escape returns to the animation editor without changing any link.
                        if(inp.KeyPressed(Keys.Delete)){
                            snap_snd.Play(0.5f, 0.0f, 0.0f);
                            parts[isolated_part].parent = -1;
                            CalculateChildren();
                            input_action = intype.animation_editor;
                            SetupBoneSystem();
                            ModifyPose(scale_children, true);
                        }
                        if (inp.KeyPressed(Keys.Escape))
                        {
                            input_action = intype.animation_editor;
                        }
                    }
                    break;

                // Same link-building flow as edit_bones, with three differences: hovering_over is
                // found here with FindRectWithMouse, no temp_point is recorded when a chain ends,
                // and Escape rebuilds the bone system and pose before returning to last_action.
                case intype.connection_mapper:

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    hovering_over = FindRectWithMouse(pan);
                    i_red = hovering_over;

                    switch (bone_mode)
                    {
                        case EditBone.none:

                            if (hovering_over >= 0 && root_select == -1 && leftClick == true)
                            {

                                store_arrange_i(hovering_over);

                                root_select = hovering_over;    // root is the mover/actor
                                current_parent = root_select;   // parent to receive a new sprite as answer
                                bone_mode = EditBone.pick_child;    // input needed

                                parts[hovering_over].parent = -1;
                                reset_clicks();

                            }

                            break;

                        case EditBone.pick_child:

                            if (hovering_over >= 0)
                            {


                                if (leftClick == true)
                                {

                                    if (current_parent != hovering_over)
                                    {
                                        store_arrange_i(hovering_over, current_parent);

                                        parts[hovering_over].parent = current_parent;   // attachment made of child to each parent

                                        if (parts[current_parent].num_children >= MAX_CHILDREN)
                                        {
                                            Console.WriteLine("warning: exceeded max children");
                                        }
                                        else
                                        {
                                            parts[current_parent].child_list[parts[current_parent].num_children] = hovering_over;
                                            parts[current_parent].num_children += 1;
                                        }

                                        current_parent = hovering_over;
                                    }
                                    else
                                    {
                                        if (current_parent >= 0)
                                        {
                                            store_arrange(0);
                                            bone_mode = EditBone.pick_parent;
                                        }
                                    }
                                    reset_clicks();
                                }
                            }
                            else
                            {
                                if (leftClick == true && current_parent >= 0)
                                {
                                    store_arrange_i(current_parent);
                                    bone_mode = EditBone.pick_parent;
                                    reset_clicks();
                                }
                            }
                            if (inp.RightMouseClick())
                            {
                                bone_mode = EditBone.pick_parent;
                                if (current_parent == root_select)
                                {
                                    root_select = -1;
                                    current_parent = -1;
                                    bone_mode = EditBone.none;
                                }
                            }

                            if (inp.Delete() == true)
                            {
                                store_arrange_i(hovering_over);
                                DeleteBone(hovering_over);
                            }

                            break;

                        case EditBone.pick_parent:

                            if (hovering_over >= 0 && leftClick == true)
                            {

                                current_parent = hovering_over;
                                bone_mode = EditBone.pick_child;
                                reset_clicks();
                            }
                            if (inp.Delete() == true)
                            {
                                store_arrange_i(hovering_over);
                                DeleteBone(hovering_over);
                            }

                            break;
                    }

                    // Same undo handling as in edit_bones, with type 10 restoring both the child
                    // and its parent.
                    if (undo == true && stack_arrange_type.count > 0)
                    {
                        if(stack_arrange_type.Pop() == 10){

                            hovering_over = stack_parts_int.Pop();
                            parts[hovering_over] = stack_parts.Pop().Copy();
                            stack_arrange_type.Pop();

                            current_parent = stack_parts_int.Pop();
                            parts[current_parent] = stack_parts.Pop().Copy();

                            undo = false;
                        }
                        else
                        {
                            hovering_over = stack_parts_int.Pop();
                            parts[hovering_over] = stack_parts.Pop().Copy();
                            undo = false;
                        }
                    }

                    if (inp.KeyPressed(Keys.Escape))
                    {
                        SetupBoneSystem();
                        ModifyPose(scale_children, true);
                        input_action = last_action;
                    }
                    break;

                //-----------------------
                case intype.swap_parts:
                    
                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }


                
                    // The first part comes from hovering_over and from inp.LeftMouseClick()
                    // directly, so the click-text filter on leftClick does not apply here. The pan
                    // offset is saved and zeroed for the second pick.
                    if (hovering_over >= 0 && inp.LeftMouseClick() == true)
                    {
                        reset_clicks();
                        replace_index = hovering_over;
                        input_action = intype.swap_parts2;
                        store_pan_offset = pan_offset;
                        pan_offset = Vector2.Zero;
                    }
                    break;

                case intype.swap_parts2:

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }


                    idx = FindRectWithMouse(pan);
                    i_red = idx;

                    if (idx >= 0 && leftClick == true)
                    {
                        targ_snd.Play(0.7f, 0.0f, 0.0f);
                        // Clicking the same part again calls swap_parts(-1) rather than swapping
                        // the part with itself. Either way the editor returns to animation mode
                        // with the saved pan.
                        if (idx != replace_index) { swap_parts(idx); }
                        else { swap_parts(-1); }
                        input_action = intype.animation_editor;
                        pan_offset = store_pan_offset;
                        reset_clicks();
                    }
                    break;


                //-----------------------
                case intype.copy_key_for_part:

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }


                    // Escape switches back to the animation editor, but this frame still handles
                    // the part under the cursor below.
                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = intype.animation_editor;
                        pan_offset = store_pan_offset;
                    }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;
                    // With Control held, clicks only add parts to keycopy_index, ignoring
                    // duplicates. A click without Control adds that last part, calls CapturePose()
                    // and returns to the animation editor.
                    if(inp.ControlDown()){
                        if (idx >= 0 && leftClick == true)
                        {
                            snap_snd.Play(0.5f, 0.0f, 0.0f);
                            if (keycopy_index.Contains(idx) == false) { keycopy_index.Add(idx); }
                            reset_clicks();
                        }
                    }
                    else{
                        if (idx >= 0 && leftClick == true)
                        {
                            targ_snd.Play(0.7f, 0.0f, 0.0f);
                            if(keycopy_index.Contains(idx)== false){keycopy_index.Add(idx);}
                            CapturePose();
                            reset_clicks();
                            pan_offset = store_pan_offset;
                            input_action = intype.animation_editor;
                        }
                    }
                    break;


                case intype.key_blend:

                    pan = GetPanningInput();
                    if (pan == true) { GetMousePan(); }

                    // blend_key1 and blend_key2 are cleared on every frame spent in this state.
                    blend_key1 = -1;
                    blend_key2 = -1;

                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = intype.animation_editor;
                        pan_offset = store_pan_offset;
                    }

                    idx = FindRectWithMouse(pan);
                    i_red = idx;
                    // Same selection scheme as key copying, but a plain click moves on to
                    // key_blend2 instead of acting at once.
                    if(inp.ControlDown()){
                        if (idx >= 0 && leftClick == true)
                        {
                            snap_snd.Play(0.5f, 0.0f, 0.0f);
                            if (keyblend_index.Contains(idx) == false) { keyblend_index.Add(idx); }
                            reset_clicks();
                        }
                    }
                    else{
                        if (idx >= 0 && leftClick == true)
                        {
                            targ_snd.Play(0.7f, 0.0f, 0.0f);
                            if(keyblend_index.Contains(idx)== false) { keyblend_index.Add(idx); }
                            reset_clicks(); 
                            input_action = intype.key_blend2;
                            pan_offset = store_pan_offset;
                        }
                    }
                    break;


                //-----------------------
                case intype.position_background:
                case intype.resize_background:

                    // Positioning and resizing share this handler. As in pivot picking, panning is
                    // inferred from a non-zero pan_offset.
                    msV = mosV;

                    pan = false;
                    if (pan_offset != Vector2.Zero)
                    {
                        pan = true;
                        GetMousePan();
                        msV = pan_mosV;
                    }

                    // A left click saves the current position and cursor, and Alt with the click
                    // also moves the background to zero. Dragging then sets backPos to old_backPos
                    // plus the cursor travel, updated only on frames where the mouse moved with
                    // the button held on both frames.
                    if (inp.LeftMouseClick())
                    {
                        old_backPos = backPos;
                        start_vec1 = msV;
                        if(inp.AltDown())
                        {
                            backPos = Vector2.Zero;
                        }
                    }
                    if (inp.LeftMouseDown() == true && old_ms.LeftButton == ButtonState.Pressed)
                    {
                        if (ms.X != old_ms.X || ms.Y != old_ms.Y)
                        {
                            
                            Vector2 tempv2 = msV - start_vec1;
                            backPos = old_backPos + tempv2;
                        }
                    }

                    // A right click saves the scale and cursor. With Alt, the scale is reset to
                    // one before it is saved, so the drag starts from one.
                    if (inp.RightMouseClick())
                    {
                        if (inp.AltDown())
                        {
                            backScale = Vector2.One;
                        }
                        old_backScale = backScale;
                        start_vec2 = msV;
                    }

                    if (inp.RightMouseDown() == true && old_ms.RightButton == ButtonState.Pressed)
                    {
                        if (ms.X != old_ms.X || ms.Y != old_ms.Y)
                        {
                            // Scale changes by one unit per 100 pixels of travel, so dragging (50,
                            // 0) adds (0.5, 0). Shift adds the X and Y travel and uses the sum for
                            // both, so (30, 20) adds (0.5, 0.5).
                            Vector2 tempv2 = msV - start_vec2;

                            if (inp.ShiftDown())
                            {
                                tempv2.X = tempv2.X + tempv2.Y;
                                tempv2.Y = tempv2.X;
                            }

                            backScale = old_backScale + tempv2/100;

                        }
                    }


                    break;

                    // ------------------------- decorate model segments with simple boundary boxes (rectangles) to use as hit boxes and hurt boxes
                case intype.create_bbox:
                    
                // The box-creation states share this handler. msV is raised by 20 pixels, matching
                // the 20 used in part offsets and pivot picking.
                case intype.add_bbox_frame:
                case intype.add_bbox_frame2:

                    msV = mosV;

                    pan = GetPanningInput();
                    if (pan == true)
                    {
                        GetMousePan();
                        msV = pan_mosV;
                    }

                    msV.Y -= 20;

                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                        box_select_stage = 0;
                    }
                    else
                    {
                        // The key control keeps working here, but its returned alpha is discarded,
                        // so the global alpha does not change in this mode. A key change rebuilds
                        // the working character.
                        keyControl.Update(ms, old_ms, kb, old_kb, keySnap, gameTime, loop, alpha_on_all, move_only);
                        if (keyControl.last_key != keyControl.current_key)
                        {
                            adding_angle = 0;
                            UpdateWorkingCharacter();
                        }

                        // C picks white. Period and comma step through palette entries 0 to 19
                        // with wrap-around (19 goes to 0, 0 goes to 19). Every choice sets the
                        // colour's alpha to bbox_alpha.
                        if (inp.KeyPressed(Keys.C))
                        {
                            box_color = Color.White;
                            box_color.A = bbox_alpha;
                        }
                        if (inp.KeyPressed(Keys.OemPeriod))
                        {
                            pal_rot += 1;
                            if (pal_rot > 19) { pal_rot = 0; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                        }
                        if (inp.KeyPressed(Keys.OemComma))
                        {
                            pal_rot -= 1;
                            if (pal_rot < 0) { pal_rot = 19; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                        }

                        // The digit keys choose bbox_type. 0 is white and named receives hit, 1 is
                        // red and named deals hit, and 2 to 9 are custom types that keep the
                        // current colour.
                        if (inp.KeyPressed(Keys.D0))
                        {
                            bbox_type = 0;
                            bbox_type_name = " (receives hit)";
                            box_color = new Color(255, 255, 255, (int)bbox_alpha);
                        }
                        if (inp.KeyPressed(Keys.D1))
                        {
                            bbox_type = 1;
                            bbox_type_name = " (deals hit)";
                            box_color = new Color(255, 0, 0, (int)bbox_alpha);
                        }
                        if (inp.KeyPressed(Keys.D2))
                        {
                            bbox_type = 2;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D3))
                        {
                            bbox_type = 3;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D4))
                        {
                            bbox_type = 4;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D5))
                        {
                            bbox_type = 5;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D6))
                        {
                            bbox_type = 6;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D7))
                        {
                            bbox_type = 7;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D8))
                        {
                            bbox_type = 8;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D9))
                        {
                            bbox_type = 9;
                            bbox_type_name = " (custom)";
                        }
                        

                        // While transition is set, clicks are discarded until the left button is
                        // released, so a button still held from before does not start a box.
                        if (transition == true)
                        {
                            reset_clicks();
                            if (inp.LeftMouseDown() == false)
                            {
                                transition = false;
                            }
                        }
                        else if (ms.Y > 20 && ms.Y < s_height - 100)
                        {
                            // Boxes are drawn only while the raw mouse Y lies between 20 and
                            // s_height - 100. A click sets the start corner and stage 1, and
                            // holding the button then updates the rectangle every frame.
                            if (leftClick)
                            {
                                box_start_corner = msV;
                                reset_clicks();
                                create_box_stage = 1;
                            }
                            else if (ms.LeftButton == ButtonState.Pressed && old_ms.LeftButton == ButtonState.Pressed && create_box_stage == 1)
                            {
                                 // The corners are sorted so the rectangle never has negative
                                 // size, whichever way the drag goes. Example: start (100, 80) and
                                 // cursor (60, 120) give Rectangle(60, 80, 40, 40).
                                 int X1 = (int)box_start_corner.X;
                                 int Y1 = (int)box_start_corner.Y;
                                 int X2 = (int)msV.X;
                                 int Y2 = (int)msV.Y;
                                 if (X2 < X1)
                                 {
                                     int T1 = X1;
                                     X1 = X2;
                                     X2 = T1;
                                 }
                                 if (Y2 < Y1)
                                 {
                                     int T1 = Y1;
                                     Y1 = Y2;
                                     Y2 = T1;
                                 }

                                 box_select_rect = new Rectangle(X1, Y1, X2 - X1, Y2 - Y1); 
                                
                                box_ghost_rec = box_select_rect;
                            }
                        }
                    }
                    break;


                case intype.select_bbox:

                    // Box selection uses the same cursor offset, Escape handling and key control
                    // as box creation.
                    msV = mosV;

                    pan = GetPanningInput();
                    if (pan == true)
                    {
                        GetMousePan();
                        msV = pan_mosV;
                    }

                    msV.Y -= 20;

                    if (inp.KeyPressed(Keys.Escape))
                    {
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                        box_select_stage = 0;
                    }
                    else
                    {
                        keyControl.Update(ms, old_ms, kb, old_kb, keySnap, gameTime, loop, alpha_on_all, move_only);
                        if (keyControl.last_key != keyControl.current_key)
                        {
                            adding_angle = 0;
                            UpdateWorkingCharacter();
                        }

                        if (ms.Y > 20 && ms.Y < s_height - 100)
                        {
                            // box_select_stage is set to 1 after this test on every frame, so a
                            // click on the first frame after the stage was zeroed is ignored. A
                            // later click in the drawing area with a box selected returns to the
                            // animation editor.
                            if (box_select_stage > 0 && leftClick && selected_bbox >= 0)
                            {
                                reset_clicks();
                                box_select_stage = 0;
                                input_action = intype.animation_editor;
                            }
                        }
                        box_select_stage = 1;

                        // The digit keys pick that box of box_anims[selected_bbox_anim] directly,
                        // but only if the animation has more boxes than the digit. With three
                        // boxes, 0, 1 and 2 work and 3 is ignored. Only the first match in the
                        // chain is used.
                        int n_bic = box_anims[selected_bbox_anim].bboxes.Count;
                        if (n_bic > 0 && inp.KeyPressed(Keys.D0))
                        {
                            selected_bbox = 0;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 1 && inp.KeyPressed(Keys.D1))
                        {
                            selected_bbox = 1;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 2 && inp.KeyPressed(Keys.D2))
                        {
                            selected_bbox = 2;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 3 && inp.KeyPressed(Keys.D3))
                        {
                            selected_bbox = 3;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 4 && inp.KeyPressed(Keys.D4))
                        {
                            selected_bbox = 4;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 5 && inp.KeyPressed(Keys.D5))
                        {
                            selected_bbox = 5;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 6 && inp.KeyPressed(Keys.D6))
                        {
                            selected_bbox = 6;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 7 && inp.KeyPressed(Keys.D7))
                        {
                            selected_bbox = 7;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 8 && inp.KeyPressed(Keys.D8))
                        {
                            selected_bbox = 8;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }
                        else if (n_bic > 9 && inp.KeyPressed(Keys.D9))
                        {
                            selected_bbox = 9;
                            input_action = intype.animation_editor;
                            box_select_stage = 0;
                        }

                    }

                    break;

                case intype.edit_bbox:

                    msV = mosV;

                    pan = GetPanningInput();
                    if (pan == true)
                    {
                        GetMousePan();
                        msV = pan_mosV;
                    }

                    msV.Y -= 20;

                    // Editing needs a selected box. With none, or on Escape, the mode ends the
                    // same way as the other box states.
                    if (inp.KeyPressed(Keys.Escape) || selected_bbox < 0)
                    {
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                        box_select_stage = 0;
                    }
                    else
                    {
                        // The colour and type keys work as in box creation, but this case draws no
                        // rectangle.
                        keyControl.Update(ms, old_ms, kb, old_kb, keySnap, gameTime, loop, alpha_on_all, move_only);
                        if (keyControl.last_key != keyControl.current_key)
                        {
                            adding_angle = 0;
                            UpdateWorkingCharacter();
                        }


                        if (inp.KeyPressed(Keys.C))
                        {
                            box_color = Color.White;
                            box_color.A = bbox_alpha;
                        }
                        if (inp.KeyPressed(Keys.OemPeriod))
                        {
                            pal_rot += 1;
                            if (pal_rot > 19) { pal_rot = 0; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                        }
                        if (inp.KeyPressed(Keys.OemComma))
                        {
                            pal_rot -= 1;
                            if (pal_rot < 0) { pal_rot = 19; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                        }

                        if (inp.KeyPressed(Keys.D0))
                        {
                            bbox_type = 0;
                            bbox_type_name = " (receives hit)";
                            box_color = new Color(255, 255, 255, (int)bbox_alpha);
                        }
                        if (inp.KeyPressed(Keys.D1))
                        {
                            bbox_type = 1;
                            bbox_type_name = " (deals hit)";
                            box_color = new Color(255, 0, 0, (int)bbox_alpha);
                        }
                        if (inp.KeyPressed(Keys.D2))
                        {
                            bbox_type = 2;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D3))
                        {
                            bbox_type = 3;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D4))
                        {
                            bbox_type = 4;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D5))
                        {
                            bbox_type = 5;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D6))
                        {
                            bbox_type = 6;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D7))
                        {
                            bbox_type = 7;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D8))
                        {
                            bbox_type = 8;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D9))
                        {
                            bbox_type = 9;
                            bbox_type_name = " (custom)";
                        }
                    }

                    break;



            
                case intype.set_box_type:

                    msV = mosV;

                    pan = GetPanningInput();
                    if (pan == true)
                    {
                        GetMousePan();
                        msV = pan_mosV;
                    }

                    msV.Y -= 20;

                    if (inp.KeyPressed(Keys.Escape) || selected_bbox < 0)
                    {
                        input_action = last_action;
                        pan_offset = store_pan_offset;
                        box_select_stage = 0;
                    }
                    else
                    {
                        keyControl.Update(ms, old_ms, kb, old_kb, keySnap, gameTime, loop, alpha_on_all, move_only);
                        if (keyControl.last_key != keyControl.current_key)
                        {
                            adding_angle = 0;
                            UpdateWorkingCharacter();
                        }


                        // Here period, comma, 0 and 1 also write the new colour into the selected
                        // box's col. C changes only box_color, and 2 to 9 change only bbox_type
                        // and its name.
                        if (inp.KeyPressed(Keys.C))
                        {
                            box_color = Color.White;
                            box_color.A = bbox_alpha;
                        }
                        if (inp.KeyPressed(Keys.OemPeriod))
                        {
                            pal_rot += 1;
                            if (pal_rot > 19) { pal_rot = 0; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                            box_anims[selected_bbox_anim].bboxes[selected_bbox].col = box_color;
                        }
                        if (inp.KeyPressed(Keys.OemComma))
                        {
                            pal_rot -= 1;
                            if (pal_rot < 0) { pal_rot = 19; }
                            box_color = palette[pal_rot];
                            box_color.A = bbox_alpha;
                            box_anims[selected_bbox_anim].bboxes[selected_bbox].col = box_color;
                        }

                        if (inp.KeyPressed(Keys.D0))
                        {
                            bbox_type = 0;
                            bbox_type_name = " (receives hit)";
                            box_color = new Color(255, 255, 255, (int)bbox_alpha);
                            box_anims[selected_bbox_anim].bboxes[selected_bbox].col = box_color;
                        }
                        if (inp.KeyPressed(Keys.D1))
                        {
                            bbox_type = 1;
                            bbox_type_name = " (deals hit)";
                            box_color = new Color(255, 0, 0, (int)bbox_alpha);
                            box_anims[selected_bbox_anim].bboxes[selected_bbox].col = box_color;
                        }
                        if (inp.KeyPressed(Keys.D2))
                        {
                            bbox_type = 2;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D3))
                        {
                            bbox_type = 3;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D4))
                        {
                            bbox_type = 4;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D5))
                        {
                            bbox_type = 5;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D6))
                        {
                            bbox_type = 6;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D7))
                        {
                            bbox_type = 7;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D8))
                        {
                            bbox_type = 8;
                            bbox_type_name = " (custom)";
                        }
                        if (inp.KeyPressed(Keys.D9))
                        {
                            bbox_type = 9;
                            bbox_type_name = " (custom)";
                        }
                    }

                    break;

                // No input is handled in this state.
                case intype.none:
                    // time to chill
                    break;

            }
            // Passes the frame on to the base Game class, which updates any registered game
            // components.
            base.Update(gameTime);
        }   
    }
}
