/*
 * Keeps a static grid of hexagonal cells, stored row by row in one list, where each cell holds a
 * terrain bitmask, movement and line-of-sight costs, and a list of object IDs that occupy or
 * reserve it. Init builds the grid through Resize, marks every cell as ground, then scatters woods
 * and water onto random ground cells. Grid coordinates and hex world positions are converted by
 * convertToHexagons and convertFromHexagons, and GetAt(Vector3) relies on that round trip.
 * Movement, knockback and line-of-sight queries read the occupancy lists that SetContained and
 * RemoveFromMap maintain. LOS and getLOSCost also read static flags that callers set beforehand,
 * and NumberOfBlockedLOS sets and restores those flags around its loop.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace EvreRa
{
	public class Map
	{
		/// <summary>
		/// One map cell; its terrain is a bitmask in which bit n stands for EType value n, so one
		/// cell can carry several terrain kinds.
		/// </summary>
		public class Element
		{
			public enum EType
			{
				eGround,
				eLightWoods,
				eHeavyWoods,
				eWater,
				eStructure
			}
			public enum EContained
			{
				eEmpty,
				eMech,
				eResevedMech
			}
			/// <summary>
			/// Zero means no terrain at all; AddType ORs a bit in, while SetType replaces the whole
			/// mask.
			/// </summary>
			private int type = 0;
			private int moveCost = 0;
			private int losCost = 0;
			
			public Vector3 position;

			public bool HasType(EType type)
			{
				return HasType((int)type);
			}
			public bool HasType(int t)
			{
				// Example: type 0b1001 (ground and water) with t = 3 tests 1<<3 = 8, which is set,
				// so this returns true.
				if ((this.type & (1 << t)) == 0)
					return false;
				else
					return true;
			}
			public void AddType(int t)
			{
				this.type |= (1 << t);
			}
			/// <summary>
			/// Replacing the mask drops the ground bit, which stops addWorldItems from converting
			/// the same cell twice.
			/// </summary>
			public void SetType(EType t)
			{
				this.type = (1 << (int)t);
			}
			/// <summary>
			/// Returns the lowest set bit, and also returns 0 for an empty mask, so an untyped cell
			/// reads the same as eGround.
			/// </summary>
			public int GetFirstType()
			{				
				for (int i = 0; i < 32; ++i)
				{
					if(HasType(i))
						return i;
				}
				return 0;
			}
			public int Type
			{
				get { return type; }
			}
			public int MoveCost
			{
				get { return moveCost; }
				set	{ moveCost = value; }
			}
			public int LOSCost
			{
				get { return losCost; }
				set { losCost = value; }
			}
			/// <summary>
			/// True only for water that no other object occupies or reserves.
			/// </summary>
			public bool HasGoodWater(Mech mech)
			{
				if (HasType(EType.eWater) && !ContainsMech(mech))
					return true;
				else
					return false;
			}
			/// <summary>
			/// Looks for obj's own reservation, unlike ContainsMech, which looks for other objects.
			/// </summary>
			public bool ContainsReservedMech(Object obj)
			{
				foreach (Contained c in contained)
				{
					if (c.containedFlags == EContained.eResevedMech &&
						c.obj == obj.ID)
						return true;
				}
				return false;
			}
			/// <summary>
			/// True if any entry, whether occupancy or reservation, belongs to an ID other than
			/// obj's; obj's own entries never count. obj is dereferenced for each entry, so it must
			/// be non-null whenever the list is not empty.
			/// </summary>
			public bool ContainsMech(Object obj)
			{
				foreach(Contained c in contained)
				{
					if(c.containedFlags == EContained.eMech &&
						c.obj != obj.ID)
						return true;
					else if (c.containedFlags == EContained.eResevedMech &&
						c.obj != obj.ID)
						return true;
				}
				return false;
			}
			/// <summary>
			/// Same test as ContainsMech, but it returns the first other object through
			/// Objects.instance, or null if there is none.
			/// </summary>
			public Object getContainedMech(Object obj)
			{
				foreach (Contained c in contained)
				{
					if (c.containedFlags == EContained.eMech &&
						c.obj != obj.ID)
						return Objects.instance.GetObject(c.obj);
					else if (c.containedFlags == EContained.eResevedMech &&
						c.obj != obj.ID)
						return Objects.instance.GetObject(c.obj);
				}
				return null;
			}
			/// <summary>
			/// With ignoreMechs set, other objects' occupancy is skipped, but their reservations
			/// still block; a structure always blocks.
			/// </summary>
			public bool validForMovement(Object obj, bool ignoreMechs)
			{
				foreach (Contained c in contained)
				{
					if (ignoreMechs == false && c.containedFlags == EContained.eMech &&
						c.obj != obj.ID)
						return false;
					else if (c.containedFlags == EContained.eResevedMech &&
						c.obj != obj.ID)
						return false;
				}
				if (HasType(EType.eStructure))
					return false;
				return true;
			}
			/// <summary>
			/// One occupancy record, where -1 means that no object ID has been assigned yet.
			/// </summary>
			public class Contained
			{
				public EContained containedFlags = EContained.eEmpty;
				public int obj = -1;
			}
			/// <summary>
			/// One object can hold both an eMech and an eResevedMech entry on the same cell,
			/// because SetMoveLocationToContained adds both.
			/// </summary>
			public ArrayList contained = new ArrayList(32);
		}
		
		/// <summary>
		/// These dimensions are replaced by Resize, and all row-major index math reads them.
		/// </summary>
		private static int width = 11;
		private static int length = 11;
		
		// The location of the map is the x,z coordinates
		// where the position at (0,0,0) contains elements[0]
		private static ArrayList Elements = new ArrayList(11*11);

		/// <summary>
		/// Shared settings for LOS and getLOSCost, set through the write-only properties below.
		/// </summary>
		private static Vector3 toIgnore = Vector3.Empty;
		private static bool ignorePosition = false;
		private static bool mechsBlockLOS = true;
		private static Object currentObject = null;

		private static Vector3 cachedDestination = Vector3.Empty;


		public  static ArrayList modelLayers = new System.Collections.ArrayList(32);


		public static bool debug = false;
		public static bool hexagons = true;

		public static ArrayList debugElements = new ArrayList(11*11);

		public static World TheWorld = null;

		/// <summary>
		/// Returns the cell's Y value, a random 0 to 0.1 from Resize, or 0 outside the map.
		/// </summary>
		public static float getHeightAt(Microsoft.DirectX.Vector3 pos)
		{
			Element e = GetAt(pos);
			if (e != null)
				return e.position.Y;
			else
				return 0;

		}
		/// <summary>
		/// Example: grid (3, y, 2) rounds to column 3, which is odd, so Z becomes 2.5 and X becomes
		/// 3 * 0.75 = 2.25.
		/// </summary>
		public static Vector3 convertToHexagons(Vector3 pos)
		{
			if (hexagons == true)
			{
				int index = (int)(pos.X + 0.5f);
				if (index % 2 == 1)
					pos.Z += 0.5f;
				pos.X = (index) * 0.75f;
			}

			return pos;
		}

		/// <summary>
		/// Inverse of convertToHexagons: (2.25, y, 2.5) gives X 3, an odd column, so Z returns to
		/// 2.0.
		/// </summary>
		public static Vector3 convertFromHexagons(Vector3 pos)
		{
			if (hexagons == true)
			{
				pos.X = pos.X / 0.75f;

				int index = (int)(pos.X + 0.5f);
				if (index % 2 == 1)
				pos.Z -= 0.5f;
			}
			return pos;
		}

		/// <summary>
		/// z is the outer loop and x the inner one, so the element at (x, z) lands at index z *
		/// width + x, which is the layout GetAt(int, int) expects. Cells start with an empty type
		/// mask, and Init adds ground afterwards.
		/// </summary>
		public static void Resize(int wid, int len)
		{
			Elements.Clear();
			width = wid;
			length = len;

			for (int z = 0; z < Length; ++z)
			{
				for (int x = 0; x < Width; ++x)
				{
					Element e = new Element();
					float y = Rand.Float("hexHeight", 0, 0.1f);
					e.position = convertToHexagons(new Vector3(x, y, z));
					Elements.Add(e);

				}
			}
		}
		/// <summary>
		/// Truncating a float that starts at 1 keeps picks off column and row 0. Only ground cells
		/// are converted, and failCount caps the total at 150 attempts, successes included, so
		/// fewer than num items may be placed.
		/// </summary>
		public static void addWorldItems(Element.EType type, int width, int length, int num)
		{
			int failCount = 150;
			while (num > 0)
			{
				int x = (int)Rand.Float("rt1",1,width - 1);
				int z = (int)Rand.Float("rt2",1,length - 1);
				Element e = GetAt(x, z);
				if (e.HasType(Element.EType.eGround))
				{
					e.SetType(type);
					--num;
				}
				--failCount;
				if (failCount <= 0)
					break;
				
			}
			
		}

        /// <summary>
        /// Initialize the map object.  Generate the default map
        /// </summary>
        /// <param name="width">The width for the default map</param>
        /// <param name="length">The height for the default map</param>
        public static void Init(int width, int length)
        {
			Resize(width, length);

            Map.Element e;
            // Every cell gets the ground bit before features are added, since addWorldItems only
            // converts ground cells.
            for (int z = 0; z < length; ++z)
                for (int x = 0; x < width; ++x)
                {
                    e = GetAt(x, z);
                    e.AddType((int)Element.EType.eGround);
                }

			// Example: an 11x11 map gives total = (int)sqrt(242) = 15. A density of 0.5 gives num
			// = 7, plus a random amount up to (15/2) * 0.5 = 3.5, since 15/2 is integer division
			// and equals 7.
			int total = (int)Math.Sqrt(width * width + length * length);
            int num = (int)(total * Scenario.instance.CurrentWorldType.lightWoodsDensity);
			num += (int)Rand.Float("randomtrees", 0, total / 2 * Scenario.instance.CurrentWorldType.lightWoodsDensity);
			
			addWorldItems(Element.EType.eLightWoods, width, length, num);

			num = (int)(total * Scenario.instance.CurrentWorldType.heavyWoodsDensity);
			num += (int)Rand.Float("randomtrees", 0, total / 2 * Scenario.instance.CurrentWorldType.heavyWoodsDensity);

			addWorldItems(Element.EType.eHeavyWoods, width, length, num);

			num = (int)(total * Scenario.instance.CurrentWorldType.waterDensity);
			num += (int)Rand.Float("randomtrees", 0, total / 2 * Scenario.instance.CurrentWorldType.waterDensity);

			addWorldItems(Element.EType.eWater, width, length, num);
		}

        /// <summary>
        /// Load a map from a file
        /// </summary>
        /// <param name="name">The file name</param>
        public static void Init(string name)
        {
            MapLoader ml = new MapLoader();

            // The name is resolved under the Data/ folder.
            ml.Load("Data/" + name);
        }


        public static int Width {get {return width;}}
        public static int Length {get {return length;}}

		public static Object CurrentObject
		{
			set { currentObject = value; }
		}
		public static bool IgnorePosition
		{
			set { ignorePosition = value; }
		}
		public static Vector3 PositionToIgnore
		{
			set { toIgnore = value; }
		}

		public static Vector3 CachedDestination
		{
			get { return cachedDestination; }
			set { cachedDestination = value; }
		}

		/// <summary>
		/// Returns 0 outside the map.
		/// </summary>
		public static int getMoveCost(int x, int z)
		{
			Element e = GetAt(x, z);
			if (e == null)
				return 0;
			else
				return e.MoveCost;
		}
        /// <summary>
        /// Converts to grid space, then rounds to the nearest cell. Example: (2.25, y, 2.4) becomes
        /// X 3 and Z 1.9, which round to (3, 2) and give index 2 * width + 3. Negative coordinates
        /// return null.
        /// </summary>
        public static Element GetAt(Vector3 Pos)
        {
			Pos = convertFromHexagons(Pos);
            // Compensate for being half-way through position
			Pos.X = (int)(Pos.X + 0.5f) ;
			Pos.Z = (int)(Pos.Z + 0.5f);


            if (Pos.Z < 0 || Pos.X < 0)
                return null;
            int mapindex = ConvertToMapIndex(Pos);

            if (mapindex < 0)
				return null;
            return (Element)Elements[mapindex];
        }

        /// <summary>
        /// Only the flat index is range-checked, so an x at or past width resolves to a cell in the
        /// next row.
        /// </summary>
        public static Element GetAt(int x, int z)
        {
			int index = z * width + x;
			if (index >= Elements.Count || index < 0)
				return null;

			return (Element)Elements[z * width + x];
        }

        public static Element GetAt(int index)
        {
            return (Element)Elements[index];
        }
		
		

        /// <summary>
        /// Rejects X at or past width and indexes beyond the list; negative Z is rejected by the
        /// caller.
        /// </summary>
        public static int ConvertToMapIndex(Vector3 Pos)
        {
			
            if (Pos.X >=  (width))
                return -1;
            int index = (int)((Pos.Z) * width  + Pos.X);
			if (index < Elements.Count)
				return index;
			else
				return -1;
        }


		/// <summary>
		/// The horizontal range extends half a cell past the edges. A position below -0.1 passes
		/// only while rising, and one at 5 or above passes only while falling.
		/// </summary>
		public static bool Check3dBounds(Vector3 Pos, Vector3 Vel)
		{
			// expand for 1/2 cells so that the mechs can cross the border
			if (Pos.X > -0.5f && Pos.X < width - 0.5f)
				if (Vel.Y > 0 || Pos.Y > -0.1f)
					if (Vel.Y < 0 || Pos.Y < 5)
						if (Pos.Z > -0.5f && Pos.Z < length - 0.5f)
							return true;
			return false;
		}

        /// <summary>
        /// Point.Y carries the z coordinate.
        /// </summary>
        public static bool Check2dBounds(Point Pos)
        {
            if (Pos.X < 0 || Pos.X >= width)
                return false;
            if (Pos.Y < 0 || Pos.Y >= length)
                return false;

            return true;
        }


        /// <summary>
        /// Adds grid coordinates with Y set to 0, not hex world positions.
        /// </summary>
        private static void GetGoodCells(Object mech, ref ArrayList cells)
        {
            for (int z = 0; z < length; ++z)
                for (int x = 0; x < width; ++x)
                {
                    if (Map.OkForMove(x, z, mech))
                        cells.Add(new Vector3(x, 0, z));
                }
        }
		/// <summary>
		/// Counts mechs of other clans, excluding target, that pos cannot see. Each enemy's own
		/// cell is ignored while tracing, and mechs do not block; both static flags are reset
		/// afterwards.
		/// </summary>
		public static int NumberOfBlockedLOS(Vector3 pos, Mech mech, Object target)
		{
			int count = 0;
			mechsBlockLOS = false;
			IgnorePosition = true;
			foreach (Object o in Mech.Mechs)
			{
				if (o != target && o.Clan != mech.Clan)
				{
					PositionToIgnore = o.Position;
					if (LOS(pos, o.Position) == false)
						++count;
				}
			}
			IgnorePosition = false;
			mechsBlockLOS = true;
			return count;
			
		}

		/// <summary>
		/// Maps the angle between dir and facing to a cost through acos/pi in [0, 1], plus 0.1,
		/// times 3, rounded. Facing straight ahead gives 0.3, so 0; a right angle gives 1.8, so 2;
		/// directly behind gives 3.3, so 3. facing must be unit length.
		/// </summary>
		public static float estimateCostToRotateTo(Vector3 P1, Vector3 P2, Vector3 facing)
		{
			Vector3 dir = P2 - P1;
			dir.Length();
			dir.Normalize();
			float cosTheta = Vector3.Dot(dir, facing);
			cosTheta = (float)Math.Acos(cosTheta);
			cosTheta = (float)(((cosTheta / Math.PI) + 0.1f)  * 3.0f);
			
			cosTheta = (float)Math.Round(cosTheta);
			int turnCost = (int)cosTheta;

			return turnCost;
		}
		/// <summary>
		/// Straight-line distance, plus the turn cost only when the move is longer than half a
		/// cell.
		/// </summary>
		public static float estimateDistance(Vector3 P1, Vector3 P2, Vector3 facing,bool includeRotate)
		{
			Vector3 diff = P2 - P1;
			float mag = diff.Length();
			if (includeRotate && mag > 0.5f)
				mag += estimateCostToRotateTo(P1, P2, facing);
			return mag;
		}
		/// <summary>
		/// Find the destination spot if the object is hit with a force.
		/// </summary>
		/// <param name="obj">the affected object.</param>
		/// <param name="dir">direction to knock the object.  A Unit vector (length = 1)</param>
		/// <returns>Object Position or new Position</returns>
		public static Vector3 GetKnockbackLocation(Object obj, Vector3 dir)
		{
			// Tries dir first, then rotations by 45 degrees alternating between sides, out to 180
			// degrees, each one unit step away. The first in-map cell with no other object wins
			// and is returned as its cell centre at ground height; otherwise the object stays put.
			Vector3 originalPos = obj.Position;

			float rotation = (float)Math.PI / 4.0f;
			float[] directions = new float[] { 0, rotation * 1, rotation * -1, rotation * 2, rotation * -2, rotation * 3, rotation * -3, rotation * 4, rotation * -4 };
			foreach (float f in directions)
			{
				Vector3 pos = obj.Position;

				Matrix mat = Matrix.RotationY(f);
				Vector3 newDir = Vector3.TransformCoordinate(dir, mat);
				pos += newDir;
				Element e = Map.GetAt(pos);

				if (e != null)
				{

					if (e.ContainsMech(obj) == false)
					{
						pos = e.position;
						pos.Y = Map.getHeightAt(pos);
						return pos;
					}
				}
			}

			return originalPos;
		}

		public static int getLOSCost(Vector3 P1, Vector3 P2)
		{
            // Samples every 0.1 units from P1 up to and including distance, and adds each cell's
            // LOSCost once through checkedElements. When ignorePosition is set, samples within
            // 0.75 of toIgnore are skipped. Example: crossing cells costing 1 and 2 returns 3.
            ArrayList checkedElements = new ArrayList(6);
			int count = 0;

			#region calc direction and distance

            Vector3 dir = P2;
            dir -= P1;
            float distance = dir.Length();
            dir.Normalize();
			#endregion
            Vector3 pos = P1;
			float AMOUNT = .1f;
			float i = 0;
            while (i <= distance)
            {
				#region check hexagon objects that can block LOS
				float distanceFromIgnored = 0;
				if (ignorePosition)
				{
					Vector3 ignoreVector = pos;
					ignoreVector -= toIgnore;
					distanceFromIgnored = ignoreVector.Length();
				}
				if (ignorePosition == false || distanceFromIgnored >= .75)
				{
					Element e = Map.GetAt(pos);
					if (e != null && checkedElements.Contains(e) == false)
					{
						checkedElements.Add(e);
						count +=e.LOSCost;
					}
				}
				#endregion
				i += AMOUNT;
				pos = P1 + dir * i;
            }
			return count;
		}
		/// <summary>
		/// Samples every 0.1 units from P1, starting cell included, and stops short of distance. It
		/// fails at the first new cell with a positive LOSCost or, when mechsBlockLOS is set, one
		/// occupied by an object other than currentObject. Consecutive samples in one cell are
		/// checked once.
		/// </summary>
		public static bool LOS(Vector3 P1, Vector3 P2)
		{
			Vector3 dir = P2;
			dir -= P1;
			float distance = dir.Length();

			dir.Normalize();
			const float AMOUNT = .1f;
			Vector3 pos = P1;
			Element currentElement = null;
			// The cell holding toIgnore is skipped whole, so the target's own cell never blocks.
			Element ignoredElement = ignorePosition ? Map.GetAt(toIgnore) : null;
			float i = 0;
			while (i < distance)
			{
                Point p2d = new Point((int)pos.X, (int)pos.Z);
                // The bounds test uses truncated world coordinates, not rounded grid ones.
                if (Check2dBounds(p2d))
				{
					Element e = Map.GetAt(pos);
					if (e != null && e != currentElement)
					{
						currentElement = e;
						if (e != ignoredElement)
						{
							if (e.LOSCost > 0)
								return false;
							if (mechsBlockLOS && e.ContainsMech(currentObject))
								return false;
						}
					}
				}

				i += AMOUNT;
				pos = P1 + dir * i;
			}
			return true;
		}

		public static Object GetContainedMech(Vector3 pos, Object obj)
		{
			Element e = Map.GetAt(pos);
			if (e == null)
				return null;
			return e.getContainedMech(obj);

		}
		/// <summary>
		/// Grid-coordinate variant, with no death-from-above exception.
		/// </summary>
		public static bool OkForMove(int x, int z, Object obj)
		{
			Element e = Map.GetAt(x, z);
			if (e == null)
				return false;

			if (e.ContainsMech(obj))
				return false;

            if (e.HasType(Element.EType.eStructure))
                return false;

			return true;
		}

		public static bool OkForMove(Vector3 Pos, Object obj, bool checkDFA, ref bool dfa)
		{
			Element e = Map.GetAt(Pos);
			if (e == null)
				return false;

			// The cast runs before any check, so every caller must pass a Mech or an
			// InvalidCastException is thrown.
			Mech m = (Mech)obj;
			if (e.ContainsMech(obj))
			{
				//if we are close to the other mech, and we are falling, we maybe okay.
				Object mech = e.getContainedMech(obj);

				// A cell occupied by another mech is allowed only as a death-from-above landing,
				// when checkDFA asks for one; dfa is set for the caller and is left unchanged on
				// any other path.
				if(checkDFA && mech != null && m.isJumping() &&m.canDoDeathFromAbove(mech))
				{
					dfa = true;
					return true;
				}
				
				return false;
			}

			if (e.HasType(Element.EType.eStructure))
				return false;

			return true;
		}


        /// <summary>
        /// For each reservation entry on a cell, it raises pos by the reserved bias and draws a
        /// move-marker hex with the first model's material. The offset accumulates when a cell has
        /// several entries.
        /// </summary>
        public static void Render(Microsoft.DirectX.Direct3D.Device device)
        {
			Mesh mesh = Meshes.GetMesh("hex");
			for (int x = 0; x < width; ++x)
			{
				for (int z = 0; z < length; ++z)
				{
					Element e = GetAt(x, z);

					Vector3 pos = e.position;

					foreach (Element.Contained c in e.contained)
					{
						if(c.containedFlags == Element.EContained.eResevedMech)
						{
							pos.Y += (float)RenderUtils.instance.BiasOffsets[(int)RenderUtils.ERenderBias.eReserved];
							Object obj = Objects.instance.GetObject(c.obj);
							if(obj != null)
							{
								Matrix trans = Matrix.Translation(pos);
								device.Material = ((Model)obj.ModelList[0]).material;
								device.Transform.World = trans;
								Textures.SetTexture("movemarker.png", device);
								mesh.DrawSubset(0);
							}
						}
					}
				}
			}
        }

		/// <summary>
		/// Returns the centre of the first cell obj has reserved, or its current position if it has
		/// none.
		/// </summary>
		public static Vector3 getReservedMechPosition(Object obj)
		{
			foreach(Element e in Map.Elements)
			{
				if (e.ContainsReservedMech(obj))
					return e.position;
			}
			return obj.Position;
		}

		public static bool MechOnDestination(Clan clan, bool home)
		{
			return false;
		}
		/// <summary>
		/// Removes every entry for obj on every cell; i-- keeps the index on the entry that shifted
		/// into the removed slot.
		/// </summary>
		public static void RemoveFromMap(Object obj)
		{
			foreach (Element e in Map.Elements)
			{
				for (int i = 0; i < e.contained.Count; ++i)
				{
					Element.Contained c = (Element.Contained)e.contained[i];
					if (c.obj == obj.ID)
					{
						e.contained.Remove(c);
						i--;
					}
				}
			}
		}
		/// <summary>
		/// Same as the overload above, but only for entries of the given kind.
		/// </summary>
		public static void RemoveFromMap(Object obj, Element.EContained Type)
		{
			foreach (Element e in Map.Elements)
			{
				for (int i = 0; i < e.contained.Count; ++i)
				{
					Element.Contained c = (Element.Contained)e.contained[i];
					if (c.containedFlags == Type && c.obj == obj.ID)
					{
						e.contained.Remove(c);
						i--;
					}
				}
			}
		}

		static bool IsContained(Element element, Element.EContained Type,  Object Obj)
		{
			if (element.contained.Count > 0)
			{
				foreach (Element.Contained c in element.contained)
				{
					if (c.obj == Obj.ID && c.containedFlags == Type)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clears occupancy at the current cell first, then marks the destination both occupied and
		/// reserved, so a move onto the same cell still ends up set.
		/// </summary>
		public static void SetMoveLocationToContained(Vector3 MovePos, Vector3 CurrentPos, Object Obj)
		{
			SetContained(CurrentPos, Element.EContained.eMech, Obj, false);
			SetContained(MovePos, Element.EContained.eMech, Obj, true);
		
			SetContained(MovePos, Element.EContained.eResevedMech, Obj, true);

			
		}
		/// <summary>
		/// Pos must map to a cell, because a null element is dereferenced. Setting adds nothing
		/// when a matching entry already exists. Clearing removes only the first match, and the
		/// break after Remove is needed because changing the list during foreach would invalidate
		/// the enumerator.
		/// </summary>
		public static void SetContained(Vector3 Pos, Element.EContained Type, Object Obj, bool Set)
		{
			Element element = Map.GetAt(Pos);

			if (Set == true)
			{
				if (IsContained(element, Type, Obj) == false)
				{
					Element.Contained C = new Element.Contained();
					C.containedFlags = Type;
					C.obj = Obj.ID;
					element.contained.Add(C);
				}
			}
			else if (element.contained.Count > 0)
			{

				foreach (Element.Contained c in element.contained)
				{
					if (c.obj == Obj.ID && c.containedFlags == Type)
					{
						element.contained.Remove(c);
						break;
					}
				}
			}			
		}
	}
}
