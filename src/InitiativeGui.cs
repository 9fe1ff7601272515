/*
 * Draws a two-colour bar that splits its width by each player's DamageThisPhase. Render works out
 * the target shares and restarts a one-second animation whenever they change. Process moves
 * currentDamage toward those shares by linear interpolation, so the bar slides instead of jumping.
 */
using System;
using Microsoft.DirectX;
using System.Drawing;

using System.Windows.Forms;

namespace EvreRa
{

    public class InitiativeGui : Gui
    {
        private Vector2 destinationDamage=Vector2.Empty;
        private Vector2 anchorDamage=Vector2.Empty;
        private Vector2 currentDamage=Vector2.Empty;
        private float timer=0;

        public static InitiativeGui instance=new InitiativeGui("InitiativeUI");

        public InitiativeGui(string name):base(name)
        {
        }

        public override void Process(float Time)
        {
            base.Process(Time);

            if (timer>0)
            {
                timer-=Time;
                if (timer<0) timer=0;

                // The interpolation factor grows from 0 to 1 as the one-second timer runs out.
                currentDamage=Vector2.Lerp(anchorDamage,destinationDamage,1.0f-timer/1.0f);
            }
        }

        public override void Render(Microsoft.DirectX.Direct3D.Device device)
        {
            if (Active)
            {
                panes.Clear();

                float p2damage=Scenario.instance.Player2.DamageThisPhase;
                float p1damage=Scenario.instance.Player1.DamageThisPhase;

                float total=p2damage+p1damage;
                // With no damage yet the bar shows an even split. Otherwise each side is raised to
                // at least 0.1 so neither bar vanishes; for example, 30 against 0 becomes 30
                // against 0.1.
                if (total==0)
                {
                    total=1;
                    p2damage=0.5f;
                    p1damage=0.5f;
                }
                else
                {
                    p2damage=Math.Max(0.1f,p2damage);
                    p1damage=Math.Max(0.1f,p1damage);
                }
                if (destinationDamage.X!=p2damage || destinationDamage.Y!=p1damage)
                {
                    timer=1.0f;
                    // The new animation starts from the value currently shown, so a change in the
                    // middle of an animation does not jump.
                    anchorDamage=currentDamage;
                    destinationDamage.X=p2damage;
                    destinationDamage.Y=p1damage;
                }
                total=currentDamage.X+currentDamage.Y;
                if (total==0) total=1;

                Pane pane1=CreatePane("initpane");
                pane1.SetColour(Scenario.instance.Player1.Color.ToArgb());

                Pane pane2=CreatePane("initpane");
                pane2.SetColour(Scenario.instance.Player2.Color.ToArgb());

                float maxsize=pane1.size.X;
                // Player1's pane is sized by currentDamage.X, which holds Player2's damage. For
                // example, X 3, Y 1 and width 200 give 150 and 50, with the second pane starting
                // where the first ends.
                pane1.size.X=(currentDamage.X/total)*maxsize;
                pane2.size.X=(currentDamage.Y/total)*maxsize;
                pane2.position.X=pane1.position.X+pane1.size.X;

                CreatePane("cover");

                base.Render(device);
            }
        }

    }
}
