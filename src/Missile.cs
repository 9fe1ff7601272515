/*
 * A flying weapon object that links a firer and a target by object ID. Each Process records the
 * last position, lets the base class move the missile, then takes one of two paths. If Hit is set
 * and the target exists, the missile homes in and deals damage on impact. Otherwise it steers
 * until it passes the target, and dies on world contact, beyond twice its maximum distance, or
 * outside the map. Trail, light and dot follow the position. While Log.instance.Active is set, no
 * damage or world-hit events are produced.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa {
    // For any missile type weapon
    public class Missile : Object {

        /// <summary>
        /// Shared per-type data, looked up by name in templates.
        /// </summary>
        public class Template {
            public string name = "";
            public float speed = 1.0f;
            public float width = 1.0f;
            public float length = 0.5f;
            public float damage = 1.0f;
            public Color colour = Color.White;
            public Lighting.Light light = null;
            public Dots.DotTemplate dot = null;
            public string model = "";
            public string texture = "";
            public string hitTable = "";
            public bool trail = false;
            public bool punchDamage = false;
            public bool kickDamage = false;
            public Color trailColour = Color.White;
        }

        public static ArrayList templates = new ArrayList(12);

        /// <summary>
        /// Null until CopyFromTemplate finds a match. Init, Process and several properties
        /// dereference it, so the template must be copied first.
        /// </summary>
        protected Missile.Template missileTemplate = null;
        
        private Dot missileDot = null;
        /// <summary>
        /// firer and target are object IDs resolved through Objects.instance each time they are
        /// needed; -1 means none.
        /// </summary>
        private int firer = -1;
        protected Trail trail = null;
        /// <summary>
        /// -1 means the missile has no light.
        /// </summary>
        private int lightID = -1;

        protected Vector3 startPos = Vector3.Empty;
        protected Vector3 LastPos;
        /// <summary>
        /// offset is the aim point in the target's model space, transformed by the world matrix of
        /// the target's first model.
        /// </summary>
        protected int target = -1;
        protected Vector3 offset = Vector3.Empty;
        /// <summary>
        /// Beyond maxDistance the dot starts flickering out. On the miss path, beyond twice
        /// maxDistance the missile dies.
        /// </summary>
        protected float maxDistance;
        protected float distanceTravelled = 0.0f;

        protected bool miss = false;
        protected bool hit = false;

        /// <summary>
        /// A trail point is added after each 0.01 s of accumulated time; between points only the
        /// head moves.
        /// </summary>
        float bitTimeout = 0.01f;
        float currentBitTime = 0.0f;

        /// <summary>
        /// Set once steering gives up. Further steering stops, and on the hit path it forces
        /// impact.
        /// </summary>
        protected bool continueStraight = false;

        protected bool zeroDamage = false;

        /// <summary>
        /// 0 means the template's damage is used.
        /// </summary>
        float overriddenDamage = 0.0f;

        public Missile() {
            AddType(EType.eWeapon, true);
        }

        public virtual Missile Clone() {
            return new Missile();
        }

        /// <summary>
        /// Called once the launcher has placed and aimed the missile: notes where the flight
        /// starts and lights its light and dot, if its template has them.
        /// </summary>
        public virtual void Init() {
            startPos = Position;
            Lighting.Light light = missileTemplate.light;
            if (light != null) {
                float[] att = new float[] {light.attenuation.X, light.attenuation.Y, light.attenuation.Z};
                lightID = Lighting.instance.AddLight(Position, light.size, light.time, att, light.color);
            }
            // A dot is added only if the template has one and Dots reports room for it.
            if (missileTemplate.dot != null && Dots.CanAddDot()) {
                missileDot = new Dot();
                missileDot.position = Position;
                missileDot.size = missileTemplate.dot.size;
                missileDot.originalColor = missileTemplate.dot.colour;
                missileDot.life = 1.0f;
                Dots.dots.Add(missileDot);
            }
        }

        public float Speed { get { return missileTemplate.speed; } }
        public bool Miss { get { return miss; } set { miss = value; } }
        public bool Hit { get { return hit; } set { hit = value; } }
        public bool ZeroDamage { set { zeroDamage = value; } }

        public Vector3 Offset { get { return offset; } set { offset = value; } }
        public float MaxDistance { set { maxDistance = value; } }

        public override void DeInitialise() {
            base.DeInitialise();
            // Passes 0.5f to the light and forgets its ID, so Process stops updating it.
            if (lightID >= 0) {
                Lighting.instance.UpdateLight(lightID, 0.5f);
                lightID = -1;
            }
        }

        /// <summary>
        /// Returns the first matching template's damage, or 0 for an unknown name.
        /// </summary>
        public static float Damage(string name) {

            foreach (Template template in templates) {
                if (template.name == name)
                    return template.damage;
            }

            return 0.0f;
        }

        /// <summary>
        /// If no template matches, missileTemplate is left unchanged, possibly null.
        /// </summary>
        public void CopyFromTemplate(string name) {
            foreach (Template template in templates) {
                if (template.name == name) {
                    missileTemplate = template;
                    break;
                }
            }
        }

        void ProcessTrail(RenderInfo Info) {
            if (trail != null) {
                currentBitTime += Info.Time;
                // For example, with 0.004 s frames a point is added every third frame (0.012 ≥
                // 0.01), and each new point resets the trail life to 0.5.
                if (currentBitTime >= bitTimeout) {
                    currentBitTime = 0;
                    trail.Life = 0.5f;
                    trail.AddPoint(Position);
                } else {
                    trail.UpdateHead(Position);
                }
            }
        }

        /// <summary>
        /// Forward is taken from LastPosition to Position. Steering stops when the target is within
        /// 1 unit (squared distance below 1) or behind the missile. Otherwise the velocity points
        /// straight at the aim point at template speed.
        /// </summary>
        void ProcessSteer(RenderInfo Info, Object targ) {
            Object firerObj = Objects.instance.GetObject(firer);
            if (targ != null) {
                Vector3 tPos = getTargetPosition(targ);
                Vector3 forw = Position;
                forw -= LastPosition;
                Vector3 diff = tPos;
                diff -= Position;
                float dist = diff.LengthSq();

                if (dist < 1.0f || Vector3.Dot(forw, diff) < 0.0f) {
                    continueStraight = true;
                    return;
                } else {
                    diff.Normalize();
                    diff *= missileTemplate.speed;
                    Velocity = diff;
                }
            }
        }

        void ProcessMiss(RenderInfo Info, Object targ) {
            Path p = new Path();
            p.Owner = this;

            // Missing missiles still chase the target until steering gives up, then fly straight.
            if (targ != null && !continueStraight)
                ProcessSteer(Info, targ);

            Object firerObj = Objects.instance.GetObject(firer);
            // The world test is skipped while the missile is within about 1.41 units of its firer
            // horizontally (squared distance below 2).
            if (firerObj != null) {
                Vector3 diff = firerObj.Position;
                diff -= Position;
                diff.Y = 0.0f;
                if (diff.LengthSq() < 2.0f)
                    return;
            }

            Vector3 normal = Vector3.Empty;
            // Line of sight along this frame's segment; if an object of type eWorld blocks it, the
            // missile hits the world.
            if (!Log.instance.Active && !p.LOS(LastPos, Position, ref normal, false) && p.HitObject != null && p.HitObject.HasType(EType.eWorld))
                HitWorld();
        }

        Vector3 getTargetPosition(Object targ) {

            // The first model of the target is used; a target with no models throws here.
            Model model = (Model)targ.ModelList[0];
            Matrix m = model.World;
            return Vector3.TransformCoordinate(offset, m);
        }

        float getDamage() {
            float damage = missileTemplate.damage;

            if (overriddenDamage != 0.0f)
                damage = overriddenDamage;

            return damage;
        }

        void ProcessHit(RenderInfo Info, Object targ) {
            if (targ != null) {
                ProcessSteer(Info, targ);

                Vector3 tPos = getTargetPosition(targ);

                Vector3 sForw = startPos;
                sForw -= tPos;
                sForw.Y = 0.0f;
                sForw.Normalize();

                Vector3 forw = Position;
                forw -= tPos;
                forw.Y = 0.0f;
                forw.Normalize();

                Vector3 diff = tPos;
                diff -= Position;
                float dist = diff.Length();

                float sameSideDot = Vector3.Dot(sForw, forw);

                // Impact happens within 0.2 units, once the missile has crossed to the far side of
                // the target, or after steering gives up. For example, starting at (-10,0,0) with
                // the target at the origin, being at (0.5,0,0) flips the horizontal dot to -1 and
                // triggers impact.
                if (dist < 0.2f || sameSideDot < 0.0f || continueStraight) {
                    float damage = getDamage();

                    if (!Log.instance.Active) {
                        diff = targ.Position;
                        diff -= startPos;
                        diff.Normalize();

                        Vector3 hitPosition = getTargetPosition(targ);
                        Vector3 targetFacing = targ.GetFacing(Mech.EModelIndex.eTorso);
                        // The absolute dot between the start-to-target direction and the torso
                        // facing is used, with the facing, to choose which side was hit.
                        float dot = Math.Abs(Vector3.Dot(diff, targetFacing));

                        targ.AI.Attacked(Firer);

                        string hitTable = missileTemplate.hitTable;
                        // The hit table is cleared for a fallen target.
                        if (hitTable != "" && targ.AI.Fallen)
                            hitTable = "";

                        DamageInfo di = new DamageInfo();

                        di.direction = diff;
                        di.side = ((Mech)targ).getSide(dot, targetFacing, diff, hitTable);
                        di.actualDamage = damage;

                        Log.Damage damageEvent = null;
                        // zeroDamage suppresses the log event and zeroes actualDamage in the
                        // damage info.
                        if (zeroDamage) {
                            di.actualDamage = 0;
                        } else {
                            damageEvent = new Log.Damage();
                            damageEvent.obj = targ.ID;
                            damageEvent.missileID = ID;
                            damageEvent.firer = firer;
                            damageEvent.amount = damage;
                            damageEvent.position = hitPosition;
                            damageEvent.damageInfo = di;
                            Log.instance.AddItem(damageEvent);
                        }

                        // When ShouldProcess is true, damage is not applied here; a host sends the
                        // logged event over the network instead. Otherwise the target takes the
                        // damage directly.
                        if (Online.instance.ShouldProcess()) {
                            if (damageEvent != null && Online.instance.GameType == Online.EType.eHost)
                                Network.instance.Send(damageEvent.ConvertToNetworkPacket());
                        } else {
                            targ.ApplyDamage(damage, hitPosition, di);
                        }
                    }
                    // The missile dies on impact even while the log is active.
                    killYourself();
                }
            }
        }

        public override void Process(RenderInfo Info) {
            // Calling killYourself again retires a dot that may still be attached.
            if (Dead) {
                killYourself();
                return;
            }
            // The trail is created lazily on the first Process of a missile whose template has
            // one.
            if (missileTemplate.trail) {
                if (trail == null) {
                    trail = new Trail();
                    trail.Colour = missileTemplate.trailColour;
                    trail.Life = 0.5f;
                    trail.Init();
                }
            }

            // LastPos is captured before base.Process moves the missile; the line-of-sight test
            // and the orientation both use this segment.
            LastPos = Position;

            // Distance is estimated from velocity times frame time. For example, speed 20 over
            // 0.05 s adds 1.
            Vector3 vel = Velocity * Info.Time;
            distanceTravelled += vel.Length();

            base.Process(Info);

            float dotLife = 1.0f;
            Object targ = Objects.instance.GetObject(target);
            // The hit path needs both the Hit flag and a target that still exists; otherwise the
            // miss path runs.
            if (targ != null && Hit)
                ProcessHit(Info, targ);
            else {
                ProcessMiss(Info, targ);
                if (!Dead) {
                    // HitWorld runs at or below ground level; its own killYourself call is
                    // harmless, since the dot is already gone.
                    if (distanceTravelled > maxDistance * 2.0f ||
                        !Map.Check3dBounds(Position, Velocity)) {
                        killYourself();
                        if (Position.Y <= 0)
                            HitWorld();
                    }
                }
            }
            if (ModelList.Count > 0) {
                Vector3 forw = Position;
                forw -= LastPos;
                // The look-at from the last to the current position, with its translation zeroed
                // and then inverted, leaves a rotation that turns the model along the flight
                // direction.
                Matrix m = Matrix.LookAtLH(LastPos, Position, new Vector3(0, 1, 0));

                m.M41 = 0;
                m.M42 = 0;
                m.M43 = 0;
                m.Invert();
                ((Model)ModelList[0]).m_bPostWorld = true;
                ((Model)ModelList[0]).PostWorld = m;
            }

            ProcessTrail(Info);

            if (lightID >= 0)
                Lighting.instance.UpdateLight(lightID, Position);

            if (missileDot != null) {
                missileDot.position = Position;
                missileDot.life = dotLife;
                if (distanceTravelled > maxDistance) {
                    // Overshoot is the fraction past maxDistance. For example, 150 travelled
                    // against 100 gives 0.5, compared with FluffFloat each frame, so the dot
                    // vanishes more often the further the missile goes.
                    float overshoot = (distanceTravelled - maxDistance) / maxDistance;
                    if (Rand.FluffFloat() < overshoot) {
                        missileDot.size = 0.0f;
                    } else {
                        missileDot.size = missileTemplate.dot.size;
                    }
                }
            }
        }

        /// <summary>
        /// The dot gets life 0 at the final position, and the reference is dropped so later frames
        /// leave it alone.
        /// </summary>
        public void killYourself() {
            if (missileDot != null) {
                missileDot.position = Position;
                missileDot.life = 0.0f;
                missileDot = null;
            }
            Dead = true;
        }

        void HitWorld() {
            if (!Log.instance.Active) {
                float damage = missileTemplate.damage;
                if (zeroDamage)
                    damage = 0;
                Log.DeadMissile dm = new Log.DeadMissile();
                dm.obj = ID;
                dm.position = position;
                dm.amount = damage;
                // Punch and kick hits are logged without explosion effects.
                dm.doFX = !missileTemplate.punchDamage && !missileTemplate.kickDamage;
                Log.instance.AddItem(dm);
                if (dm.doFX)
                    GlobalExplosion.instance.MissileHitWorld(position, damage);
            }

            killYourself();
        }

        public int Firer {
            set { firer = value; }
            get { return firer; }
        }

        public int Target {
            set { target = value; }
            get { return target; }
        }

        public Vector3 LastPosition {
            get { return LastPos; }
            set { LastPos = value; }
        }

        public float OverriddenDamage {
            set { overriddenDamage = value; }
        }
        public bool PunchDamage {
            get { return missileTemplate.punchDamage; }
        }

        public bool KickDamage {
            get { return missileTemplate.kickDamage; }
        }

        /// <summary>
        /// The missile collides with everything except its firer.
        /// </summary>
        public override bool CollisionCallback(Object Other) {
            if (Other != Objects.instance.GetObject(Firer))
                return true;
            return false;
        }
    }
}
