/*
 * Models one damageable section of a mech. Static data comes from a Template that copies share;
 * armour, structure and a list of slot item strings are kept per instance. ApplyDamage drains
 * armour, then structure, and rolls critical hits that hit random slots. It tells the owner when
 * structure first drops to zero and passes any leftover damage to the DamageTransfer location. The
 * item-counting helpers report zero once structure is gone.
 */
using System;
using System.Collections;
using Microsoft.DirectX;

namespace EvreRa
{
	public class Location
	{
		/// <summary>
		/// Shared data; CopyFrom copies the reference, so every copy sees the same Template object.
		/// </summary>
		public class Template
		{
			public string		name = "";
			public string		displayName = "";
			public Vector3		offset = Vector3.Empty;
			public int			mesh = -1;
			public int			linkedTo = -1;
			public string		damageTransfer = "";
			public string		armorHitTexture = "";
			public string		structureHitTexture = "";
			public string		firingBone = "";
		}
		public Location()
		{
		}
		public string Name
		{
			get
			{
				return template.name;
			}
		}
		public string DisplayName
		{
			get
			{
				return template.displayName;
			}
		}
		public string DamageTransfer
		{
			get
			{
				return template.damageTransfer;
			}
		}
		public float Armour
		{
			get
			{
				return armour;
			}
			set
			{
				armour = value;
			}
		}
		public float Structure
		{
			get
			{
				return structure;
			}
			set
			{
				structure = value;
			}
		}
		public Vector3 Offset
		{
			get
			{
				return template.offset;
			}
		}
		public int LinkedTo
		{
			get
			{
				return template.linkedTo;
			}
		}
		public int Mesh
		{
			get
			{
				return template.mesh;
			}
		}
		public ArrayList Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}
		public string FiringBone
		{
			get
			{
				return template.firingBone;
			}
		}
		public string ArmorHitTexture
		{
			get
			{
				return template.armorHitTexture;
			}
		}
		public string StructureHitTexture
		{
			get
			{
				return template.structureHitTexture;
			}
		}

		public Template	template = null;
		/// <summary>
		/// Slot strings such as "Weapon:" or "Ammo:" entries. Destroyed slots become "" instead of
		/// being removed, so indices and Count stay stable.
		/// </summary>
		private ArrayList items = new ArrayList(12);
		private float armour = 0.0f;
		private float structure = 0.0f;

		public void CopyFrom(Location other)
		{
			// Items are copied entry by entry into this instance's own list, while the template is
			// shared.
			items.Clear();
			foreach (string i in other.Items)
			{
				items.Add(i);
			}
			template = other.template;
			armour = other.Armour;
			structure = other.Structure;
		}

		public int NumberOfItems(string name)
		{
			int c = 0;
			// Items in a section with no structure left are not counted.
			if (Structure > 0)
			{
				foreach (string i in items)
				{
					if (i == name)
					{
						c++;
					}
				}
			}
			return c;
		}

		public int NumberOfArmActuators()
		{
			int c = 0;
			if (Structure > 0)
			{
				foreach (string i in items)
				{
					if (i == "UpperArmActuator" || i == "LowerArmActuator" || i == "HandActuator")
					{
						c++;
					}
				}
			}
			return c;
		}
		public int NumberOfLegActuators()
		{
			int c = 0;
			if (Structure > 0)
			{
				foreach (string i in items)
				{
					if (i == "UpperLegActuator" || i == "LowerLegActuator" || i == "FootActuator" )
					{
						c++;
					}
				}
			}
			return c;
		}

		public int HeatSinks()
		{
			int c = 0;
			if (Structure > 0)
			{
				foreach (string i in items)
				{
					if (i == "HeatSink")
					{
						c++;
					}
				}
			}
			return c;
		}

		public void destroyItemAt(int index)
		{
			items[index] = "";
		}

		private void CriticalHits(int amount, Mech owner)
		{
			for (int i=0;i<amount;i++)
			{
				if (Items.Count > 0)
				{
					// A random fraction is scaled to a slot index; for example, 0.5 with 6 items
					// gives 3. The Min keeps a fraction of 1.0 from giving index Count. A
					// destroyed slot can still be picked, and then that hit does nothing.
					int item = (int)(Rand.Float("CriticalHits") * Items.Count);
					item = Math.Min(item, Items.Count-1);
					string hit = (string)Items[item];
					if (hit != "")
					{
						string hitname = hit;
						if (ReplayStatsGui.instance.Active && owner.ID == ReplayStatsGui.instance.Target.ID)
						{
							string loc = template.displayName;
							bool isAmmo = (hit.StartsWith("Ammo:"));
							bool intact = true;
							if (hit.StartsWith("Weapon:"))
							{
								// Strips the 7-character "Weapon:" prefix (5 characters for
								// "Ammo:" below) to get the weapon reference matched against
								// owner.Weapons.
								string r = hit.Substring(7);
								foreach (Weapon w in owner.Weapons)
								{
									if (w.Reference == r)
									{
										intact = w.Intact(owner);
										hitname = w.Name;
										break;
									}
								}
							}
							if (isAmmo)
							{
								string r = hit.Substring(5);
								foreach (Weapon w in owner.Weapons)
								{
									if (w.Reference == r)
									{
										hitname = w.Name + " ammo";
										loc = "";
										break;
									}
								}
							}
							if (intact)
							{
								if (isAmmo)
								{
									ReplayStatsGui.instance.AddStat(owner.ID, ReplayStatsGui.EType.eExplodes, hitname, loc);
								}
								else
								{
									ReplayStatsGui.instance.AddStat(owner.ID, ReplayStatsGui.EType.eDamaged, hitname, loc);
								}
							}
						}

						Vector3 p = owner.getTorsoPosition();
						GlobalExplosion.instance.CritialHit(p);

						if (hit.StartsWith("Ammo:"))
						{
							float damage = owner.CalculateDamageFromAmmo(hit);
							owner.AI.PushState(new State_AmmoExplode(this.Name, damage));
						}
						else
						{
							int amt = Rules.instance.GetPilotingSkillModifier(hit);
							// A Gyro hit adds 12 when the owner has at most two Gyro slots. The
							// total is then capped at 3; for example, 2 + 12 = 14 becomes 3.
							if (hit == "Gyro")
							{
								int gyroCount = owner.GetSlotsContaining("Gyro");
								if (gyroCount <= 2)
								{
									amt += 12;
								}
							}
							owner.AI.FallModifierThisPhase += amt;
							owner.AI.FallModifierThisPhase = Math.Min(owner.AI.FallModifierThisPhase, 3);
						}
						destroyItemAt(item);
					}
				}
			}
		}
		public void CriticalHit(Mech owner)
		{
			// 2d6 roll: on 12 the Torso takes three crits and any other section loses all armour
			// and structure; 10 or 11 gives two crits, 8 or 9 gives one, and below 8 nothing
			// happens.
			int roll = Rand.Int2D6("CriticalHit");
			if (roll >= 12)
			{
				if (template.name == "Torso")
				{
					CriticalHits(3, owner);
				}
				else
				{
					structure = 0.0f;
					armour = 0.0f;
				}
			}
			else if (roll >= 10)
			{
				CriticalHits(2, owner);
			}
			else if (roll >= 8)
			{
				CriticalHits(1, owner);
			}
		}

		private float GetFlashTime(float damage)
		{
			// Flash length is damage/5 clamped to between 0.5 and 1.0; for example, 3 damage gives
			// 0.6 and 10 gives 1.0.
			float d = damage/5f;
			if (d < 0.5f)
			{
				d = 0.5f;
			}
			else if (d > 1.0f)
			{
				d = 1.0f;
			}
			return d;
		}

		private void DamagePilot(Mech owner)
		{
			owner.Pilot.applyDamage(1);
			ReplayStatsGui.instance.AddStat(owner.ID, ReplayStatsGui.EType.eRedText, "head damaged, pilot injured");
		}

		public void ApplyDamage(float amount, Mech owner, bool critical)
		{
			if (Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog(Name+"\n");
			}
			// Every call on the Head injures the pilot, whatever the amount.
			if (template.name == "Head")
			{
				DamagePilot(owner);
			}

			bool before = (structure > 0.0f);
			// The critical flag is used up here only while armour and structure both remain;
			// otherwise it travels on with transferred damage.
			if (critical && armour > 0.0f && structure > 0.0f)
			{
				CriticalHit(owner);
				critical = false;
			}
			if (armour > 0.0f)
			{
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ApplyDamage1 {0} {1} {2}\n", owner.ID, amount, armour);
				}
				float armourBefore = armour;
				// Leftover is the amount minus the armour before the hit; for example, 8 damage on
				// 5 armour leaves armour 0 and amount 3.
				armour -= amount;
				amount -= armourBefore;
				if (armour < 0.0f)
				{
					armour = 0.0f;
				}
				if (template.armorHitTexture != "" && owner == MechGui.instance.Target)
				{
					MechGui.instance.AddLocationHit(template.armorHitTexture, GetFlashTime(armourBefore - armour), true);
				}
			}
			if (amount > 0.0f && structure > 0.0f)
			{
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ApplyDamage2 {0} {1}\n", amount, structure);
				}
				float structureBefore = structure;
				structure -= amount;

				amount -= structureBefore;
				// A hit that leaves structure above zero rolls another critical hit.
				if (structure <= 0.0f)
				{
					structure = 0.0f;
				}
				else
				{
					CriticalHit(owner);
				}
				if (template.structureHitTexture != "" && owner == MechGui.instance.Target)
				{
					MechGui.instance.AddLocationHit(template.structureHitTexture, GetFlashTime(structureBefore - structure), false);
				}
			}
			// LoseChunk fires only on the transition to zero, including when a critical roll wiped
			// the section, and not on later hits.
			if (before && structure <= 0.0f)
			{
				owner.LoseChunk(this);
			}

			// Leftover damage recurses into the transfer location, which must exist on the owner.
			if (amount > 0.0f && DamageTransfer.Length > 0)
			{
				Location l = owner.GetLocation(DamageTransfer);
				l.ApplyDamage(amount, owner, critical);
			}
		}
	}
}
