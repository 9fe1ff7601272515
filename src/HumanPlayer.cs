/*
 * Turns local mouse and keyboard input into move and attack decisions for the turn loop. InitMove
 * and InitAttack set a phase flag and the UI selection mode, and DeinitMove and DeinitAttack undo
 * them. During a phase, KeyDown, SetDestination and SetObject store the choice in inherited fields
 * and set phaseSet. ProcessMove and ProcessTarget poll standardProcess, which reports each choice
 * once, and addNetworkPacket sends the chosen move or attack when Online allows.
 */
using System;
using Microsoft.DirectX;
using System.Windows.Forms;

namespace EvreRa
{
    public class HumanPlayer : Player
    {
        public HumanPlayer(Clan clan,Scenario.PlayerType type):base(clan,type)
        {

        }

        /// <summary>
        /// These flags are set by the Init methods and cleared by the Deinit ones; input handlers
        /// check them so keys and clicks act only in the matching phase.
        /// </summary>
        bool movePhase=false;
        bool attackPhase=false;
        /// <summary>
        /// Set by input once a choice is complete, and consumed by standardProcess.
        /// </summary>
        bool phaseSet=false;

        /// <summary>
        /// The field order is the wire format and must match the reader. A move sends destination,
        /// angle, path length, running, jumping, standing up and skip. An attack sends mech, target
        /// and skip, then one Selected flag per weapon in mech.Weapons order. Outside both phases
        /// nothing is sent.
        /// </summary>
        public override void addNetworkPacket(Mech mech)
        {
            if (Online.instance.ShouldProcess())
            {
                Network.Packet packet=null;
                if (movePhase)
                {
                    packet=new Network.Packet(Network.Packet.EMessage.eMove);
                    packet.addVector3(destination);
                    packet.addFloat(destinationAngle);
                    packet.addFloat(mech.LastPathLength());
                    packet.addBool(mech.isRunning());
                    packet.addBool(Jumping(mech));
                    packet.addBool(StandingUp(mech));
                    packet.addBool(this.Skip);
                }
                else if (attackPhase)
                {
                    packet=new Network.Packet(Network.Packet.EMessage.eAttack);
                    packet.addObject(mech);
                    packet.addObject(Target);
                    packet.addBool(this.Skip);

                    foreach(Weapon w in mech.Weapons)
                    {
                        packet.addBool(w.Selected);
                    }
                }
                if (packet!=null)
                {
                    Network.instance.Send(packet);
                }
            }
        }
        /// <summary>
        /// Carries no payload and is sent without the ShouldProcess check.
        /// </summary>
        public override void addBackNetworkPacket(Mech mech)
        {
            Network.Packet packet=new Network.Packet(Network.Packet.EMessage.eBack);
            Network.instance.Send(packet);
        }

        public override void KeyDown(Keys key)
        {
            if (movePhase)
            {
                // Space skips the move by using the selected mech's own position as the
                // destination.
                if (key==Keys.Space)
                {
                    Gui.PlaySound(Gui.ESounds.eClick);
                    Object mech=Objects.instance.GetSelectedMech();
                    destination=mech.Position;
                    phaseSet=true;
                    skip=true;
                }
            }
            else if (attackPhase)
            {
                if (key==Keys.Space)
                {
                    Gui.PlaySound(Gui.ESounds.eClick);
                    // Space in the attack phase finishes the choice with no target.
                    target=null;
                    phaseSet=true;
                }
                else if (key==Keys.Back)
                {
                    Gui.PlaySound(Gui.ESounds.eClick);
                    // Backspace sets back but not phaseSet, so ProcessTarget keeps returning
                    // false.
                    back=true;
                } 
            }
        }

        /// <summary>
        /// Returns true once per completed choice and clears the flag, so a single poll consumes
        /// each choice.
        /// </summary>
        private bool standardProcess()
        {
            if (phaseSet)
            {
                phaseSet=false;
                return true;
            }
            return false;
        }
        public override bool ProcessMove(Mech mech, float time)
        {
            return standardProcess();
        }
        public override void InitMove()
        {
            movePhase=true;
            Camera.MainCamera.CaptureAction=false;

            MechGui.instance.WeaponStage=false;
            MechGui.instance.MovementStage=true;
            World.CachedIntersectValid=true;

            // Applies the UI move mode to the selected mech before selection is limited to the
            // world and shooting targets.
            Mech mech=(Mech)Objects.instance.GetSelectedMech();
            mech.setMoveModeFromUI();

            Objects.instance.SelectionType.Clear();
            Objects.instance.SelectionType.Add(Object.EType.eWorld);
            Objects.instance.SelectionType.Add(Object.EType.eShootingTarget);
        }
        public override void DeinitMove()
        {
            movePhase=false;
            MechGui.instance.MovementStage=false;
            World.CachedIntersectValid=false;
            Objects.instance.SelectionType.Clear();
            Map.TheWorld.ClearHighlight();
        }
        
        public override bool ProcessTarget(Mech mech)
        {
            return standardProcess();
        }
        public override void InitAttack()
        {
            attackPhase=true;
            MechGui.instance.WeaponStage=true;
            MechGui.instance.MovementStage=false;
            Objects.instance.SelectionType.Clear();
            Objects.instance.SelectionType.Add(Object.EType.eShootingTarget);
        }
        public override void DeinitAttack()
        {
            attackPhase=false;
            MechGui.instance.WeaponStage=false;
            MechGui.instance.MovementStage=false;
            Objects.instance.SelectionType.Clear();
        }



        private void setDestination(Vector3 Position)
        {
            if (movePhase)
            {
                Gui.PlaySound(Gui.ESounds.eEnter);
                
                Mech mech=(Mech)Objects.instance.GetSelectedMech();
                // Stores the path length as this phase's movement before the destination is
                // accepted.
                mech.AI.MovedThisPhase=mech.LastPathLength();

                destination=Position;
                phaseSet=true;
            }
        }
        
        public override void SetDestination(Vector3 Position, float Angle)
        {
            // A click on an invalid map selection is ignored and leaves the angle unchanged.
            if (MapSelection.instance.Valid)
            {
                destinationAngle=Angle;
                setDestination(Position);
            }
        }


        public override void SetObject(Object obj)
        {
            if (attackPhase)
            {
                Object mech=Objects.instance.GetSelectedMech();
                // A target is accepted only when at least one weapon is activated; otherwise the
                // click is ignored and the phase keeps waiting.
                if (mech.HasAnyWeaponsActivated())
                {
                    Gui.PlaySound(Gui.ESounds.eEnter);
                    mech.ActivateWeaponsFromList();
                    mech.AI.Target=obj;
                    target=obj;

                    phaseSet=true;
                }
            }
        }

        public override bool StandingUp(Mech mech)
        {
            // The mech counts as standing up only when it is fallen and the stand-up control is
            // active.
            if (mech.AI.Fallen && mech.standupCallback.active)
                return true;
            return false;
        }
        public override bool Jumping(Mech mech)
        {
            if (mech.jumpCallback.active)
                return true;
            return false;
        }
        public override bool isRunning(Mech mech)
        {
            if (mech.runCallback.active)
                return true;
            return false;
        }

        public override string ChooseDestinationDescription
        {
            get 
            { 
                return "choose destination. press space to skip.";
            }
        }

        public override string ChooseTargetDescription
        {
            get 
            { 
                return "choose weapons and target. press space to skip, or backspace.";
            }
        }


    }
}
