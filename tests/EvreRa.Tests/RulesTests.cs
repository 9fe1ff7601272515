/*
 * Checks battle rules on a freshly started game: how damage carries between locations, the hit
 * side and location tables, to-hit modifiers, heat limits and shutdown, falls, pathing and line of
 * sight. Each test gets its mechs from Battle, then returns to the menu in a finally block. Game,
 * map and mech state is global, so that reset is what lets the next test start a battle again.
 */
using System.Windows.Forms;
using EvreRa;
using Microsoft.DirectX;
using Xunit;

namespace EvreRa.Tests
{
	/// <summary>The rules a battle rests on, on the mechs of a battle just started.</summary>
	public class RulesTests
	{
		/// <summary>
		/// Starts a game and returns the player's mech at index 0 and the other clan's at index 1.
		/// With several mechs on one side, the last one met keeps the slot; a side with none leaves
		/// its slot null.
		/// </summary>
		static Mech[] Battle()
		{
			Game.StartGame(0, 0);
			Assert.True(Scene.TheApp.Active);
			Mech[] two = new Mech[2];
			foreach (Mech m in Mech.Mechs)
				two[m.Clan == Scenario.instance.Player1 ? 0 : 1] = m;
			return two;
		}

		[Fact]
		public void DamageGoesThroughArmourAndStructureThenOnToTheNextLocation()
		{
			try
			{
				Mech mech = Battle()[0];
				Location arm = mech.GetLocation("LArm"), torso = mech.GetLocation("LTorso");
				float torsoArmour = torso.Armour;
				// Three more than the arm can hold: armour and structure empty, and the 3 left
				// over land on the left torso's armour.
				arm.ApplyDamage(arm.Armour + arm.Structure + 3, mech, false);
				Assert.Equal(0f, arm.Armour);
				Assert.Equal(0f, arm.Structure);
				Assert.Equal(torsoArmour - 3, torso.Armour);
				Assert.False(mech.IsDead());

				// A destroyed head ends the mech.
				Location head = mech.GetLocation("Head");
				head.ApplyDamage(head.Armour + head.Structure, mech, false);
				Assert.True(mech.IsDead());
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void HitSideAndLocationFollowTheShot()
		{
			try
			{
				Mech mech = Battle()[0];
				Vector3 facing = new Vector3(0, 0, 1);
				// A shot coming against the facing reads as the front, and a sideways one reads as
				// left or right. A non-empty prefix such as "punch" is joined onto the side name.
				Assert.Equal("front", mech.getSide(0.9f, facing, new Vector3(0, 0, -1), ""));
				Assert.Equal("left", mech.getSide(0.1f, facing, new Vector3(1, 0, 0), ""));
				Assert.Equal("right", mech.getSide(0.1f, facing, new Vector3(-1, 0, 0), ""));
				Assert.Equal("punchleft", mech.getSide(0.1f, facing, new Vector3(1, 0, 0), "punch"));

				// Two dice rolling 2 on the front table hit the torso and flag a critical. The
				// kick table reads one die, where 6 gives the left leg with no critical.
				HitLocations.Info info = new HitLocations.Info();
				info.name = "front";
				info.roll2d = 2;
				Assert.Equal("Torso", HitLocations.instance.GetLocation(ref info));
				Assert.True(info.critical);
				info.name = "kickfront";
				info.roll1d = 6;
				Assert.Equal("LLeg", HitLocations.instance.GetLocation(ref info));
				Assert.False(info.critical);
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void ToHitGrowsWithRangeAndTheTargetsMovement()
		{
			try
			{
				Mech[] two = Battle();
				Weapon laser = null;
				// Keeps the last weapon that is neither melee nor limited by a minimum range. If
				// none matches, laser stays null and the next line throws.
				foreach (Weapon w in two[0].Weapons)
					if (w.Melee == 0 && w.MinRange == 0)
						laser = w;
				Assert.Equal(0, laser.getWeaponToHitModifier(laser.ShortRange));
				Assert.Equal(2, laser.getWeaponToHitModifier(laser.MediumRange));
				Assert.Equal(4, laser.getWeaponToHitModifier(laser.LongRange));
				Assert.Equal(12, laser.getWeaponToHitModifier(laser.LongRange + 1));

				Mech target = two[1];
				float still = target.getTargetToHitModifier(3);
				target.AI.MovedThisPhase = 5;
				// Moving 5 this phase adds 2. Shutdown gives 2 below still even with the movement
				// left at 5, so it replaces the movement bonus.
				Assert.Equal(still + 2, target.getTargetToHitModifier(3));
				target.AI.Shutdown = true;
				Assert.Equal(still - 2, target.getTargetToHitModifier(3));
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void HeatStaysInItsRangeAndShutsAHotMechDown()
		{
			try
			{
				Mech mech = Battle()[0];
				mech.Heat = 0;
				mech.CalculateHeat();
				Assert.Equal(0f, mech.Heat);
				mech.Heat = 40;
				mech.CalculateHeat();
				Assert.True(mech.Heat <= 30);

				// At 30 the table asks for 13 on two dice, so shutdown is certain; cool, never.
				mech.Heat = 30;
				Assert.True(mech.willShutdown());
				mech.Heat = 0;
				Assert.False(mech.willShutdown());
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void ALostLegOrAShutdownMakesAMechFall()
		{
			try
			{
				Mech[] two = Battle();
				Mech mech = two[0];
				Location leg = mech.GetLocation("LLeg");
				Object.DamageInfo hit = new Object.DamageInfo();
				hit.side = "kickfront";
				hit.actualDamage = 1;
				hit.direction = new Vector3(1, 0, 0);
				// Enough for either leg the kick table picks.
				mech.ApplyDamage(leg.Armour + leg.Structure + 1, mech.Position, hit);
				Assert.True(mech.AI.FallenThisPhase);

				Mech other = two[1];
				other.AI.Shutdown = true;
				// A shut-down mech fails the piloting roll even with a zero modifier.
				Assert.True(other.pilotingSkillFails(0));
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void AWalledInHexHasNoPathAndATargetsOwnWoodsDoNotHideIt()
		{
			try
			{
				Mech[] two = Battle();
				Vector3 grid = Map.convertFromHexagons(two[0].Position);
				// Goes three columns away on whichever side stays inside the map, and clamps Z one
				// row in from each edge so all six neighbours exist.
				int x = grid.X + 3 < Map.Width - 1 ? (int)grid.X + 3 : (int)grid.X - 3;
				int z = System.Math.Min(System.Math.Max((int)grid.Z, 1), Map.Length - 2);
				// The six neighbours; odd columns sit half a cell further along Z.
				int shift = x % 2;
				int[,] around = { { 0, 1 }, { 1, shift }, { 1, shift - 1 }, { 0, -1 }, { -1, shift - 1 }, { -1, shift } };
				for (int i = 0; i < 6; i++)
					Map.GetAt(x + around[i, 0], z + around[i, 1]).MoveCost = 100;
				Vector3 dest = Vector3.Empty, desired = Vector3.Empty;
				Assert.False(two[0].calculatePath(x, z, ref dest, ref desired));

				// Woods in the target's own cell do not block the line to it.
				Mech enemy = two[1];
				Map.GetAt(enemy.Position).LOSCost = 1;
				grid = Map.convertFromHexagons(enemy.Position);
				// Uses the row below, or the row above if that cell is missing or holds the enemy,
				// so that only the enemy's own woods lie on the line.
				Map.Element next = Map.GetAt((int)grid.X, (int)grid.Z - 1);
				if (next == null || next.ContainsMech(enemy))
					next = Map.GetAt((int)grid.X, (int)grid.Z + 1);
				next.LOSCost = 0;
				Map.IgnorePosition = true;
				Map.PositionToIgnore = enemy.Position;
				Map.CurrentObject = enemy;
				bool seen = Map.LOS(next.position, enemy.Position);
				// Cleared before the assert so that a failure leaves no ignore state for later
				// tests.
				Map.IgnorePosition = false;
				Map.CurrentObject = null;
				Assert.True(seen);
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
