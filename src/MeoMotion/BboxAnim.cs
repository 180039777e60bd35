/*
 * Keeps animated bounding boxes. Each Bbox holds a fixed table of per-frame keys indexed by frame
 * number, and only the active keys count. AddBoxKey and RemoveBoxKey edit one slot and then call
 * RebuildActiveSortedBoxKeys, which scans the frames in order, links each active key to its active
 * neighbours, refills sorted_active_box_keys and sets last_key.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MeoMotion
{
	public class BoxKey
	{
		public bool active;
		public int	frame;
		public int next_key;
		public int prev_key;
		public Rectangle rec;

		public BoxKey(int Frame, Rectangle rect, bool actv = true)
		{
			frame = Frame;
			rec   = rect;
			active = actv;
		}
	}

	public class BboxAnim
	{
		public List<Bbox> bboxes;

		public BboxAnim()
		{
			bboxes = new List<Bbox>();
		}
	}

	public class Bbox
	{
		public string name;
		public int	first_key;
		public int	last_key;
		public int	active_key_count;
		public BoxKey[] box_keys;
		public Color  col;
		public int    bbox_type_id;
		public string bbox_type_name;
		public List<BoxKey> sorted_active_box_keys;

		/// <summary>
		/// Reads the current animation in Game1, so that entry must exist before a Bbox is built.
		/// </summary>
		public Bbox()
		{
			// The number is the animation's existing box count plus one, so with two boxes already
			// the name is "bbox3".
			name = "bbox" + (Game1.box_anims[Game1.animation_number].bboxes.Count + 1);

			// Slot k always holds frame k (0 to 1000), so an index outside that range fails in
			// AddBoxKey and RemoveBoxKey.
			box_keys = new BoxKey[1001];

			for (int k = 0; k <= 1000; k++)
			{
				box_keys[k] = new BoxKey(k, Rectangle.Empty, false);
			}

			first_key = 0;
			last_key = 999;

			col = Color.Red;

			bbox_type_id = 0;
			bbox_type_name = " (receives hit)";

			sorted_active_box_keys = new List<BoxKey>(1001);
		}

		public void SetName(string nom)
		{
			if (nom.Length > 0)
			{
				name = nom;
			}
		}

		public void CalculateActiveKeyCount()
		{
			active_key_count = 0;

			for (int k = 0; k <= 1000; k++)
			{
				if (box_keys[k].active == true)
				{
					active_key_count++;
				}
			}
		}

		public void RebuildActiveSortedBoxKeys()
		{
			CalculateActiveKeyCount();

			sorted_active_box_keys.Clear();

			// With no active key the sorted list stays empty and last_key keeps its earlier value.
			if (active_key_count < 1) { return; }

			bool first_key_defined = false;
			int latest_key_id = 0;

			last_key = 0;

			// With active keys at frames 3, 7 and 12, frame 3 links to itself, 7 gets prev 3 and
			// 3's next becomes 7, 12 gets prev 7 and 7's next becomes 12, then 12 keeps next 12
			// and last_key becomes 12.
			for (int k = 0; k <= 1000; k++)
			{
				if (box_keys[k].active == true)
				{
					if (first_key_defined == false)
					{
						first_key_defined = true;

						// the first key and last key prev/next keys refer to themselves
						box_keys[k].prev_key = k;
						box_keys[k].next_key = k;
					}
					else
					{
						box_keys[k].prev_key = latest_key_id;
						box_keys[k].next_key = k;
						box_keys[latest_key_id].next_key = k;
					}

					latest_key_id = k;

					sorted_active_box_keys.Add(box_keys[k]);
				}
			}

			//the last key
			last_key = latest_key_id;
		}


		/// <summary>
		/// Adding to a frame that is already active just replaces its rectangle.
		/// </summary>
		public void AddBoxKey(int key_index, Rectangle rect)
		{
			box_keys[key_index].frame = key_index;
			box_keys[key_index].rec = rect;
			box_keys[key_index].active = true;

			//the last key prev/next refers to itself
			box_keys[key_index].next_key = key_index;
			box_keys[key_index].prev_key = key_index;

			RebuildActiveSortedBoxKeys();
		}

		public void RemoveBoxKey(int key_index)
		{
			box_keys[key_index].frame = key_index;
			box_keys[key_index].rec = Rectangle.Empty;
			box_keys[key_index].active = false;
			box_keys[key_index].next_key = 0;
			box_keys[key_index].prev_key = 0;

			RebuildActiveSortedBoxKeys();
		}
	}
}
