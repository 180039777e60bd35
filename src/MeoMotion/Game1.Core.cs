/*
 * Holds the editor's shared state: the sheet's parts, poses and per-frame keys, the undo stacks,
 * input and pan state, and the atlas rectangles the editor art is cut from. The constructor fixes
 * the 1280×720 back buffer. Initialize fills every part slot, and its base call then runs
 * LoadContent, which loads the art, sounds and font and builds the objects that depend on them.
 * GetPanningInput keeps pan_offset, and GetMousePan, FindRectWithMouse and DrawRect all apply that
 * offset together with the sheet's 20 px downward shift, so hit tests and outlines line up with
 * the drawn sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Game1's state, start-up and the small helpers every mode shares.
    /// </summary>
    public partial class Game1 : Game
    {
        // Bbox reads these two through the class, so they are static.
        public static List<BboxAnim> box_anims = new List<BboxAnim>();
        /// <summary>
        /// Initialize resets this to 0 and leaves box_anims holding exactly one BboxAnim, so
        /// box_anims[animation_number] is valid from the first frame.
        /// </summary>
        public static int animation_number;

        // Doubles as the most parts a sheet may hold and as a text line offset in Draw.
        public const int MAX_CHILDREN = 80;
        // Frames 0 to 1000 of the timeline.
        public const int MAX_KEYS = 1001;

        internal GraphicsDeviceManager graphics;
        internal SpriteBatch spriteBatch;
        internal RenderTarget2D renderTarget;
        internal QuadBatch batch;
        internal Text text;
        internal Input inp;
        internal KeyControl keyControl;
        internal FontSystem font_system;

        /// <summary>
        /// h_width and h_height are set once in the constructor from these sizes; changing s_width
        /// or s_height later does not update them.
        /// </summary>
        internal int s_width = 1280, s_height = 720, h_width, h_height;
        internal Vector2 screen_center;

        // Textures load from files at run time; the editor art is one atlas of source rects.
        internal Texture2D editorTex, sheetTex, backgroundTex;
        internal SoundEffect open_snd, targ_snd, snap_snd;
        internal BlendState BLEND_TYPE = BlendState.NonPremultiplied;
        internal SamplerState SAMPLE = SamplerState.PointClamp;
        internal Rectangle file_menu_rect = new Rectangle(0, 0, 290, 150);
        internal Rectangle export_menu_rect = new Rectangle(0, 384, 276, 56);
        internal Rectangle menu_rect = new Rectangle(300, 0, 60, 20);
        internal Rectangle tools_rect1 = new Rectangle(360, 0, 60, 20);
        internal Rectangle magnify_rect_off = new Rectangle(420, 0, 24, 20);
        internal Rectangle magnify_rect_on = new Rectangle(444, 0, 24, 20);
        internal Rectangle scale_children_rect_off = new Rectangle(468, 0, 24, 20);
        internal Rectangle scale_children_rect_on = new Rectangle(492, 0, 24, 20);
        internal Rectangle crosshairRect = new Rectangle(300, 24, 16, 16);
        internal Rectangle pixel = new Rectangle(300, 44, 1, 1);
        internal Rectangle grid_rect = new Rectangle(300, 50, 128, 128);
        internal Rectangle background = new Rectangle(440, 50, 128, 128);
        internal Color bg_col = new Color(90, 90, 90);
        internal Color grid_color = new Color(255, 255, 255, 40);
        internal Color[] palette;
        /// <summary>
        /// box_color starts with the same alpha as bbox_alpha, 120 of 255.
        /// </summary>
        internal byte bbox_alpha = 120;
        internal Color box_color = new Color(255, 255, 255, 120);
        internal Color col_sel = Color.White;

        internal KeyboardState kb, old_kb;
        internal MouseState ms, old_ms;
        /// <summary>
        /// pan_mosV is mosV minus pan_offset, written by GetMousePan; start_pan_mos and
        /// start_pan_offset hold where the current pan drag began.
        /// </summary>
        internal Vector2 mosV, pan_mosV, msV, pan_offset, store_pan_offset, start_pan_mos, start_pan_offset;
        internal bool mouseClick, leftClick, window_has_focus;
        internal int previousScrollValue;

        internal intype input_action = intype.starting_new_project;
        internal intype last_action = intype.none;
        /// <summary>
        /// SaveProject moves to return_to when it finishes, unless an Open is waiting on the save.
        /// </summary>
        internal intype return_to = intype.none;
        internal EditBone bone_mode = EditBone.none;
        internal OptionType options = OptionType.none;
        // first_pivot_edit starts set, so saving and exporting are blocked on the start screen
        // as on a freshly loaded sheet, until the pivots are confirmed.
        internal bool inputs1 = true, done, ask_exit, trip_open, first_pivot_edit = true, arrange_edited;
        internal bool showGrid = true, showHelp, magnify, scale_children, export_menu_open;
        internal bool background_loaded, show_connectmap_char, show_bboxes = true;
        internal bool loop = true, keySnap, lock_scales, move_only, move_by_arrows, first_rotate = true;
        internal bool transition, box_edit_mode, animated_before, prev_alphaz_match = true;
        internal bool DEPTH_ONLY, color_only;

        internal string fileStr = "", image_filename = "", new_image_filename = "", txtFile = "";
        internal string ProjectFileName = "", ExportFileName = "", BackgroundFileName = "";
        internal string RecentProjectFolder = "", RecentExportFolder = "";
        internal string str_report = "ok", show_error = "", animation_name = "animation", bbox_name = "";
        internal string bbox_type_name = " (receives hit)";
        internal int error_show, make_spr_stage;

        internal Part[] parts = new Part[MAX_CHILDREN];
        internal Pose[] pose = new Pose[MAX_CHILDREN];
        /// <summary>
        /// Indexed [part, frame]: 80 × 1001 = 80,080 entries, which Initialize does not fill.
        /// </summary>
        internal Key[,] keys = new Key[MAX_CHILDREN, MAX_KEYS];
        // drawOrder[slot] is the working order, DrawOrder[slot, frame] the order kept per key.
        internal int[] drawOrder = new int[MAX_CHILDREN];
        internal int[,] DrawOrder = new int[MAX_CHILDREN, MAX_KEYS];
        /// <summary>
        /// cnt is the number of part slots in use; FindRectWithMouse and DrawRect's callers only
        /// look at slots 0 to cnt-1, and the rest of the 80 are ignored.
        /// </summary>
        internal int cnt, key_count, total_animations = 1, root_select = -1, current_parent = -1;
        internal int hovering_over = -1, selected = -1, prev_selected = -1, scale_select = -1;
        internal int mov_selected = -1, prev_mov_selected = -1, isolated_part = -1, isolated_arrange = -1;
        internal int i_red = -1, replace_index = -1, vert_mov, old_vert_mov, draw_order_key;
        internal int current_particle, copy_key_srce = -1, CopyPose = -1, blend_key1 = -1, blend_key2 = -1;
        internal int selected_bbox = -1, selected_bbox_anim, box_select_stage, create_box_stage, pal_rot, bbox_type;
        internal int old_matching_total, old_non_matching_total, move_key = -1;

        internal Vector2 start_mos, start_mos_scale, old_off, old_scale, start_box_select, box_start_corner;
        internal Vector2 backPos, backScale = Vector2.One, old_backPos, old_backScale, start_vec1, start_vec2;
        internal Vector2[] old_group_off = new Vector2[MAX_CHILDREN];
        internal float adding_angle, angle1, old_angle, original_angle, alpha_on_all = 1;
        internal float red_sel = 1, green_sel = 1, blue_sel = 1, alpha_sel = 1;
        internal Rectangle box_select_rect, box_ghost_rec, last_drawn_midbox;
        internal List<int> selection_group = new List<int>();
        internal List<int> keycopy_index = new List<int>();
        internal List<int> keyblend_index = new List<int>();

        internal UndoStack<int> stack_pivot_int = new UndoStack<int>();
        internal UndoStack<Vector2> stack_pivot_vector2 = new UndoStack<Vector2>();
        internal UndoStack<Part> stack_parts = new UndoStack<Part>();
        internal UndoStack<int> stack_parts_int = new UndoStack<int>();
        internal UndoStack<int> stack_arrange_type = new UndoStack<int>();
        internal UndoStack<int> stack_edit_type = new UndoStack<int>();
        internal UndoStack<int> stack_edit_index1 = new UndoStack<int>();
        internal UndoStack<Pose> stack_pose = new UndoStack<Pose>();
        /// <summary>
        /// These three arrays hold one stack per part slot. Their elements start null and only
        /// Initialize creates all 80, so they must not be touched before it runs.
        /// </summary>
        internal UndoStack<int>[] stack_arrange_orders = new UndoStack<int>[MAX_CHILDREN];
        internal UndoStack<int>[] stack_z_orders = new UndoStack<int>[MAX_CHILDREN];
        internal UndoStack<RGBA>[] stack_pose_rgba = new UndoStack<RGBA>[MAX_CHILDREN];

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = s_width;
            graphics.PreferredBackBufferHeight = s_height;
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            // Draw saves the old input states, so each Update needs its Draw: a fixed time step
            // runs several Updates after a slow frame and counts one click or key press in each.
            IsFixedTimeStep = false;
            // With the default size, 1280/2 = 640 and 720/2 = 360, so screen_center is (640, 360).
            // WriteAnimations subtracts it to make box rectangles relative to the root.
            h_width = s_width / 2;
            h_height = s_height / 2;
            screen_center = new Vector2(h_width, h_height);
        }

        protected override void Initialize()
        {
            Window.Title = "MeoMotion";
            // Runs once for each of the 80 slots. drawOrder starts as the identity order 0, 1, 2 …
            // 79.
            int i = 0;
            do
            {
                parts[i] = new Part();
                pose[i] = new Pose();
                stack_arrange_orders[i] = new UndoStack<int>();
                stack_z_orders[i] = new UndoStack<int>();
                stack_pose_rgba[i] = new UndoStack<RGBA>();
                drawOrder[i] = i;
                i++;
            } while (i < MAX_CHILDREN);
            // box_anims is static and outlives any one Game1, so it is cleared here so that a new
            // instance starts with a single empty BboxAnim.
            box_anims.Clear();
            box_anims.Add(new BboxAnim());
            animation_number = 0;
            // MonoGame's base Initialize calls LoadContent, so the part slots and undo stacks
            // above already exist when loading begins.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Resolved from the assembly's folder, so loading does not depend on the working
            // directory. Files are read directly rather than through the content pipeline.
            string content = Path.Combine(AppContext.BaseDirectory, Content.RootDirectory);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Same size as the back buffer, so the render target maps one to one onto the screen.
            renderTarget = new RenderTarget2D(GraphicsDevice, s_width, s_height);
            editorTex = LoadTexture(Path.Combine(content, "editor.png"));
            open_snd = LoadSound(Path.Combine(content, "open.wav"));
            targ_snd = LoadSound(Path.Combine(content, "targ.wav"));
            snap_snd = LoadSound(Path.Combine(content, "snap.wav"));

            // MEOMOTION_FONT may point at another TrueType file where DejaVu is not installed.
            string font_file = Environment.GetEnvironmentVariable("MEOMOTION_FONT");
            if (string.IsNullOrEmpty(font_file) == true)
            {
                font_file = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
            }
            font_system = new FontSystem();
            // File.ReadAllBytes throws when the path does not exist, and start-up stops here.
            font_system.AddFont(File.ReadAllBytes(font_file));

            inp = new Input(this);
            batch = new QuadBatch(GraphicsDevice);
            // Text takes the batch, input and font system, so inp, batch and font_system must be
            // created before it.
            text = new Text(batch, inp, font_system, s_width, s_height);
            text.Size = 0.76f;
            keyControl = new KeyControl(s_width, s_height);
            ReadRecentFolders();

            palette = new Color[] {
                Color.White, Color.Red, Color.Orange, Color.Yellow, Color.YellowGreen,
                Color.Lime, Color.Green, Color.Teal, Color.Cyan, Color.SkyBlue,
                Color.Blue, Color.Navy, Color.Purple, Color.Magenta, Color.HotPink,
                Color.Pink, Color.Brown, Color.Tan, Color.Gray, Color.Black };
        }

        /// <summary>
        /// The using block closes the file as soon as FromStream has read it. A missing file
        /// throws. ReadProject loads the sheet image through this method.
        /// </summary>
        internal Texture2D LoadTexture(string file_name)
        {
            using (FileStream stream = new FileStream(file_name, FileMode.Open, FileAccess.Read))
            {
                return Texture2D.FromStream(GraphicsDevice, stream);
            }
        }

        /// <summary>
        /// Static because, unlike LoadTexture, it needs no GraphicsDevice.
        /// </summary>
        private static SoundEffect LoadSound(string file_name)
        {
            using (FileStream stream = new FileStream(file_name, FileMode.Open, FileAccess.Read))
            {
                return SoundEffect.FromStream(stream);
            }
        }

        // Virtual so a test can drive kb and ms itself instead of the platform's input.
        internal virtual bool ApplicationIsActivated()
        {
            return IsActive;
        }

        internal bool MouseInRect(int x, int y, int w, int h)
        {
            // Half-open on both axes. For x = 300 and w = 60, mouse X values from 300 up to just
            // under 360 hit, and 360 does not, so rectangles placed edge to edge never both report
            // a hit.
            return mosV.X >= x && mosV.X < x + w && mosV.Y >= y && mosV.Y < y + h;
        }

        /// <summary>
        /// Space + mouse drag moves pan_offset and Alt+Space puts it back. True while a pan
        /// offset is in force, so callers switch to the pan-corrected mouse.
        /// </summary>
        internal bool GetPanningInput()
        {
            if (inp.KeyDown(Keys.Space) == true)
            {
                // Alt takes precedence: while Space and Alt are held, the offset is zeroed every
                // frame and no drag starts.
                if (inp.AltDown() == true)
                {
                    pan_offset = Vector2.Zero;
                }
                else if (inp.LeftMouseClick() == true)
                {
                    // The click frame records only the start; the offset itself moves on the
                    // following frames while the button stays down.
                    start_pan_mos = mosV;
                    start_pan_offset = pan_offset;
                }
                else if (inp.LeftMouseDown() == true)
                {
                    // Measured from the drag's start, not summed per frame. For example, a start
                    // offset of (10, 0) with the mouse moved from (100, 100) to (130, 90) gives
                    // (40, -10).
                    pan_offset = start_pan_offset + (mosV - start_pan_mos);
                }
            }
            // Stays true after Space is released, as long as a non-zero offset remains.
            return pan_offset != Vector2.Zero;
        }

        internal void GetMousePan()
        {
            // The inverse of the +pan_offset that DrawRect applies, so pan_mosV is in the same
            // space as the panned sheet.
            pan_mosV = mosV - pan_offset;
        }

        /// <summary>
        /// The part whose sheet rectangle holds the mouse; the sheet is drawn 20 px down and
        /// moved by the pan. -1 when none.
        /// </summary>
        internal int FindRectWithMouse(bool pan)
        {
            Vector2 m = mosV;
            if (pan == true) { m = mosV - pan_offset; }
            for (int i = 0; i < cnt; i++)
            {
                Rectangle r = parts[i].rect;
                // The 20 px shift applies to Y only. A part at (0, 0, 32, 32) is hit for mouse Y
                // from 20 up to just under 52. When rectangles overlap, the lowest index wins.
                if (m.X >= r.X && m.X < r.X + r.Width && m.Y >= r.Y + 20 && m.Y < r.Y + r.Height + 20)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Outline of a sheet-space rectangle, drawn 20 px down like the sheet and panned. Its
        /// lines are plain white, as the box modes draw it in the sheet's batch.
        /// </summary>
        internal void DrawRect(Rectangle rect, Color color, bool pan)
        {
            // Uses the same 20 px shift and pan as FindRectWithMouse, so an outline sits exactly
            // on the area that hit-tests as the part.
            Vector2 o = new Vector2(rect.X, rect.Y + 20);
            if (pan == true) { o += pan_offset; }
            // Four one-pixel lines go clockwise from the top-left corner and close back on it.
            batch.DrawLine(o, o + new Vector2(rect.Width, 0), color, 1);
            batch.DrawLine(o + new Vector2(rect.Width, 0), o + new Vector2(rect.Width, rect.Height), color, 1);
            batch.DrawLine(o + new Vector2(rect.Width, rect.Height), o + new Vector2(0, rect.Height), color, 1);
            batch.DrawLine(o + new Vector2(0, rect.Height), o, color, 1);
        }
    }
}
