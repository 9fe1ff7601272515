/*
 * Keeps a time-stamped queue of game events such as weapon fire, damage, falls and pilot injury.
 * Each Item is stamped with the log clock when it is added, and Process runs due items while the
 * log is active. Store snapshots the clock and clears the queue; Restore rewinds to that snapshot
 * and marks items undone so they run again. Each network item writes its fields to a Packet in a
 * fixed order. ConvertFromNetworkPacket reads them back in the same order and runs the item at
 * once with Rand.useClient set.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Packet = EvreRa.Network.Packet;

namespace EvreRa
{
	public class Log
	{
		public class Item
		{
			public int obj;
			public float amount;
			public float time;
			public Vector3 position;
			public bool done;

			/// <summary>
			/// Marks the item finished. Every subclass calls this last, so an item counts as done
			/// even when its object was missing or dead.
			/// </summary>
			public virtual void Process()
			{
				done = true;
			}
			public virtual void DeInit()
			{
			}
		}
		public class Fire : Item
		{
			public string weapon;
			public WeaponInfo info;
			public int	id;
			public float	range = 0.0f;
			/// <summary>
			/// Field order here must match the read order in ConvertFromNetworkPacket.
			/// </summary>
			public Packet ConvertToNetworkPacket()
			{
				Packet p = new Packet(Packet.EMessage.eFire);
				p.addInt(obj);
				p.addInt(id);
				p.addFloat(range);
				p.addString(weapon);
				p.addFloat(info.Time);
				p.addInt(info.Owner);
				p.addInt(info.Target);
				p.addInt(info.ID);
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("adding w {0} wp:{1} id:{2}\n", obj, weapon, p.id);
				}
				return p;
			}
			public void ConvertFromNetworkPacket(Packet packet)
			{
				info = new WeaponInfo();
				obj = packet.getInt();
				id = packet.getInt();
				range = packet.getFloat();
				weapon = packet.getString();
				info.Time = packet.getFloat();
				info.Owner = packet.getInt();
				info.Target = packet.getInt();
				info.ID = packet.getInt();
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("Fire log {0} id:{1} wp:{2}\n", info.Owner, packet.id, weapon);
				}
				// Client-side randomness is switched on only for the duration of this Process
				// call.
				Rand.useClient = true;
				Process();
				Rand.useClient = false;
			}
			public override void Process()
			{
				Object o = Objects.instance.GetObject(obj);
				if (o == null)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj not found\n");
					}
				}
				else if (o.Dead)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj dead\n");
					}
				}
				else
				{
					foreach (Weapon w in o.Weapons)
					{
						if (w.Reference == weapon)
						{
							// Only the first weapon with a matching reference fires. Objects it
							// spawned are moved from ObjectNewList into ObjectList right away, and
							// the new list is cleared.
							w.publicfire(info);
							foreach (Object spawned in Objects.instance.ObjectNewList)
							{
								Objects.instance.ObjectList.Add(spawned);
							}
							Objects.instance.ObjectNewList.Clear();
							break;
						}
					}
				}
				base.Process();
			}
		}
		public class DamagePilot : Item
		{
			public Packet ConvertToNetworkPacket()
			{
				Packet p = new Packet(Packet.EMessage.eDamagePilot);
				p.addInt(obj);
				return p;
			}
			public void ConvertFromNetworkPacket(Packet packet)
			{
				obj = packet.getInt();
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("DamagePilot log\n");
				}
				Rand.useClient = true;
				Process();
				Rand.useClient = false;
			}
			public override void Process()
			{
				Object o = Objects.instance.GetObject(obj);
				if (o == null)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj not found\n");
					}
				}
				else if (o.Dead)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj dead\n");
					}
				}
				else
				{
					// The object id must refer to a Mech, or this cast throws
					// InvalidCastException.
					Mech mech = (Mech)o;
					mech.Pilot.applyDamage(1);
					ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.ePilotFallDamage, mech.Pilot.Name);
				}
				base.Process();
			}
		}
		public class Fall : Item
		{
			public Vector3 direction = Vector3.Empty;
			public bool random = false;
			public Packet ConvertToNetworkPacket()
			{
				Packet p = new Packet(Packet.EMessage.eFall);
				p.addInt(obj);
				p.addVector3(direction);
				p.addBool(random);
				return p;
			}
			public void ConvertFromNetworkPacket(Packet packet)
			{
				obj = packet.getInt();
				direction = packet.getVector3();
				random = packet.getBool();
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("Fall log\n");
				}
				Rand.useClient = true;
				Process();
				Rand.useClient = false;
			}
			public override void Process()
			{
				Object o = Objects.instance.GetObject(obj);
				if (o == null)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj not found\n");
					}
				}
				else if (o.Dead)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj dead\n");
					}
				}
				else
				{
					Mech mech = (Mech)o;
					if (random)
					{
						mech.forceRandomFall();
					}
					else
					{
						// The fall axis is the cross product of up and the direction; for example,
						// direction (1,0,0) gives (0,0,-1).
						mech.AI.TheFaller.Angle = Vector3.Cross(new Vector3(0.0f, 1.0f, 0.0f), direction);
						mech.forceFall();
					}
				}
				base.Process();
			}
		}
		public class FallDamage : Item
		{
			public string locationName = "";
			public bool critical = false;
			public Packet ConvertToNetworkPacket()
			{
				Packet p = new Packet(Packet.EMessage.eFallDamage);
				p.addInt(obj);
				p.addString(locationName);
				p.addFloat(amount);
				p.addBool(critical);
				return p;
			}
			public void ConvertFromNetworkPacket(Packet packet)
			{
				obj = packet.getInt();
				locationName = packet.getString();
				amount = packet.getFloat();
				critical = packet.getBool();
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("FallDamage log\n");
				}
				Rand.useClient = true;
				Process();
				Rand.useClient = false;
			}
			public override void Process()
			{
				Object o = Objects.instance.GetObject(obj);
				if (o == null)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj not found\n");
					}
				}
				else if (o.Dead)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj dead\n");
					}
				}
				else
				{
					Mech mech = (Mech)o;
					mech.ApplyFallDamage(locationName, amount, critical);
					ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.eFallDamage, locationName, amount);
				}
				base.Process();
			}
		}
		public class Damage : Item
		{
			public Object.DamageInfo damageInfo = null;
			public int missileID = -1;
			public int firer = -1;
			public bool deathFromAbove = false;
			public Packet ConvertToNetworkPacket()
			{
				Packet p = new Packet(Packet.EMessage.eDamage);
				p.addInt(obj);
				p.addInt(missileID);
				p.addInt(firer);
				p.addFloat(amount);
				p.addVector3(position);
				p.addString(damageInfo.side);
				p.addVector3(damageInfo.direction);
				p.addFloat(damageInfo.actualDamage);
				p.addBool(deathFromAbove);
				return p;
			}
			public void ConvertFromNetworkPacket(Packet packet)
			{
				damageInfo = new Object.DamageInfo();
				obj = packet.getInt();
				missileID = packet.getInt();
				firer = packet.getInt();
				amount = packet.getFloat();
				position = packet.getVector3();
				damageInfo.side = packet.getString();
				damageInfo.direction = packet.getVector3();
				damageInfo.actualDamage = packet.getFloat();
				deathFromAbove = packet.getBool();
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("Damage log\n");
				}
				Rand.useClient = true;
				Process();
				Rand.useClient = false;
			}
			public override void Process()
			{
				Object o = Objects.instance.GetObject(obj);
				if (o == null)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj not found\n");
					}
				}
				else if (o.Dead)
				{
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("obj dead\n");
					}
				}
				else
				{
					o.ApplyDamage(amount, position, damageInfo);
					// Self-inflicted damage (firer equals obj) on the stats target is recorded as
					// fall damage. Otherwise the entry is damage dealt when the firer is the
					// target, or a hit taken when the victim is the target. A kill is recorded if
					// the object is dead after the damage.
					if (ReplayStatsGui.instance.Target != null)
					{
						if (firer == obj && obj == ReplayStatsGui.instance.Target.ID)
						{
							ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.eFallDamage, firer, amount);
						}
						else if (firer == ReplayStatsGui.instance.Target.ID)
						{
							if (deathFromAbove)
							{
								ReplayStatsGui.instance.AddStat(firer, ReplayStatsGui.EType.eDFADamage, obj, amount);
							}
							else
							{
								ReplayStatsGui.instance.AddStat(firer, ReplayStatsGui.EType.eDamage, obj, amount);
							}
							if (o.Dead)
							{
								ReplayStatsGui.instance.AddStat(firer, ReplayStatsGui.EType.eDead, o.AI.DeadString);
							}
						}
						else if (obj == ReplayStatsGui.instance.Target.ID)
						{
							if (deathFromAbove)
							{
								ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.eDFAHit, firer, amount);
							}
							else
							{
								ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.eHit, firer, amount);
							}
							if (o.Dead)
							{
								ReplayStatsGui.instance.AddStat(obj, ReplayStatsGui.EType.eRedText, o.AI.DeadString);
							}
						}
					}
				}
				// The missile is removed whether or not its target was found or alive.
				Object m = Objects.instance.GetObject(missileID);
				if (m != null)
				{
					Missile missile = (Missile)m;
					missile.killYourself();
				}
				base.Process();
			}
		}
		public class DeadMissile : Item
		{
			public bool doFX = true;

			public override void Process()
			{
				if (doFX)
				{
					GlobalExplosion.instance.MissileHitWorld(position, amount);
				}
				Object m = Objects.instance.GetObject(obj);
				if (m != null)
				{
					Missile missile = (Missile)m;
					missile.killYourself();
				}
				base.Process();
			}
		}
		public static Log	instance = new Log();
		private ArrayList	items = new ArrayList(32);
		private float		time = 0.0f;
		/// <summary>
		/// Clock value saved by Store, which Restore rewinds to.
		/// </summary>
		private float		store = 0.0f;
		/// <summary>
		/// When false, Process only advances the clock and Complete reports true.
		/// </summary>
		private bool		active = false;

		public Log()
		{
		}

		public void DeInit()
		{
			items.Clear();
			active = false;
			store = 0.0f;
			time = 0.0f;
		}

		/// <summary>
		/// Each item is de-initialised before the queue is cleared. Only items added after this
		/// call remain for Restore to replay.
		/// </summary>
		public void Store()
		{
			foreach (Item i in items)
			{
				i.DeInit();
			}
			items.Clear();
			store = time;
		}
		public void Restore()
		{
			time = store;
			foreach (Item i in items)
			{
				i.done = false;
			}
		}

		/// <summary>
		/// True when inactive, when the queue is empty, or when every item is done.
		/// </summary>
		public bool Complete()
		{
			if (active)
			{
				foreach (Item i in items)
				{
					if (!i.done)
					{
						return false;
					}
				}
			}
			return true;
		}
		private void ProcessItem(Item item)
		{
			item.Process();
		}
		public void Process(float Time)
		{
			this.time += Time;
			if (active)
			{
				foreach (Item i in items)
				{
					// Items run in insertion order once their stamp is at or before the clock;
					// done items are skipped.
					if (i.time <= this.time && !i.done)
					{
						ProcessItem(i);
					}
				}
			}
		}
		public void AddItem(Item item)
		{
			// Stamped with the current clock, so the item is due on the next Process call.
			item.time = time;
			item.done = false;
			items.Add(item);
		}
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
			}
		}
		public ArrayList Items
		{
			get
			{
				return items;
			}
		}
	}
}
