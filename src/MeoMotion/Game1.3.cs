/*
 * Appends the character loaded in the editor to an existing export text file of spritesheet, part
 * and animation records, rewriting that file from a backup copy. ExportCombine first moves the
 * export file into local application data and scans the copy for totals, the packing extent and
 * whether the current image_filename is already listed. If the sheet is already listed, its
 * animation block is extended in place at its END_ANIMATION_DATA line. Otherwise the sheet's
 * pixels are pasted into a combined PNG, and a new sheet block is appended whose part rectangles
 * and pivots are offset to that position. Keys are written by stepping keyControl.current_key and
 * re-running UpdateWorkingCharacter and UpdateAnimation, so the exported transforms are the
 * evaluated pose. The working animation is switched slot by slot through StoreKeyInfo/ReadKeyInfo
 * and set back to slot 0 at the end.
 */
using System;
using System.IO;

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
        /// Returns "ok" on success, otherwise a human-readable error message; every failure is also
        /// written to the console. Reads shared editor state (parts, keys, pose, box_anims, cnt,
        /// root_select, loop, sheetTex) and changes animation_number, total_animations and
        /// keyControl.current_key as it goes.
        /// </summary>
        private string ExportCombine()
		{
			//format of COMBO_FILENAME line:
			//COMBO_FILENAME,[combo_filename],[x],[y],[total_parts],[total_animations],[total_keys_per_animation]		

			int mgoal_combo_x = 0;		//after combine, this is the combo_filename x coord
			int mgoal_combo_y = 0;		//after combine, this is the combo_filename y coord
			int mgoal_total_combo_parts = 0;	//this is the total parts for the combo_filename
			int mgoal_total_combo_animations = 0;	//this is the total animations for the combo_filename
			int mgoal_total_keys_per_animation = 0;	//this is the total keys per animation for the combo_filename
			int combo_animation_count = 0;

			// Used only as a lower bound for the keys-per-animation field written on the
			// COMBO_FILENAME line in both branches.
			int i = find_max_keys();	//get current animation's max_keys

			string incoming_filename = image_filename;	//this gets changed later on, but we wish to save it to compare to file contents later in the reading process
			// Converts a key slot index into the value written on TIME lines. With time_scale
			// 1.25, k = 1000 / 1000 = 1, so key 30 gives TIME 30; with time_scale 1, k = 1.25, so
			// key 8 gives TIME 10.
			float k = (1000f / (keyControl.time_scale * 800f));

			// Trims total_animations to the run of slots with at least two active keys. With 4
			// animations and slot 2 failing the test, total_animations becomes 2 and slots 2 and 3
			// are left out of the export.
			if (total_animations > 1)	//only one animation, skip this count
			{
				for (int m = 1; m < total_animations; m++)	//count how many animations use current spritesheet
				{
					StoreKeyInfo(animation_number);	//saves to temporary array location to be loaded later "Save last animation to temporary storage"
					animation_number = m;	//this is used to tell the loadkeyinfoToolStripMenuItem_Click subroutine which temporary animation slot to start loading from
					ReadKeyInfo(animation_number);	//this is a subroutine that loads the animation from the key_info_storage matrix at location animation_number

					if (count_active_keys() < 2)	//don't count single key files
					{
						total_animations = animation_number;
						break;
					}
				}
			}
			// The export loops below expect slot 0 to be the loaded animation when jj is 0, so
			// whatever slot the trimming loop stopped on is stored and slot 0 is read back.
			if (animation_number > 0) //must reset for export
			{
				StoreKeyInfo(animation_number);
				animation_number = 0;
				ReadKeyInfo(animation_number);
			}

			//the export file is moved here and read back while the export file is rewritten:
			string backupcopy;
			// The backup path is fixed, so one export overwrites the previous backup.
			backupcopy = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			backupcopy = Path.Combine(backupcopy, "Example Studio", "MeoMotion", "ExportBackup.txt");

			// CreateDirectory does nothing when the folder already exists, so running it whenever
			// the backup file is absent is harmless.
			if (!System.IO.File.Exists(backupcopy))
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(backupcopy)); //create dir because file doesn't exist

			// Returns before any file is touched, though the slot switching above has already
			// taken place.
			if (!System.IO.File.Exists(ExportFileName))
			{
				System.Console.WriteLine("The export file trying to combine to doesn't exist.");
				return "The export file trying to combine to doesn't exist.";
			}

			// File.Move throws when the destination exists, so any previous backup has to be
			// deleted first.
			if (System.IO.File.Exists(backupcopy))
			{
				System.IO.File.Delete(backupcopy);
			}
			// After this move the original exists only as the backup. The size checks move it back
			// before they return; any other later return leaves ExportFileName either missing or
			// partly written.
			System.IO.File.Move(ExportFileName, backupcopy);

            if (!System.IO.File.Exists(backupcopy))
            {
                System.Console.WriteLine("ERROR: moving temporary export file to local app data");
                return "ERROR: moving temporary export file to local app data";
            }
			//set up maximum textures size of combined textures and the coordinates
			//to place all animations at
			int max_texture_width = 0;
			int max_texture_height = 0;
			int this_width = 0, this_height = 0;
			int j;
			// Finds the furthest right and bottom pixel edge over the loaded parts: each part
			// contributes rect.X + Width and rect.Y + Height, and one is then added to each
			// maximum.
			for (j = 0; j < cnt; j++)	//we must first get dimensions of our current animation being combined
			{
				this_height = 0;
				this_width = 0;

				this_width = parts[j].rect.X + parts[j].rect.Width;
				this_height = parts[j].rect.Y + parts[j].rect.Height;

				if (max_texture_width < this_width)
					max_texture_width = this_width;

				if (max_texture_height < this_height)
					max_texture_height = this_height;
			}
			max_texture_width++;
			max_texture_height++;

			// Reused for every PART_RECTANGLE line in the scan; the fields are zeroed so the
			// struct is definitely assigned.
			Microsoft.Xna.Framework.Rectangle rec;
			rec.X = 0;
			rec.Y = 0;
			rec.Width = 0;
			rec.Height = 0;

			// Largest right and bottom edge of all part rectangles already in the file, which is
			// the used area of the combined sheet. A rectangle 100,0,50,40 alone gives 150 by 40.
			int mmax_combo_width = 0;
			int mmax_combo_height = 0;
			int mthis_width = 0;
			int mthis_height = 0;
			int medge = 0;

			// imagefilename_found marks that image_filename is already listed; can_add_sheet marks
			// that a COMBO_FILENAME line carries a nonzero next position;
			// compositeFilepairFoundOnce stops later lines from changing incoming_filename once it
			// has been chosen.
			bool imagefilename_found = false;
			bool can_add_sheet = false;
			bool compositeFilepairFoundOnce = false;

			// First pass: only gathers figures and flags, and writes nothing.
			using (StreamReader sr = new StreamReader(backupcopy))	//read file first to establish metrics
			{
				do
				{
					string[] strs = sr.ReadLine().Split(new char[] { ',' });
					string s = strs[0];

					switch (s)
					{
						// Fields are name, next x, next y, parts, animations, keys. A 0,0 position
						// is treated as no combined image, so the first SPRITESHEET_FILENAME line
						// then chooses the base image.
						case "COMBO_FILENAME":
							mgoal_combo_x = System.Convert.ToInt32(strs[2]);
							mgoal_combo_y = System.Convert.ToInt32(strs[3]);
							if (mgoal_combo_x == 0 && mgoal_combo_y == 0)
							{
								can_add_sheet = false;
							}
							else
							{
								can_add_sheet = true;
								incoming_filename = strs[1];
								compositeFilepairFoundOnce = true;
							}
							break;
						case "SPRITESHEET_FILENAME":
							// The three reads skip TOTAL_NUM_PARTS and ROOT_INDEX, the same order
							// the writer below produces. Those lines never reach the outer switch,
							// so the matching sheet's parts and animations stay out of the mgoal
							// totals and its animation count goes into combo_animation_count
							// instead.
							if (strs[1] == image_filename)
							{
								// Before adding this animation to any previously seen
								// animations, capture what we've read so far for future export
								if (!imagefilename_found && !can_add_sheet)
								{
									incoming_filename = strs[1];
								}

								imagefilename_found = true;
								strs = sr.ReadLine().Split(new char[] { ',' });
								strs = sr.ReadLine().Split(new char[] { ',' });
								strs = sr.ReadLine().Split(new char[] { ',' });
								// On an unexpected layout only the animation count is skipped; the
								// sheet still counts as found.
								if (strs[0] != "TOTAL_ANIMATIONS")
								{
									System.Console.WriteLine("strs[0]!=TOTAL_ANIMATIONS - unexpected file format");
									break;
								}
								combo_animation_count += System.Convert.ToInt32(strs[1]);
								break;
							}
							// With no combined image recorded, the first sheet listed becomes
							// incoming_filename, the image later loaded as the base of the
							// combined texture.
							if (!compositeFilepairFoundOnce)
							{
								compositeFilepairFoundOnce = true;
								incoming_filename = strs[1];
							}
							break;
						// Summed over every sheet block except a matching one, as described at the
						// SPRITESHEET_FILENAME case.
						case "TOTAL_NUM_PARTS":
							mgoal_total_combo_parts += System.Convert.ToInt32(strs[1]);
							break;
						case "TOTAL_ANIMATIONS":
							mgoal_total_combo_animations += System.Convert.ToInt32(strs[1]);
							break;
						// Keeps the largest key count of any animation, not the sum.
						case "ANIMATION_KEY_COUNT":
							medge = System.Convert.ToInt32(strs[1]);
							if (mgoal_total_keys_per_animation < medge)
								mgoal_total_keys_per_animation = medge;
							break;
						// Only the extent is tracked; the rectangles themselves are copied again
						// during the rewrite.
						case "PART_RECTANGLE":
							rec.X = System.Convert.ToInt32(strs[1]);
							rec.Y = System.Convert.ToInt32(strs[2]);
							rec.Width = System.Convert.ToInt32(strs[3]);
							rec.Height = System.Convert.ToInt32(strs[4]);

							mthis_width = rec.X + rec.Width;
							mthis_height = rec.Y + rec.Height;

							if (mmax_combo_width < mthis_width)
								mmax_combo_width = mthis_width;

							if (mmax_combo_height < mthis_height)
								mmax_combo_height = mthis_height;
							break;
					}
				} while (!sr.EndOfStream);

			} //close read to file in order to do all calculations above to build export file
			string combo_filename;

			Texture2D comboTex = null;
			int combo_x_add;
			int combo_y_add;
			int combo_image_width;
			int combo_image_height;

			Color[] combo_data = null;

			// Existing-sheet branch: no texture is built, only the text file is rewritten.
			if (imagefilename_found)
			{
				//this spritesheet was already exported to the file: rewrite the file, adding the current animations after its animations
				Boolean animation_already_found = false;

				// Adds the loaded character's cnt parts in place of the matching sheet's part
				// count that the scan skipped, so the PART_INDEX bound covers every part in the
				// file when the two counts agree.
				mgoal_total_combo_parts += cnt;
				using (StreamReader sr = new StreamReader(backupcopy))
				{
					animation_already_found = false;

					using (StreamWriter sw = new StreamWriter(ExportFileName))
					{
						// part_counter renumbers PART_INDEX across the whole file, and
						// seen_animation_count numbers animations across the whole file in this
						// branch; it is never reset per sheet.
						int p_count = 0;
						int z = 0;
						int total_animation_count = 0;
						int part_counter = 0;
						int m = 0;
						int seen_animation_count = 0;

						do
						{
							string[] strs = sr.ReadLine().Split(new char[] { ',' });
							string s = strs[0];

							switch (s)
							{
								case "COMBO_FILENAME":
									// ia adds the fields old_non_matching_total and
									// old_matching_total to the trimmed total_animations. ib is
									// the larger of the file's largest key count and the loaded
									// animation's max keys. Position and part fields are copied
									// through ToInt32, so a non-numeric field throws here.
									int ia = old_non_matching_total + total_animations + old_matching_total;
									int ib = mgoal_total_keys_per_animation;
									if (ib < i)
										ib = i;
									sw.WriteLine("COMBO_FILENAME," + strs[1] + "," + System.Convert.ToInt32(strs[2]) + "," + System.Convert.ToInt32(strs[3]) + "," + System.Convert.ToInt32(strs[4]) + "," + ia + "," + ib);
									break;
								case "SPRITESHEET_FILENAME":
									// The flag stays set until this sheet's END_ANIMATION_DATA,
									// where the new animations are inserted.
									if (strs[1] == image_filename)
									{
										animation_already_found = true; //so far this file has been seen to be already exported
									}
									else
									{
										animation_already_found = false;
									}
									sw.WriteLine("SPRITESHEET_FILENAME," + strs[1]);
									break;
								case "TOTAL_NUM_PARTS":
									p_count = System.Convert.ToInt32(strs[1]);
									sw.WriteLine("TOTAL_NUM_PARTS," + p_count);
									break;
								case "ROOT_INDEX":
									z = System.Convert.ToInt32(strs[1]);
									sw.WriteLine("ROOT_INDEX," + z);
									break;
								case "TOTAL_ANIMATIONS":
									// A matching sheet's count becomes its old count plus the
									// loaded animations: 3 already in the file and 2 loaded gives
									// 5. If the image is listed in several blocks,
									// combo_animation_count holds their sum and every such block
									// gets it.
									total_animation_count =  System.Convert.ToInt32(strs[1]);
									if (animation_already_found)
									{
										total_animation_count = combo_animation_count + total_animations;
									}
                                    sw.WriteLine("TOTAL_ANIMATIONS," + total_animation_count);
									break;
								case "PART_INDEX":
									// The file's own index is read but replaced by the running
									// counter. The error return leaves through both using blocks,
									// which closes the streams and leaves a partly written export
									// file.
									m = System.Convert.ToInt32(strs[1]);
									if (part_counter >= mgoal_total_combo_parts)
									{
										System.Console.WriteLine("Meo file integrity problem: part index p_count>=compiled_total_parts");
										return "Meo file integrity problem:  p_count:" + part_counter + " >= compiled_total_parts:" + mgoal_total_combo_parts;
									}
									sw.WriteLine("PART_INDEX," + part_counter);
									part_counter++;
									break;
								case "PART_NAME":
									sw.WriteLine("PART_NAME," + strs[1]);
									break;
								case "PART_RECTANGLE":
									// Numbers pass through ToInt32 or ToSingle and are written
									// back in the current culture's format; non-numeric fields
									// throw FormatException.
									sw.WriteLine("PART_RECTANGLE," + System.Convert.ToInt32(strs[1]) + "," + System.Convert.ToInt32(strs[2]) + "," + System.Convert.ToInt32(strs[3]) + "," + System.Convert.ToInt32(strs[4]));
									break;
								case "LOCAL_POINTS_M1M2M3M4":
									sw.WriteLine("LOCAL_POINTS_M1M2M3M4," + System.Convert.ToSingle(strs[1]) + "," + System.Convert.ToSingle(strs[2]) + "," + System.Convert.ToSingle(strs[3]) + "," + System.Convert.ToSingle(strs[4]) + "," + System.Convert.ToSingle(strs[5]) + "," + System.Convert.ToSingle(strs[6]) + "," + System.Convert.ToSingle(strs[7]) + "," + System.Convert.ToSingle(strs[8]));
									break;
								case "PART_PIVOT":
									sw.WriteLine("PART_PIVOT," + System.Convert.ToSingle(strs[1]) + "," + System.Convert.ToSingle(strs[2]));
									break;
								case "PART_PARENT":
									sw.WriteLine("PART_PARENT," + System.Convert.ToInt32(strs[1]));
									break;
								case "ADDITIVE":
									sw.WriteLine("ADDITIVE");
									break;
								case "ANIMATION_NAME":
									sw.WriteLine("ANIMATION_NAME," + strs[1]);
									break;
								case "ANIMATION_NUMBER":
									// Renumbers animations in file order; appended animations
									// continue this same counter.
									sw.WriteLine("ANIMATION_NUMBER," + seen_animation_count);
									seen_animation_count++;
									break;
								case "ANIMATION_KEY_COUNT":
									sw.WriteLine("ANIMATION_KEY_COUNT," + strs[1]);
									break;
								case "KEY":
									sw.WriteLine("KEY," + strs[1]);
									break;
								case "LOOPING":
									sw.WriteLine("LOOPING");
									break;
								case "TIME":
									sw.WriteLine("TIME," + strs[1]);
									break;
								case "PART":
									sw.WriteLine("PART," + strs[1]); //currently must wait until offset to do part_swap assignment
									break;
								case "ORDER":
									sw.WriteLine("ORDER," + strs[1]);
									break;
								case "NOT_ACTIVE":
									sw.WriteLine("NOT_ACTIVE");
									break;
								case "K_SCALE":
									sw.WriteLine("K_SCALE," + strs[1] + "," + strs[2]);
									break;
								case "K_ROT":
									sw.WriteLine("K_ROT," + strs[1]);
									break;
								case "K_POS":
									sw.WriteLine("K_POS," + strs[1] + "," + strs[2]);
									break;
								case "K_ALPHA":
									sw.WriteLine("K_ALPHA," + strs[1]);
									break;
								case "K_VERT_OFF1":
									sw.WriteLine("K_VERT_OFF1," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF2":
									sw.WriteLine("K_VERT_OFF2," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF3":
									sw.WriteLine("K_VERT_OFF3," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF4":
									sw.WriteLine("K_VERT_OFF4," + strs[1] + "," + strs[2]);
									break;
								case "K_RGB":
									sw.WriteLine("K_RGB," + strs[1] + "," + strs[2] + "," + strs[3]);
									break;
								case "BOX_ANIM_INDEX":
									sw.WriteLine("BOX_ANIM_INDEX," + strs[1]);
									break;
								case "BOX_INDEX":
									sw.WriteLine("BOX_INDEX," + strs[1]);
									break;
								case "BOX_NAME":
									sw.WriteLine("BOX_NAME," + strs[1]);
									break;
								case "BOX_TYPE":
									sw.WriteLine("BOX_TYPE," + strs[1] + "," + strs[2]);
									break;
								case "BOX_FIRST_KEY":
									sw.WriteLine("BOX_FIRST_KEY," + strs[1]);
									break;
								case "BOX_LAST_KEY":
									sw.WriteLine("BOX_LAST_KEY," + strs[1]);
									break;
								case "BOX_KEY_COUNT":
									sw.WriteLine("BOX_KEY_COUNT," + strs[1]);
									break;
								case "B_K_INDEX":
									sw.WriteLine("B_K_INDEX," + strs[1]);
									break;
								case "B_K_FRAME":
									sw.WriteLine("B_K_FRAME," + strs[1]);
									break;
								case "B_K_PREV_KEY":
									sw.WriteLine("B_K_PREV_KEY," + strs[1]);
									break;
								case "B_K_NEXT_KEY":
									sw.WriteLine("B_K_NEXT_KEY," + strs[1]);
									break;
								case "B_K_RECT":
									sw.WriteLine("B_K_RECT," + strs[1] + "," + strs[2] + "," + strs[3] + "," + strs[4]);
									break;
								case "END_ANIMATION_DATA":
									// Reaching the end of a matching sheet's block: every loaded
									// animation is written here, before the closing marker at the
									// bottom of this case.
									if (animation_already_found)
									{
										bool change_back_to_start = false;
										int key_count = 0;
										int key_count2 = 0;
										int key_count3 = 0;
										int jj = 0;
										int key_count3old = 0;

										int key_total;

										// Slot 0 is already loaded, so the first animation's
										// header is written before the loop; later passes swap
										// slots first.
										sw.WriteLine("ANIMATION_NAME," + animation_name); //added so file would not get mis-seeked.
										key_total = seen_animation_count;
										sw.WriteLine("ANIMATION_NUMBER," + key_total);
										seen_animation_count++;

										jj = 0;
										// Same key-writing loop as the new-sheet branch below: one
										// pass per loaded animation, each slot stored back before
										// the next one is read.
										do
										{
											if (jj > 0)
											{
												StoreKeyInfo(jj - 1);
												ReadKeyInfo(jj);
												sw.WriteLine("ANIMATION_NAME," + animation_name);
												key_total = seen_animation_count;
												sw.WriteLine("ANIMATION_NUMBER," + key_total);
												seen_animation_count++;
											}

											// First pass counts key rows only to write
											// ANIMATION_KEY_COUNT ahead of them. A row counts when
											// part 0 is active, or at slot 1000 when loop is set,
											// because && binds tighter than ||. Active keys 0, 10
											// and 20 on a looping animation count as 4.
											key_count = 0;
											key_count2 = 0;
											key_count3 = 0;
											change_back_to_start = false;
											do
											{
												key_count3 = 0;
												do
												{
													if (keys[key_count3, key_count].is_active || key_count == 1000 && loop)
													{
														if (key_count3 == 0)
														{
															// Slot 1000 can be reached only when MAX_KEYS
															// exceeds 1000. Setting key_count to 0 and breaking
															// ends the scan after the loop-closing row.
															if (loop && key_count >= 1000)
															{
																key_count = 0;
																change_back_to_start = true;
															}

															key_count2++;
														}

													}
													key_count3++;
												} while (key_count3 < cnt);
												if (change_back_to_start)
													break;

												key_count++;
											} while (key_count < MAX_KEYS);

											change_back_to_start = false;
											sw.WriteLine("ANIMATION_KEY_COUNT," + key_count2);
											key_count = 0;
											key_count2 = 0;
											key_count3 = 0;
											int current_time;
											// Second pass writes the rows the first pass counted,
											// in the same order, so the KEY indexes run from 0 to
											// ANIMATION_KEY_COUNT - 1.
											do
											{
												key_count3 = 0;
												do
												{
													if (keys[key_count3, key_count].is_active || key_count == 1000 && loop)
													{
														int mcurrent_part;
														float rotation;
														if (key_count3 == 0)
														{
															sw.WriteLine("KEY," + key_count2);

															// TIME is taken before key_count is reset, so the
															// looping row gets 1000 * k; every part in that row
															// is then evaluated at key 0, closing the loop on
															// the first pose.
															current_time = (int)(key_count * k);
															if (loop && key_count >= 1000)
															{
																key_count = 0;
																change_back_to_start = true;
																sw.WriteLine("LOOPING");
															}

															sw.WriteLine("TIME," + current_time);

															key_count2++;
														}

														key_count3old = key_count3;

														// The character is re-evaluated for every part of
														// every written key. The values written below are
														// read from parts[] and pose[] after these calls.
														keyControl.current_key = key_count;
														adding_angle = 0;
														UpdateWorkingCharacter();
														UpdateAnimation();

														mcurrent_part = key_count3old; //current_part

														// A non-negative part_swap replaces the written part
														// index for this key only.
														if (keys[key_count3old, key_count].part_swap >= 0)
														{
															mcurrent_part = keys[key_count3old, key_count].part_swap;
															sw.WriteLine("PART," + mcurrent_part);
														}
														else
														{
															sw.WriteLine("PART," + mcurrent_part);
														}

														mcurrent_part = DrawOrder[key_count3, key_count];
														
														sw.WriteLine("ORDER," + mcurrent_part);
														
														// Parts other than the root that have no parent are
														// flagged so they are not treated as part of the
														// hierarchy.
														if (key_count3old != root_select && parts[key_count3old].parent < 0)
														{
															sw.WriteLine("NOT_ACTIVE");
														}

														sw.WriteLine("K_SCALE," + pose[key_count3old].scale.X + "," + pose[key_count3old].scale.Y);
														rotation = (parts[key_count3old].final_rot + parts[key_count3old].rot);//adding_angle should be taken care of in updateworkingcharacter and is already included in .rot
														sw.WriteLine("K_ROT," + rotation);
														sw.WriteLine("K_POS," + parts[key_count3old].final_pivot.X + "," + parts[key_count3old].final_pivot.Y);
														sw.WriteLine("K_ALPHA," + keys[key_count3old, key_count].alpha);
														// Each vertex offset is written only when it is
														// nonzero, so untouched corners add no lines.
														if (pose[key_count3old].o1.X != 0.0f || pose[key_count3old].o1.Y != 0.0f)
														{
															sw.WriteLine("K_VERT_OFF1," + pose[key_count3old].o1.X + "," + pose[key_count3old].o1.Y);
														}
														if (pose[key_count3old].o2.X != 0.0f || pose[key_count3old].o2.Y != 0.0f)
														{
                                                            sw.WriteLine("K_VERT_OFF2," + pose[key_count3old].o2.X + "," + pose[key_count3old].o2.Y);
														}
														if (pose[key_count3old].o3.X != 0.0f || pose[key_count3old].o3.Y != 0.0f)
														{
															sw.WriteLine("K_VERT_OFF3," + pose[key_count3old].o3.X + "," + pose[key_count3old].o3.Y);
														}
														if (pose[key_count3old].o4.X != 0.0f || pose[key_count3old].o4.Y != 0.0f)
														{
															sw.WriteLine("K_VERT_OFF4," + pose[key_count3old].o4.X + "," + pose[key_count3old].o4.Y);
														}
														sw.WriteLine("K_RGB," + (keys[key_count3old, key_count].red) + "," + (keys[key_count3old, key_count].green) + "," + (keys[key_count3old, key_count].blue));
													}
													key_count3++;
												} while (key_count3 < cnt);
												if (change_back_to_start)
													break;

												key_count++;
											} while (key_count < MAX_KEYS);

											//Write box sequences separately for each BoxAnimation
											int box_anim_count = box_anims[jj].bboxes.Count;

											if (box_anim_count > 0)
											{
												int b_count = 0;
												int box_count = 0;
												do
												{
													Bbox abox = box_anims[jj].bboxes[b_count];

													//no more free boxes
													if (abox.last_key == abox.first_key)
													{
														// In a do-while, continue jumps to the while test,
														// so b_count must be advanced first or the same box
														// would repeat. Boxes whose first and last key match
														// are skipped.
														b_count++;
														continue;
													}
													//end of no more free boxes, to allow singlular patch boxes that are know to be overlapped

													int b_key_count = abox.sorted_active_box_keys.Count;

													if (b_key_count < 1)
													{
														b_count++;
														continue;
													}

													sw.WriteLine("BOX_ANIM_INDEX," + jj);
													// box_count counts only written boxes, so indexes
													// stay contiguous: boxes [A skipped, B, C] are
													// written as 0 and 1.
													sw.WriteLine("BOX_INDEX," + box_count);
													sw.WriteLine("BOX_NAME," + abox.name);
													sw.WriteLine("BOX_TYPE," + abox.bbox_type_id + "," + abox.bbox_type_name);
													sw.WriteLine("BOX_FIRST_KEY," + abox.first_key);
													sw.WriteLine("BOX_LAST_KEY," + abox.last_key);
													sw.WriteLine("BOX_KEY_COUNT," + b_key_count);

													int b_count3 = 0;

													do
													{
														BoxKey b_key = abox.sorted_active_box_keys[b_count3];
														sw.WriteLine("B_K_INDEX," + b_count3);
														sw.WriteLine("B_K_FRAME," + b_key.frame);
														sw.WriteLine("B_K_PREV_KEY," + b_key.prev_key);
														sw.WriteLine("B_K_NEXT_KEY," + b_key.next_key);

														// Box rectangles are stored relative to the root
														// part's offset at that frame plus screen_center,
														// with y raised by 20. rec.X 500, offset.X 10 and
														// screen_center.X 480 give 10; the result is
														// truncated to int.
														float sx = (float)b_key.rec.X - (keys[root_select, b_key.frame].offset.X + screen_center.X);
														float sy = (float)b_key.rec.Y - (keys[root_select, b_key.frame].offset.Y + screen_center.Y - 20);

														sw.WriteLine("B_K_RECT," + (int)(sx) + "," + (int)(sy) + "," + b_key.rec.Width + "," + b_key.rec.Height);
														b_count3++;
													} while (b_count3 < b_key_count);
													b_count++;
													box_count++;
												} while (b_count < box_anim_count);
											}

                                            jj++;
                                        } while (jj < total_animations);
									}
                                    // Closes the sheet block, after any appended animations.
                                    sw.WriteLine("END_ANIMATION_DATA");
									animation_already_found = false;
									break;
							}
						} while (!sr.EndOfStream);
					}
				}
			}
			else
			{
				// The default combined image sits beside the loaded image: C:\art\hero.png becomes
				// C:\art\hero_combo.png. A recorded combined image keeps its own path instead.
				combo_filename = Path.Combine(Path.GetDirectoryName(image_filename), Path.GetFileNameWithoutExtension(image_filename));
				if (can_add_sheet)
				{
					combo_filename = incoming_filename;
				}
				else
				{
					combo_filename += "_combo.png";
				}
				//CREATE COMBINED SPRITESHEET
				//resize texture to make sure newly added animations fit onto combined texture

				combo_x_add = 0;
				combo_y_add = 0;

				// With no recorded position the sheet goes to the right of the used area. When
				// that reaches 4096 it goes below it at x 0, and the combine aborts only if the
				// height would also reach 4096. Used area 3000x1000 and sheet 1200x800: 3000 +
				// 1200 + 2 = 4202 overflows, 1000 + 800 + 2 = 1802 fits, so the sheet lands at (0,
				// 1001).
				if (!can_add_sheet)
				{
					int eee = (mmax_combo_width + sheetTex.Width + 2);
					int fff = (mmax_combo_height + sheetTex.Height + 2);

					combo_x_add = mmax_combo_width + 1;

					if (eee >= 4096)
					{
						if (fff >= 4096)
						{
							System.Console.WriteLine("Combined textures exceed maximum of 4096x4096 in size. Aborted combine. [1]");
							System.IO.File.Move(backupcopy, ExportFileName);
							return "Unable to combine images. Ensure images will fit on 4096x4096 max size.";
						}

						combo_x_add = 0;
						combo_y_add = mmax_combo_height + 1;
					}
				}
				else
				{
					// Continues at the position saved in the file. If the row overflows, the sheet
					// moves below all existing parts, and the height is checked there.
					combo_x_add = mgoal_combo_x;
					combo_y_add = mgoal_combo_y;

					if ((combo_x_add + sheetTex.Width + 2) >= 4096)
					{
						if ((mmax_combo_height + sheetTex.Height + 2) >= 4096)
						{
							System.Console.WriteLine("Combined textures exceed maximum of 4096x4096 in size. Aborted combine. [2]");
							System.IO.File.Move(backupcopy, ExportFileName);
							return "Unable to combine images. Ensure images will fit on 4096x4096 max size.";
						}

						combo_x_add = 0;
						combo_y_add = mmax_combo_height + 1;
					}

				}

				// The image must cover both the new sheet's far corner and the existing area.
				// Continuing the example: width max(1200, 3000) = 3000, height max(1801, 1000) =
				// 1801.
				combo_image_width = combo_x_add + sheetTex.Width;
				combo_image_height = combo_y_add + sheetTex.Height;


				if(mmax_combo_width > combo_image_width)
				{
					combo_image_width = mmax_combo_width;
				}

				if(mmax_combo_height > combo_image_height)
				{
					combo_image_height = mmax_combo_height;
				}

				// Pixels are assembled in combo_data on the CPU and uploaded once with SetData.
				comboTex = new Texture2D(GraphicsDevice, combo_image_width, combo_image_height,false, SurfaceFormat.Color);
				combo_data = new Color[combo_image_width * combo_image_height];

					Texture2D diskTexture; //temp storage
					// incoming_filename is either the combined image named on the COMBO_FILENAME
					// line or the first sheet listed; its pixels are placed at the origin. The
					// stream is closed before combo_filename may be overwritten with the same
					// path.
					using (FileStream mstreamimage = new System.IO.FileStream(incoming_filename, System.IO.FileMode.Open)) //read only access to combotexture
						diskTexture = Texture2D.FromStream(GraphicsDevice, mstreamimage);

					Rectangle mrect = new Rectangle(0, 0, diskTexture.Width, diskTexture.Height); //mrect connects with diskTexture
					Color[] thiscolor1 = new Color[diskTexture.Width * diskTexture.Height]; //thiscolor1 matches up to texture2D overlay

					//init my array to be transparent
					for (int counter = 0; counter < combo_data.Length; counter++)
						combo_data[counter] = Color.Transparent;

					diskTexture.GetData<Color>(0, mrect, thiscolor1, 0, thiscolor1.Length); //grab diskTexture.Width * diskTexture.Height

					CopyImageData(ref thiscolor1, mrect, ref combo_data, Vector2.Zero, diskTexture.Width, combo_image_width); //copyimagedata(total_storage, number_segment, overlay)
					diskTexture.Dispose();

					//now add to combosheet, the other animation

					Rectangle rect = new Rectangle(0, 0, sheetTex.Width, sheetTex.Height);
					Color[] tempdata = new Color[sheetTex.Width * sheetTex.Height];
					// The same combo_x_add and combo_y_add are added to the part rectangles and
					// pivots written below, so the parts index the right pixels of the combined
					// image.
					Vector2 combo_xy = new Vector2(combo_x_add, combo_y_add);

					sheetTex.GetData<Color>(0, rect, tempdata, 0, tempdata.Length); //grab sheetTex.Width * sheetTex.Height

					CopyImageData(ref tempdata, rect, ref combo_data, combo_xy, sheetTex.Width, combo_image_width); //copyimagedata(total_storage, number_segment, overlay)

				comboTex.SetData<Color>(combo_data); //resize back to full with due from array data

				// FileMode.Create replaces any existing file at combo_filename.
				using (FileStream mstream2 = new System.IO.FileStream(combo_filename, System.IO.FileMode.Create))
					comboTex.SaveAsPng(mstream2, comboTex.Width, comboTex.Height);
				comboTex.Dispose();

				// Second rewrite: the new COMBO_FILENAME line goes first. Old COMBO_FILENAME lines
				// have no case in the switch, so they are dropped.
				using (System.IO.StreamReader sr2 = new System.IO.StreamReader(backupcopy))
				{
					using (StreamWriter sw = new StreamWriter(ExportFileName))
					{
						int num_parts = 0;
						int m = 0;
						int total_animation_count = 0;
						// Next free x is one past the placed sheet's right edge, recorded with the
						// same row y: a sheet 1200 wide placed at x 0 gives 1201.
						int combo_next_x = combo_x_add + sheetTex.Width + 1;
						// No sheet matched, so mgoal_total_combo_parts already sums every sheet in
						// the file, and cnt adds the appended one.
						int combo_total_parts = mgoal_total_combo_parts + cnt;
						int combo_total_animations = mgoal_total_combo_animations + total_animations;
						int combo_keys_per_animation = mgoal_total_keys_per_animation;
						if (combo_keys_per_animation < i)
							combo_keys_per_animation = i;
						sw.WriteLine("COMBO_FILENAME," + combo_filename + "," + combo_next_x + "," + combo_y_add + "," + combo_total_parts + "," + combo_total_animations + "," + combo_keys_per_animation);

						int seen_animation_count = 0;
						int part_counter = 0;
						do
						{
							string[] strs = sr2.ReadLine().Split(new char[] { ',' });

							switch (strs[0])
							{
								case "SPRITESHEET_FILENAME":
									sw.WriteLine("SPRITESHEET_FILENAME," + strs[1]);
									// Animation numbers restart at 0 in every sheet block in this
									// branch.
									seen_animation_count = 0;
									break;
								case "TOTAL_NUM_PARTS":
									num_parts = System.Convert.ToInt32(strs[1]);
									sw.WriteLine("TOTAL_NUM_PARTS," + num_parts);
									break;
								case "ROOT_INDEX":
									m = System.Convert.ToInt32(strs[1]);
									sw.WriteLine("ROOT_INDEX," + m);
									break;
								case "TOTAL_ANIMATIONS":
									total_animation_count = System.Convert.ToInt32(strs[1]);
									sw.WriteLine("TOTAL_ANIMATIONS," + total_animation_count);
									break;
								case "PART_INDEX":
									m = System.Convert.ToInt32(strs[1]);
									// The bound excludes cnt here, and the appended parts below
									// are written without this check.
									if (part_counter >= mgoal_total_combo_parts)
									{
										System.Console.WriteLine("Meo file integrity problem: part index part_counter>=compiled_total_parts");
										return "Meo file integrity problem:  part_counter:" + part_counter + " >= compiled_total_parts:" + mgoal_total_combo_parts;
									} 
									else
									{
										sw.WriteLine("PART_INDEX," + part_counter);
										part_counter++;
									}
									break;
								case "PART_NAME":
									sw.WriteLine("PART_NAME," + strs[1]);
									break;
								case "PART_RECTANGLE":
									// Copied as text, with no number conversion, unlike the
									// existing-sheet branch.
									sw.WriteLine("PART_RECTANGLE," + strs[1] + "," + strs[2] + "," + strs[3] + "," + strs[4]);
									break;
								case "LOCAL_POINTS_M1M2M3M4":
									sw.WriteLine("LOCAL_POINTS_M1M2M3M4," + strs[1] + "," + strs[2] + "," + strs[3] + "," + strs[4] + "," + strs[5] + "," + strs[6] + "," + strs[7] + "," + strs[8]);
									break;
								case "PART_PIVOT":
									sw.WriteLine("PART_PIVOT," + strs[1] + "," + strs[2]);
									break;
								case "PART_PARENT":
									sw.WriteLine("PART_PARENT," + strs[1]);
									break;
								case "ADDITIVE":
									sw.WriteLine("ADDITIVE");
									break;
								case "ANIMATION_NAME":
									sw.WriteLine("ANIMATION_NAME," + strs[1]);
									break;
								case "ANIMATION_NUMBER":
									sw.WriteLine("ANIMATION_NUMBER," + seen_animation_count);
									seen_animation_count++;
									break;
								case "ANIMATION_KEY_COUNT":
									sw.WriteLine("ANIMATION_KEY_COUNT," + strs[1]);
									break;
								case "KEY":
									sw.WriteLine("KEY," + strs[1]);
									break;
								case "LOOPING":
									sw.WriteLine("LOOPING");
									break;
								case "TIME":
									sw.WriteLine("TIME," + strs[1]);
									break;
								case "PART":
									sw.WriteLine("PART," + strs[1]); //currently must wait until offset to do part_swap assignment
									break;
								case "ORDER":
									sw.WriteLine("ORDER," + strs[1]);
									break;
								case "NOT_ACTIVE":
									sw.WriteLine("NOT_ACTIVE");
									break;
								case "K_SCALE":
									sw.WriteLine("K_SCALE," + strs[1] + "," + strs[2]);
									break;
								case "K_ROT":
									sw.WriteLine("K_ROT," + strs[1]);
									break;
								case "K_POS":
									sw.WriteLine("K_POS," + strs[1] + "," + strs[2]);
									break;
								case "K_ALPHA":
									sw.WriteLine("K_ALPHA," + strs[1]);
									break;
								case "K_VERT_OFF1":
									sw.WriteLine("K_VERT_OFF1," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF2":
									sw.WriteLine("K_VERT_OFF2," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF3":
									sw.WriteLine("K_VERT_OFF3," + strs[1] + "," + strs[2]);
									break;
								case "K_VERT_OFF4":
									sw.WriteLine("K_VERT_OFF4," + strs[1] + "," + strs[2]);
									break;
								case "K_RGB":
									sw.WriteLine("K_RGB," + strs[1] + "," + strs[2] + "," + strs[3]);
									break;
								case "BOX_ANIM_INDEX":
									sw.WriteLine("BOX_ANIM_INDEX," + strs[1]);
									break;
								case "BOX_INDEX":
									sw.WriteLine("BOX_INDEX," + strs[1]);
									break;
								case "BOX_NAME":
									sw.WriteLine("BOX_NAME," + strs[1]);
									break;
								case "BOX_TYPE":
									sw.WriteLine("BOX_TYPE," + strs[1] + "," + strs[2]);
									break;
								case "BOX_FIRST_KEY":
									sw.WriteLine("BOX_FIRST_KEY," + strs[1]);
									break;
								case "BOX_LAST_KEY":
									sw.WriteLine("BOX_LAST_KEY," + strs[1]);
									break;
								case "BOX_KEY_COUNT":
									sw.WriteLine("BOX_KEY_COUNT," + strs[1]);
									break;
								case "B_K_INDEX":
									sw.WriteLine("B_K_INDEX," + strs[1]);
									break;
								case "B_K_FRAME":
									sw.WriteLine("B_K_FRAME," + strs[1]);
									break;
								case "B_K_PREV_KEY":
									sw.WriteLine("B_K_PREV_KEY," + strs[1]);
									break;
								case "B_K_NEXT_KEY":
									sw.WriteLine("B_K_NEXT_KEY," + strs[1]);
									break;
								case "B_K_RECT":
									sw.WriteLine("B_K_RECT," + strs[1] + "," + strs[2] + "," + strs[3] + "," + strs[4]);
									break;
								case "END_ANIMATION_DATA":
									sw.WriteLine("END_ANIMATION_DATA");
									break;
							}
						} while (!sr2.EndOfStream);

						//now write current save data to file
						sw.WriteLine("SPRITESHEET_FILENAME," + image_filename); //this is the image filename we are combining with the incoming_filename already
						sw.WriteLine("TOTAL_NUM_PARTS," + cnt);
						int root_array_index = root_select;
						sw.WriteLine("ROOT_INDEX," + root_array_index);
						sw.WriteLine("TOTAL_ANIMATIONS," + total_animations);
						int z = 0;
						do
						{
							// part_counter continues from the copied parts, so part indexes stay
							// unique across the file.
							sw.WriteLine("PART_INDEX," + part_counter);
							part_counter++;
							sw.WriteLine("PART_NAME," + parts[z].name);
							Rectangle part_rect;
							part_rect.Width = parts[z].rect.Width;
							part_rect.Height = parts[z].rect.Height;
							// Only position is shifted; width and height are unchanged.
							part_rect.X = parts[z].rect.X + combo_x_add;
							part_rect.Y = parts[z].rect.Y + combo_y_add;
							sw.WriteLine("PART_RECTANGLE," + part_rect.X + "," + part_rect.Y + "," + parts[z].rect.Width + "," + parts[z].rect.Height);

							sw.WriteLine("LOCAL_POINTS_M1M2M3M4," + parts[z].m1.X + "," + parts[z].m1.Y + "," + parts[z].m2.X + "," + parts[z].m2.Y + "," + parts[z].m3.X + "," + parts[z].m3.Y + "," + parts[z].m4.X + "," + parts[z].m4.Y);

							// Pivot (25, 40) with combo_x_add 1201 is written as (1226, 40).
							float fx = parts[z].pivot.X + combo_x_add;
							float fy = parts[z].pivot.Y + combo_y_add;

							sw.WriteLine("PART_PIVOT," + fx + "," + fy);
							int parent_id = parts[z].parent;
							sw.WriteLine("PART_PARENT," + parent_id);
							if (parts[z].additive)
								sw.WriteLine("ADDITIVE");
							z++;
						} while (z < cnt);

						bool change_back_to_start = false;
						int key_count = 0;
						int key_count2 = 0;
						int key_count3 = 0;
						int key_count3old = 0;

						change_back_to_start = false;
						// The added sheet's animations restart at 0, as every sheet's do in this path.
						seen_animation_count = 0;
						sw.WriteLine("ANIMATION_NAME," + animation_name);
						sw.WriteLine("ANIMATION_NUMBER," + seen_animation_count);
						seen_animation_count++;

						int jj = 0;
						do
						{

							if (jj > 0)
							{
								StoreKeyInfo(jj - 1);
								ReadKeyInfo(jj);
								sw.WriteLine("ANIMATION_NAME," + animation_name);
								sw.WriteLine("ANIMATION_NUMBER," + seen_animation_count);
								seen_animation_count++;
							}
								key_count = 0;
								key_count2 = 0;
								key_count3 = 0;
								change_back_to_start = false;
								// First pass counts rows exactly as in the existing-sheet branch,
								// so ANIMATION_KEY_COUNT can precede the keys.
								do
								{
									key_count3 = 0;
									do
									{
										if (keys[key_count3, key_count].is_active || key_count == 1000 && loop)
										{
											if (key_count3 == 0)
											{
												if (loop && key_count >= 1000)
												{
													key_count = 0;
													change_back_to_start = true;
												}

												key_count2++;
											}

										}
										key_count3++;
									} while (key_count3 < cnt);
									if (change_back_to_start)
										break;

									key_count++;
								} while (key_count < MAX_KEYS);

								change_back_to_start = false;
								sw.WriteLine("ANIMATION_KEY_COUNT," + key_count2);
								key_count = 0;
								key_count2 = 0;
								key_count3 = 0;
								int current_time;
								// Second pass writes TIME, LOOPING and the per-part transforms in
								// the same way as the existing-sheet branch.
								do
								{
									key_count3 = 0;
									do
									{
										if (keys[key_count3, key_count].is_active || key_count == 1000 && loop)
										{
											int mcurrent_part;
											float rotation;
											if (key_count3 == 0)
											{
												sw.WriteLine("KEY," + key_count2);

												current_time = (int)(key_count * k);
												if (loop && key_count >= 1000)
												{
													key_count = 0;
													change_back_to_start = true;
													sw.WriteLine("LOOPING");
												}

												sw.WriteLine("TIME," + current_time);

												key_count2++;
											}

											key_count3old = key_count3;

											keyControl.current_key = key_count;
											adding_angle = 0;
											UpdateWorkingCharacter();
											UpdateAnimation();

											mcurrent_part = key_count3old; //current_part
											if (keys[key_count3old, key_count].part_swap >= 0)
											{
												mcurrent_part = keys[key_count3old, key_count].part_swap;
												sw.WriteLine("PART," + mcurrent_part);
											}
											else
											{
												sw.WriteLine("PART," + mcurrent_part);
											}

											mcurrent_part = DrawOrder[key_count3, key_count];
										
											sw.WriteLine("ORDER," + mcurrent_part);
										
											if (key_count3old != root_select && parts[key_count3old].parent < 0)
											{
												sw.WriteLine("NOT_ACTIVE");
											}

											sw.WriteLine("K_SCALE," + pose[key_count3old].scale.X + "," + pose[key_count3old].scale.Y);
											rotation = (parts[key_count3old].final_rot + parts[key_count3old].rot);//adding_angle taken care of in updateworkingcharacter and is already included in .rot
											sw.WriteLine("K_ROT," + rotation);
											sw.WriteLine("K_POS," + parts[key_count3old].final_pivot.X + "," + parts[key_count3old].final_pivot.Y);
											sw.WriteLine("K_ALPHA," + keys[key_count3old, key_count].alpha);
											if (pose[key_count3old].o1.X != 0.0f || pose[key_count3old].o1.Y != 0.0f)
											{
												sw.WriteLine("K_VERT_OFF1," + pose[key_count3old].o1.X + "," + pose[key_count3old].o1.Y);
											}
											if (pose[key_count3old].o2.X != 0.0f || pose[key_count3old].o2.Y != 0.0f)
											{
												sw.WriteLine("K_VERT_OFF2," + pose[key_count3old].o2.X + "," + pose[key_count3old].o2.Y);
											}
											if (pose[key_count3old].o3.X != 0.0f || pose[key_count3old].o3.Y != 0.0f)
											{
												sw.WriteLine("K_VERT_OFF3," + pose[key_count3old].o3.X + "," + pose[key_count3old].o3.Y);
											}
											if (pose[key_count3old].o4.X != 0.0f || pose[key_count3old].o4.Y != 0.0f)
											{
												sw.WriteLine("K_VERT_OFF4," + pose[key_count3old].o4.X + "," + pose[key_count3old].o4.Y);
											}
											sw.WriteLine("K_RGB," + (keys[key_count3old, key_count].red) + "," + (keys[key_count3old, key_count].green) + "," + (keys[key_count3old, key_count].blue));
										}
										key_count3++;
									} while (key_count3 < cnt);
									if (change_back_to_start)
										break;

									key_count++;
								} while (key_count < MAX_KEYS);

								//Write box sequences separately for each BoxAnimation
								int box_anim_count = box_anims[jj].bboxes.Count;

								if (box_anim_count > 0)
								{
									int b_count = 0;
									int box_count = 0;
									do
									{
										Bbox abox = box_anims[jj].bboxes[b_count];

										//no more free boxes
										if (abox.last_key == abox.first_key)
										{
											b_count++;
											continue;
										}
										//end of no more free boxes, to allow singlular patch boxes that are know to be overlapped

										int b_key_count = abox.sorted_active_box_keys.Count;

										if (b_key_count < 1)
										{
											b_count++;
											continue;
										}

										sw.WriteLine("BOX_ANIM_INDEX," + jj);
										sw.WriteLine("BOX_INDEX," + box_count);
										sw.WriteLine("BOX_NAME," + abox.name);
										sw.WriteLine("BOX_TYPE," + abox.bbox_type_id + "," + abox.bbox_type_name);
										sw.WriteLine("BOX_FIRST_KEY," + abox.first_key);
										sw.WriteLine("BOX_LAST_KEY," + abox.last_key);
										sw.WriteLine("BOX_KEY_COUNT," + b_key_count);

										int b_count3 = 0;

										do
										{
											BoxKey b_key = abox.sorted_active_box_keys[b_count3];
											sw.WriteLine("B_K_INDEX," + b_count3);
											sw.WriteLine("B_K_FRAME," + b_key.frame);
											sw.WriteLine("B_K_PREV_KEY," + b_key.prev_key);
											sw.WriteLine("B_K_NEXT_KEY," + b_key.next_key);

											float sx = (float)b_key.rec.X - (keys[root_select, b_key.frame].offset.X + screen_center.X);
											float sy = (float)b_key.rec.Y - (keys[root_select, b_key.frame].offset.Y + screen_center.Y - 20);

											sw.WriteLine("B_K_RECT," + (int)(sx) + "," + (int)(sy) + "," + b_key.rec.Width + "," + b_key.rec.Height);
											b_count3++;
										} while (b_count3 < b_key_count);
										b_count++;
										box_count++;
									} while (b_count < box_anim_count);
								}

								jj++; //box animation array index to prepare for next Animation storing

						} while (jj < total_animations); //go through each animation that exists, writing to new file.


						// A single marker closes the appended block after all of its animations.
						sw.WriteLine("END_ANIMATION_DATA");
					} //sw for writing over Modified file
				}
			}
			// The last slot read in the export loop is stored back and slot 0 reloaded, leaving
			// the editor on the first animation. With a single animation, slot 0 is stored to
			// itself.
			if (total_animations > 0)
			{
				StoreKeyInfo(total_animations - 1);	//saves to temporary array location to be loaded later "Save last animation to temporary storage"

				//seems I need to bring back the prior animation
				animation_number = 0; //this is used to tell the loadkeyinfoToolStripMenuItem_Click subroutine which temporary animation slot to start loading from
				ReadKeyInfo(animation_number);
			}
			reset_clicks();
			// Restores the editor's previous input mode.
			input_action = last_action;
			return "ok";
		}
    }
}
