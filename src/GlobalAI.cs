/*
 * Holds the computer opponents' decision logic as one shared instance. Process is called
 * repeatedly and now and then picks a player-side mech. That mech must lie within weapon range of
 * every living, standing mech on the other side, and its id is published as GlobalTarget until
 * EndOfPhase or the next pick clears it. chooseBestTargetAndWeapons scores each living enemy and
 * leaves either the mech's active weapons or its death-from-above flag set for the winner.
 * chooseBestCell ranks candidate cells through insert and insertInto, which keep a list ordered
 * best first, and chooseMoveMode then decides between jumping and running for the chosen
 * destination.
 */
using System;
using Microsoft.DirectX;
using System.Collections;

namespace EvreRa
{
    public class GlobalAI
    {
        /// <summary>
        /// If Init has not run first, nextEvent is zero and the first Process call picks a target
        /// at once.
        /// </summary>
        public static GlobalAI instance = new GlobalAI();
        /// <summary>
        /// These are weights for cell scoring in insertInto, and each starts at zero, so its term
        /// adds nothing until the field is assigned. targetBlockedHexCost scales the LOS cost to
        /// the target, enemyBlockingHexCost the count of blocked lines, and destinationIsTreeCost
        /// the cell's own LOSCost.
        /// </summary>
        public int targetBlockedHexCost=0;
        public int enemyBlockingHexCost=0;
        public int nextToFallenEnemyCost=0;
        public int destinationIsTreeCost=0;
        /// <summary>
        /// The water terms apply only when HasGoodWater is true for the mech. Heat adds at most one
        /// of warm, hot or very hot, and engine damage adds at most one of the two engine costs.
        /// The cold water cost is added when either check found no bigger penalty.
        /// </summary>
        public int warmWaterHexCost=0, hotWaterHexCost=0, veryHotWaterHexCost=0, damagedEngineWaterHexCost=0;
        public int veryDamagedEngineWaterHexCost=0, coldWaterHexCost=0, coldWaterUnhealthyPilotHexCost=0;

        public float damageMultiplierCost=0;
        public float deathCost=0;

        /// <summary>
        /// Counts Process calls since the last Init; a new global target is picked when it reaches
        /// nextEvent.
        /// </summary>
        int timer=0;
        int nextEvent;
        public void Init()
        {
            timer=0;
            // Sets the delay in Process calls; for example, a draw of 0.37 gives 2 + (int)3.7 = 5.
            nextEvent=2+(int)(Rand.Float("globalai1")*10);
            globalTarget=-1;
        }

        /// <summary>
        /// A value of -1 means there is no global target, and both Init and EndOfPhase reset it to
        /// that.
        /// </summary>
        private int globalTarget=-1;
        public int GlobalTarget { get {return globalTarget;} }
        public void EndOfPhase()
        {
            globalTarget=-1;
        }
        public void Process()
        {
            timer++;
            if (timer>=nextEvent)
            {
                // Init restarts the countdown and clears the old target before any early return,
                // so a skipped pick leaves GlobalTarget at -1.
                Init();

                ArrayList playerTargets=new ArrayList(12);
                ArrayList aiTargets=new ArrayList(12);
                foreach(Object obj in Mech.Mechs)
                {
                    // Dead mechs are left out on both sides, but fallen mechs are left out only on
                    // the AI side, so they neither pick nor filter targets.
                    if (!obj.Dead)
                    {
                        if (obj.Clan==Scenario.instance.HomeClan)
                            playerTargets.Add(obj);
                        else if (!obj.AI.Fallen)
                            aiTargets.Add(obj);
                    }
                }
                // A pick needs at least two living player mechs and two standing AI mechs;
                // otherwise GlobalTarget stays -1 until the next event.
                if (aiTargets.Count<=1 || playerTargets.Count<=1)
                    return;

                // A player target survives only if it lies between the minimum and maximum range
                // of every AI mech, so more AI mechs can only shrink the list.
                foreach(Object obj in aiTargets)
                {
                    for(int i=0; i<playerTargets.Count; i++)
                    {
                        Object target=(Object)playerTargets[i];
                        Vector3 distance=target.Position; distance-=obj.Position;
                        float len=distance.Length();
                        float maxrange=obj.GetMaxRange();
                        float minrange=obj.GetAverageMinRange();
                        if (maxrange<len || minrange>len)
                        {
                            // Stepping i back after RemoveAt re-reads the slot that the next
                            // element shifted into.
                            playerTargets.RemoveAt(i);
                            i--;
                        }
                    }
                }
                if (playerTargets.Count>0)
                {
                    // find a suitable object to shoot
                    float which=Rand.Float("globalai2");
                    // Scales the draw to an index, and Math.Min keeps a draw of exactly 1.0 in
                    // range; with 3 targets, 0.5 gives index 1.
                    int index = Math.Min(playerTargets.Count-1,(int)(which*playerTargets.Count));
                    Object obj=(Object)playerTargets[index];
                    globalTarget=obj.ID;
                }
            }
        }
        /// <summary>
        /// Decides whether to jump onto the target instead of firing. Without valid weapons it
        /// always does so when the move is allowed. Otherwise a roll at or above the threshold
        /// chooses it. The threshold is 0.5 plus FallModifier/8, lowered by 0.2 when the target is
        /// down or standing up this phase. With FallModifier 2 the threshold is 0.75, or 0.55
        /// against a fallen target, and a lower threshold makes the jump likelier.
        /// </summary>
        private bool shouldDoDeathFromAbove(Mech mech, Mech target)
        {
            if (!mech.canDoDeathFromAbove(target))
                return false;
            if (!mech.hasAnyValidWeapons())
                return true;
            float threshold=0.5f;
            threshold+=mech.FallModifier/8.0f;
            if (target.AI.Fallen || target.AI.StandingUpThisPhase)
                threshold-=0.2f;
            
            float roll=Rand.Float("shouldDoDeathFromAbove");
            if (roll>=threshold)
                return true;
            return false;
        }

        /// <summary>
        /// Scores every living mech of another, non-null clan and returns the highest, or null when
        /// there is none. Starting at 100, a firing attack gains 10 per active weapon and loses 5
        /// per weapon to-hit point, 10 per target to-hit point and 10 per tree in the way. For
        /// example, 3 weapons with modifier 1 each, target modifier 2 and one tree give
        /// 100+30-15-20-10 = 85. Bonuses follow for threats to an allied scenario target, for the
        /// scenario target itself, damage, heat, the current target and being ahead of the torso.
        /// </summary>
        public Object chooseBestTargetAndWeapons(Mech mech)
        {
            Object chosenObject=null;
            int chosenscore=Int32.MinValue;
            Object attacking=mech.AI.Target;
            Vector3 facing=mech.GetFacing(Mech.EModelIndex.eTorso);
            float awayFromCenterMin=0.5f;
            bool chosenIsDFA=false;


            // iterate through all the enemies
            foreach (Object enemyobj in Mech.Mechs)
            {
                if (!enemyobj.Dead)
                    if (enemyobj.Clan!=null)
                        if (enemyobj.Clan!=mech.Clan)
                        {
                            // The cast requires every entry of Mech.Mechs to be a Mech.
                            Mech enemy=(Mech)enemyobj;
                            // find the distance to the enemy
                            Vector3 destToEnemy=enemyobj.Position;
                            destToEnemy-=mech.Position;
                            float dist=destToEnemy.Length();
                            // Normalizing happens after the length is taken, so dist keeps the
                            // true distance and destToEnemy serves only the facing test.
                            destToEnemy.Normalize();

                            // base score
                            int score=100;

                            bool dfa=false;
                            // if we shoot with all weapons, what do we hit
                            if (shouldDoDeathFromAbove(mech, enemy))
                            {
                                // A death-from-above candidate skips weapon scoring and keeps the
                                // base 100, since no weapons would fire.
                                dfa=true;
                            }
                            else
                            {
                                // ChooseActiveWeapons overwrites mech.ActiveWeapons for this
                                // enemy, so the winner's set has to be chosen again after the
                                // loop.
                                mech.ChooseActiveWeapons(enemyobj);
                                score+=mech.ActiveWeapons.Count*10;
                                foreach(Weapon w in mech.ActiveWeapons)
                                {
                                    score-=w.getWeaponToHitModifier(dist)*5;
                                }
                                score-=((int)enemy.getTargetToHitModifier(dist))*10;
                                score-=mech.getNumberOfTreesToTarget(enemyobj)*10;
                            }

                            // check if the enemy is pointing in the same direction
                            float dot=Vector3.Dot(facing,destToEnemy);

                            // got something
                            Object scenarioTarget=Objects.instance.GetTheTarget();
                            if (scenarioTarget!=null)
                            {
                                // Adds +20 when this enemy has attacked an allied scenario target
                                // other than this mech.
                                if (scenarioTarget!=mech && scenarioTarget.Clan==mech.Clan)
                                {
                                    if (scenarioTarget.AI.WasAttackedBy(enemyobj.ID))
                                        score+=20;
                                }
                            }
                            if (enemy.TheTarget && enemyobj.Clan!=mech.Clan)
                                score+=10;

                            if (enemy.Status<Mech.EStatus.eHealthy)
                                score+=10;

                            // Hotter enemies score higher: heat above 20 gives +10, and heat above
                            // 10 gives +5.
                            if (enemy.Heat>20)
                                score+=10;
                            else if (enemy.Heat>10)
                                score+=5;

                            if (attacking==enemyobj)
                                score+=5;

                            // Enemies ahead of the torso, where the dot of the facing and the unit
                            // direction exceeds 0.5, get +10.
                            if (dot>awayFromCenterMin)
                                score+=10;

                            // The comparison is strict, so on equal scores the enemy met earlier
                            // stays chosen.
                            if (score>chosenscore)
                            {
                                chosenIsDFA=dfa;
                                chosenObject=enemyobj;
                                chosenscore=score;
                            }
                        }
            }
            if (chosenObject!=null)
            {
                // Only the winner sets DFAThisPhase. Otherwise weapons are chosen again, because
                // the last loop pass left them set for whichever enemy came last.
                if (chosenIsDFA)
                {
                    mech.AI.DFAThisPhase=true;
                }
                else
                    mech.ChooseActiveWeapons(chosenObject);
            }
            return chosenObject;
        }

        public GlobalAI()
        {
        }

        /// <summary>
        /// Holds one candidate destination cell; insertInto adjusts Score from 100 and keeps the
        /// list ordered by it.
        /// </summary>
        private class Element
        {
            public Vector3 Cell;
            /// <summary>
            /// Holds the cell converted by Map.convertToHexagons, which the LOS and blocking checks
            /// use; Cell stays in grid coordinates for Map.GetAt.
            /// </summary>
            public Vector3 CellPosition;
            public Vector3 TargetPos;
            public int Score=100;
            public float Distance;
            public float DistFromTarget;
            public int CellType;
        }


        /// <summary>
        /// Scores e against Target, then inserts it so that higher scores come first and, on equal
        /// scores, the shorter Distance comes first. An element equal in both goes after the
        /// existing ones. For example, with scores 110, 100 (Distance 5) and 90, a new 100 with
        /// Distance 3 lands at index 1.
        /// </summary>
        private void insertInto(ArrayList List, Element e, Object Target, Mech mech, float minRange, float maxRange)
        {
            int toHitModifier=mech.getActiveWeaponsToHitModifier(e.DistFromTarget);
            // A modifier of -100 or less is not used; the score instead falls by five per unit of
            // distance from the target.
            if (toHitModifier>-100)
                e.Score-=toHitModifier*5;
            else
                e.Score-=(int)(e.DistFromTarget*5);

            if (Target.AI.Fallen)
                if (e.DistFromTarget<1.45)
                    e.Score+=nextToFallenEnemyCost;

            Map.Element element=Map.GetAt((int)e.Cell.X, (int)e.Cell.Z);
            e.Score+=element.LOSCost*destinationIsTreeCost;
            Object scenarioTarget=Objects.instance.GetTheTarget();
            if (scenarioTarget!=null)
            {
                // The +10 below applies only to mechs that are not the scenario target themselves.
                if (!mech.TheTarget)
                {
                    Vector3 diff=Map.CachedDestination;
                    diff-=e.Cell;

                    Vector3 norm=scenarioTarget.Position;
                    norm-=e.Cell;

                    // A negative dot means that, seen from the cell, the cached destination and the
                    // scenario target lie more than 90 degrees apart.
                    float dot=Vector3.Dot(diff,norm);
                    if (dot<0)
                    {
                        e.Score+=10;
                    }
                }
            }

            if (element.HasGoodWater(mech))
            {
                // add penalty for chance of shutting down
                float totalHeat=mech.Heat+mech.WeaponHeat;
                // addColdWaterCost is set when heat or engine state gives no bigger
                // penalty; either branch can set it.
                bool addColdWaterCost=false;
                // For example, Heat 12 plus WeaponHeat 5 is 17, which adds hotWaterHexCost; six or
                // more engine slots then also set addColdWaterCost.
                if (totalHeat>20)
                    e.Score+=veryHotWaterHexCost;
                else if (totalHeat>15)
                    e.Score+=hotWaterHexCost;
                else if (totalHeat>10)
                    e.Score+=warmWaterHexCost;
                else
                    addColdWaterCost=true;

                // add penalty for chance of taking damage
                int engineSlots=mech.GetSlotsContaining("Engine");
                // Five or fewer engine slots count as damage, and four or fewer as heavy damage.
                if (engineSlots<=4)
                    e.Score+=veryDamagedEngineWaterHexCost;
                else if (engineSlots<=5)
                    e.Score+=damagedEngineWaterHexCost;
                else
                    addColdWaterCost=true;

                // apply generic cost
                if (addColdWaterCost)
                    e.Score+=coldWaterHexCost;

                // healthy pilot bonus
                if (mech.Pilot.Health<=3)
                    e.Score+=coldWaterUnhealthyPilotHexCost;
            }

            // tweaks
            Map.IgnorePosition=true;
            Map.PositionToIgnore=e.Cell;
            int losMod=Map.getLOSCost(e.CellPosition, e.TargetPos);
            Map.IgnorePosition=false;
            if (losMod!=0)
                e.Score+=losMod*targetBlockedHexCost;

            int numBaddies=Objects.instance.GetNumberOfBaddies(mech.Clan);
            // The target itself is not counted among the possible blockers, so a lone enemy skips
            // the NumberOfBlockedLOS check.
            if (Target!=null)   // possibility to shoot us at the end of movement
                numBaddies--;
            if (numBaddies>0)
            {
                int blocker=Map.NumberOfBlockedLOS(e.CellPosition, mech, Target);
                if (blocker!=0)
                    e.Score+=blocker*enemyBlockingHexCost;
            }

            // Scans linearly for the first element this one beats, which keeps the list sorted at
            // every insert.
            int count=0;
            foreach(Element e2 in List)
            {
                if (e.Score>e2.Score || (e.Score==e2.Score && e.Distance<e2.Distance))
                {
                    break;
                }
                count++;
            }
            List.Insert(count,e);
        }


        /// <summary>
        /// Builds an Element for one candidate cell and hands it to insertInto.
        /// </summary>
        private void insert(ArrayList List, Vector3 Cell, Vector3 TargetPos, float Dist, float DistFromTarget, float minRange, float maxRange, Object Target, Mech mech)
        {
            Element e=new Element();
            e.Cell=Cell;
            e.CellPosition=Map.convertToHexagons(Cell);
            e.Distance=Dist;
            e.DistFromTarget=DistFromTarget;
            e.TargetPos=TargetPos;

            e.CellType=Map.GetAt((int)Cell.X, (int)Cell.Z).Type;

            // A zero travel distance is stored as 1, so the current cell ties with one-unit moves
            // instead of winning every equal-score tie.
            if (e.Distance==0.0f)
                e.Distance=1.0f;

            insertInto(List,e,Target,mech,minRange,maxRange);
        }


        /// <summary>
        /// Returns the best-scoring cell of Cells for Obj to move to against Target, or Obj's own
        /// position converted back to a cell when Cells is empty. Obj must be a Mech. Each cell's
        /// range to the target uses its converted position, and its travel cost comes from
        /// Map.estimateDistance with the torso facing.
        /// </summary>
        public Vector3 chooseBestCell(ArrayList Cells, Object Obj, Object Target)
        {
            ArrayList sorted=new ArrayList(Cells.Count);

            Mech mech=(Mech)Obj;
            float range=mech.GetMaxRange();
            float averageMinRange=mech.GetAverageMinRange();

            Vector3 facing=Obj.GetFacing(Mech.EModelIndex.eTorso);
            bool jumping=mech.isJumping();
            Vector3 targetPos=Target.Position;

            Player player=Player.getPlayer(Obj.Clan);
            if (player.Initiative==Player.EInitiative.eFirst) // allow us to position around reserver targets
                targetPos=Map.getReservedMechPosition(Target);

            foreach(Vector3 pos in Cells)
            {
                float distFromTarget=MathUtils.WeaponDistance(Map.convertToHexagons(pos), targetPos);
                float dist=Map.estimateDistance(Obj.Position,pos,facing,!jumping);

                insert(sorted, pos, targetPos, dist, distFromTarget, averageMinRange, range, Target, mech);
            }

            if (sorted.Count>0)
            {
                return ((Element)sorted[0]).Cell;
            }

            return Map.convertFromHexagons(Obj.Position);
        }


        /// <summary>
        /// Sets JumpingThisPhase and RunningThisPhase for a move to dest. A mech with jump points
        /// and no movement points always jumps. Otherwise the jump chance is 0.1 if fallen, 0.98
        /// without line of sight to the target, 0.5 when jumping reaches further, and 0.25 in all
        /// other cases. A mech that does not jump runs when the flat distance exceeds WalkRate
        /// minus the heat modifier. For example, WalkRate 5, modifier 1 and distance 4.5 give
        /// running.
        /// </summary>
        public void chooseMoveMode(Mech mech, Vector3 dest, Object target)
        {
            mech.AI.JumpingThisPhase=false;
            mech.AI.RunningThisPhase=false;

            // first see if we can jump our destination

            Vector3 distancevec=mech.Position;
            distancevec-=dest;
            // Height is dropped, so only horizontal straight-line distance decides running.
            distancevec.Y=0;
            float distance=distancevec.Length();

            float moveRate=mech.getMaxMovePoints();
            float jumpRate=mech.GetJumpingMovePoints();

            if (jumpRate>0)
            {
                if (moveRate==0)// can't run so must jump
                {
                    mech.AI.JumpingThisPhase=true;
                }
                else
                {
                    // Sets Map state for the LOS test, ignoring the target's own position and
                    // marking the mech as the current object. Both settings are reset right after
                    // so other Map calls are unaffected.
                    Map.IgnorePosition=true;
                    Map.PositionToIgnore=target.Position;
                    Map.CurrentObject=mech;
                    // work out a percent chance of jumping
                    float chance=0.25f;
                    if (mech.FallModifier>1)    // fallen
                        chance=0.1f;
                    else if (!Map.LOS(mech.Position,target.Position)) // no line of fire
                        chance=0.98f;
                    else if (jumpRate>moveRate) // is it more attractive to jump
                        chance=0.5f;

                    Map.IgnorePosition=false;
                    Map.CurrentObject=null;

                    if (Rand.Float("ChooseMoveMode1")<chance)
                    {
                        mech.AI.JumpingThisPhase=true;
                    }
                }
            }
            if(false==mech.AI.JumpingThisPhase)
            {
                int mod=(int)Rules.instance.GetMovementModifier(mech.Heat);
                float walk=mech.WalkRate-mod;

                if (distance>walk)
                    mech.AI.RunningThisPhase=true;
            }
        }
    }
}
