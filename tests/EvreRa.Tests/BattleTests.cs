using System.Windows.Forms;
using EvreRa;
using Xunit;

namespace EvreRa.Tests
{
	public class BattleTests
	{
		static string Diag()
		{
			string s = " log:" + Log.instance.Complete() + " bits:" + Bits.Active();
			foreach (Object o in Objects.instance.ObjectList)
			{
				s += "\n" + o.GetType().Name + " " + o.ID + " dead:" + o.Dead;
				if (o.AI != null)
					foreach (State st in o.AI.States) s += " " + st.GetType().Name + ":" + st.Process(new StateInfo() { Obj = o, Time = 0.05f }) + (st is State_Move ? "(" + ((State_Move)st).Destination + " at " + o.Position + ")" : "");
				foreach (Weapon w in o.Weapons) s += " w:" + w.IsActive() + "/" + typeof(Weapon).GetField("currentDelay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(w);
				if (o.AI != null)
					foreach (State st in o.AI.States)
						if (st is State_AttackTarget)
						{
							int t = (int)typeof(State_AttackTarget).GetField("target", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(st);
							Object to = Objects.instance.GetObject(t);
							Microsoft.DirectX.Vector3 rel = (to != null ? to.Position : Objects.instance.GetMechPlaceholderPosition(t)) - o.Position;
							rel.Y = 0; rel.Normalize();
							s += " target " + t + " dot " + Microsoft.DirectX.Vector3.Dot(rel, o.GetFacing(Mech.EModelIndex.eTorso)) + " logactive " + Log.instance.Active;
						}
			}
			return s;
		}

		[Fact]
		public void SoakPlaysBothSidesToTheEnd()
		{
			TestForm form = Game.Form;
			dx.Form1.Soak = true;
			Debug.instance.FPSMultiplier = 20;
			try
			{
				Game.StartGame(0, 0, 1);
				Assert.True(Scene.TheApp.Active);
				Assert.True(Game.RunUntil(() => Game.Phase == Phase.EPhase.eScenarioComplete, 6000), "stuck in " + Game.Phase + Diag());
				Game.Quit(0);
				Assert.True(FrontEnd.instance.Active);
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
