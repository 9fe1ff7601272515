/*
 * Game objects keep a position, a velocity, a list of models, a list of weapons and an optional
 * AI, and Process advances all of them each frame. Type membership is stored as bit flags, so one
 * object can carry several EType values at once. Weapons move from the full weapons list into
 * activeWeapons, either from the player's Selected flags or from ChooseActiveWeapons. The later
 * rand, hit and activation calls walk only activeWeapons. Several weapon methods cast this to
 * Mech, and rendering draws the models, a selection circle and enemy blips, while the ray tests
 * pick models; GameObject adds hit effects and damage sounds.
 */
using System;
using System.Collections;
using System.Drawing;

using Direct3D = Microsoft.DirectX.Direct3D;
using DirectSound = Microsoft.DirectX.DirectSound;
using Microsoft.DirectX;

namespace EvreRa
{
    /// <summary>
    /// Base class for all game objects (also can activate weapons)
    /// </summary>
    public class Object
    {
        protected Vector3 position = Vector3.Empty;
        protected Vector3 velocity = Vector3.Empty;
        protected ArrayList weapons = new ArrayList( 16 );                        // All weapons
        protected ArrayList activeWeapons = new ArrayList( 16 );                  // Weapons currently activated
        protected ArrayList models = new ArrayList( 2 );
        /// <summary>
        /// Damage sounds that dodamageSound picks by index: 0 for small hits, 1 above 5 and 2 above
        /// 9. DeInitialise stops and disposes them.
        /// </summary>
        protected Sound[] explosions = null;
        protected AI Ai = null;
        private Clan clan = null;
        /// <summary>
        /// Set by CalculateRangeType and read by getActiveWeaponsToHitModifier. It starts as short.
        /// </summary>
        private ERangeType rangeType = ERangeType.eShort;
        private int id = -1;
        /// <summary>
        /// Bit set indexed by EType values through AddType and HasType. The starting value is 0, so
        /// no bit is set, not even the one for eNone.
        /// </summary>
        private int type = (int)EType.eNone;
        /// <summary>
        /// Shared counter. Each constructed object takes the current value as its id, so ids run 0,
        /// 1, 2 in creation order until CopyFrom overwrites one.
        /// </summary>
        internal static int NextId = 0;
        /// <summary>
        /// Negative means no index. When it is 0 or more and RenderSelectedIndexes is set,
        /// RenderTransparent colours the selection circle from RenderUtils by this index.
        /// </summary>
        private int selectedIndex = -1;
        private bool dead = false;
        private bool collides = false;
        public static bool RenderSelectedIndexes = false;
        public Vector3 debug = Vector3.Empty;

        /// <summary>
        /// The values double as indexes into the two-slot totals array in CalculateRangeType, so
        /// eShort must stay 0 and eLong must stay 1.
        /// </summary>
        public enum ERangeType
        {
            eShort,
            eLong
        };

        /// <summary>
        /// Each value is used as a bit position, so eMech (2) maps to bit value 4. Because the
        /// field is an int, the values must stay below 32.
        /// </summary>
        public enum EType
        {
            eNone,                  // No type
            eWorld,                 // World
            eMech,                  // Mech
            eWeapon,                // Free standing weapon
            eShootingTarget,        // Targets used at shooting range
            eMechPlaceholder,       // Place holder (used as a mech holder until it's activated)
            eShip,                  // Transport ship
            eShootable,             // Can be shot at
            eMax
        };

        /// <summary>
        /// Filled by the ray Intersects overloads on a hit. A fresh instance keeps Model at -1 and
        /// HitPos at zero when nothing was hit.
        /// </summary>
        public class IntersectInfo
        {
            public Vector3 HitPos = Vector3.Empty;
            public int Model = -1;
            public string Mesh = "";
        };

        /// <summary>
        /// Passed through ApplyDamage, but neither the base version nor the GameObject version here
        /// reads it.
        /// </summary>
        public class DamageInfo
        {
            public Vector3 direction;
            public float actualDamage;
            public string side = "";
        };

        /// <summary>
        /// Pairs a weapon with its to-hit score so ChooseActiveWeapons can keep its candidates
        /// sorted by score.
        /// </summary>
        private class OrderedWeapon
        {
            public Weapon weapon;
            public float score;
        };

        public Object()
        {
            // The post-increment gives this object the current counter value and advances the
            // counter for the next object.
            id = NextId++;
        }

        /// <summary>
        /// ID property
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        public float MaterialMod
        {
            get
            {
                // The getter reads only the first model, so at least one model must exist; the
                // setter writes every model.
                Model model = (Model)ModelList[ 0 ];
                return model.materialMod;
            }
            set
            {
                foreach ( Model model in ModelList )
                {
                    model.materialMod = value;
                }
            }
        }

        /// <summary>
        /// Add a type to the flags
        /// </summary>
        public void AddType( EType t, bool add )
        {
            if ( add == true )
            {
                // Sets bit number t; for example, eShip (6) ORs in 64.
                type |= ( 1 << (int)t );
            }
            else
            {
                // Clears only bit t and leaves the other type bits as they were.
                type &= ~( 1 << (int)t );
            }
        }

        /// <summary>
        /// Check if an object has a type
        /// </summary>
        public bool HasType( EType t )
        {
            return ( type & ( 1 << (int)t ) ) != 0;
        }

        public virtual float WalkRate
        {
            get { return 0;  }
        }

        public virtual float RunRate
        {
            get { return 0; }
        }

        public ArrayList ModelList
        {
            get { return models; }
            set { models = value; }
        }

        public virtual bool CollisionCallback( Object Other )
        {
            return false;
        }

        public Clan Clan
        {
            get { return clan; }
            set { clan = value; }
        }

        /// <summary>
        /// Remove this object from the 3d scene
        /// </summary>
        public bool Dead
        {
            get { return dead; }
            set { dead = value; }
        }

        public bool Collides
        {
            get { return collides; }
            set { collides = value; }
        }

        /// <summary>
        /// Position property, read/write
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Velocity property, read/write
        /// </summary>
        public Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// Get this object's random target centre position
        /// </summary>
        public Vector3 GetUnTransformedTargetPosition()
        {
            // Uses the model at the Mech torso index, so the object needs at least that many
            // models. The bounds centre is in mesh space, with no rotation applied.
            Model model = (Model)ModelList[ (int)Mech.EModelIndex.eTorso ]; // upper torso
            Bounds bounds = Meshes.GetBounds( model.meshName );
            return bounds.CentrePos();
        }

        /// <summary>
        /// Get this object's random target centre position
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            // Adds only the object's position to the mesh-space centre; model rotation and scale
            // are not applied.
            return Position + GetUnTransformedTargetPosition();
        }

        /// <summary>
        /// Get this object's random target position
        /// </summary>
        public Vector3 GetRandomTargetPosition( Vector3 randOffset )
        {
            Model model = (Model)ModelList[ (int)Mech.EModelIndex.eTorso ]; // upper torso
            Bounds bounds = Meshes.GetBounds( model.meshName );
            // The world matrix is passed but RandomInternalPos does not use it, so, like the
            // centre position, the result is in mesh space.
            return bounds.RandomInternalPos( model.World, randOffset );
        }

        /// <summary>
        /// Set orientation
        /// </summary>
        public void SetOrient( float Angle, Mech.EModelIndex index )
        {
            // A null slot leaves everything unchanged, but an index past the end of the list still
            // throws.
            Model model = (Model)models[ (int)index ];
            if ( model != null )
            {
                // Only the Y pre-rotation changes, and m_bPreRotate is raised alongside it.
                model.m_PreRotation.Y = Angle;
                model.m_bPreRotate = true;
            }
        }

        /// <summary>
        /// Get the facing direction of this actor
        /// </summary>
        public Vector3 GetFacing( Mech.EModelIndex index )
        {
            return GetFacing( (int)index );
        }

        /// <summary>
        /// Get the direction direction (foward) of this actor
        /// </summary>
        public Vector3 GetFacing( int modelIndex )
        {
            Model model = (Model)models[ modelIndex ];
            // Rotating +Z about Y by the model's yaw gives the forward vector: yaw 0 gives (0,0,1)
            // and yaw π/2 gives (1,0,0).
            Matrix work = Matrix.RotationY( model.m_PreRotation.Y );
            return Vector3.TransformCoordinate( new Vector3( 0, 0, 1 ), work );
        }


        public Vector3 GetRight( int modelIndex )
        {
            Model model = (Model)models[modelIndex];
            Matrix work = Matrix.RotationY( model.m_PreRotation.Y );
            // Applies the same yaw to +X: yaw 0 gives (1,0,0) and yaw π/2 gives (0,0,-1), so the
            // result stays at right angles to GetFacing.
            return Vector3.TransformCoordinate( new Vector3( 1, 0, 0 ), work );
        }

        /// <summary>
        /// Get the orientation
        /// </summary>
        public float GetOrient( Mech.EModelIndex index )
        {
            return GetOrient( (int)index );
        }

        /// <summary>
        /// Get the orientation, by integer index
        /// </summary>
        public float GetOrient( int modelIndex )
        {
            // A null slot gives 0 instead of throwing.
            Model model = (Model)models[ modelIndex ];
            if ( model != null )
            {
                return model.m_PreRotation.Y;
            }
            return 0;
        }

        /// <summary>
        /// Set the highlighted state
        /// </summary>
        public virtual void SetHighlighted( bool Highlight, bool solid )
        {
            foreach ( Model model in models )
            {
                // Patch up the model structure
                model.m_bHighlighted = Highlight;
                // Every model first gets index 0 and then 6 when solid is true, so a later call
                // with solid false resets it.
                model.highlightIndex = 0;

                if ( solid == true )
                {
                    model.highlightIndex = 6;
                }
            }
        }

        /// <summary>
        /// Set selected state
        /// </summary>
        public virtual void SetSelected( bool Select )
        {
            foreach ( Model model in models )
            {
                model.m_bSelected = Select;
            }
        }

        public virtual bool IsSelected()
        {
            foreach ( Model model in models )
            {
                // Only the first model's flag is read; an empty model list gives false.
                return model.m_bSelected;
            }
            return false;
        }

        /// <summary>
        /// AI Accessor
        /// </summary>
        public AI AI
        {
            get { return Ai; }
        }

        /// <summary>
        /// Create meshes and shader
        /// </summary>
        public virtual void Initialise()
        {
        }

        /// <summary>
        /// Apply damage
        /// </summary>
        public virtual void ApplyDamage( float amount, Vector3 position, DamageInfo damageInfo )
        {
            // Base damage only spawns a particle burst at the hit point, sized from amount times
            // 0.2; no health changes here.
            Dots.Explosion( position, 4, 0.01f, 0.3f, 1, 1, amount * 0.2f, MathUtils.Gravity, Color.White );
        }

        /// <summary>
        /// Destroy meshes and shader
        /// </summary>
        public virtual void DeInitialise()
        {
            // A null array and null entries are skipped. Each sound that is present is stopped
            // before it is disposed.
            if ( explosions != null )
            {
                foreach ( Sound explosion in explosions )
                {
                    if ( explosion != null )
                    {
                        explosion.Stop();
                        explosion.Dispose();
                    }
                }
            }
            foreach ( Weapon weapon in weapons )
            {
                weapon.DeInit();
            }
        }

        /// <summary>
        /// Process effects
        /// </summary>
        public virtual void Process( RenderInfo Info )
        {
            // Update velocity
            position += Velocity * Info.Time;

            // Process AI
            StateInfo State = new StateInfo();
            // The state is built after the position update, so the AI sees this frame's position.
            State.Obj = this;
            State.Time = Info.Time;
            if ( Ai != null )
            {
                Ai.Process( State );
            }

            // Models are walked in list order, and a linked model copies its parent's fields as
            // they stand at that moment. A parent must therefore come before its children to pass
            // on this frame's values.
            foreach ( Model model in models )
            {
                // Transform the position by the parent's values
                if ( model.linked >= 0 )
                {
                    // linked holds the parent's index in this same list; roots take the object's
                    // position instead.
                    Model parent = (Model)models[ model.linked ];

                    // Link root to parent
                    model.position = parent.position;

                    model.offset = parent.offset;
                    model.m_bOffset = parent.m_bOffset;
                    model.m_PreRotation = parent.m_PreRotation;
                    model.m_bPreRotate = parent.m_bPreRotate;
                }
                else
                {
                    // Link root to base object
                    model.position = position;
                }

                // Process model
                ModelProcess Process = new ModelProcess();
                // A fresh ModelProcess for each model carries the device and the frame time into
                // Model.Process.
                Process.Device = Info.device;
                Process.Time = Info.Time;
                model.Process( Process );
            }
        }

        public int getNumberOfTreesToPosition( Vector3 pos )
        {
            int result = 0;

            // Map's ignore flag and ignore position are shared static state. They are set around
            // the getLOSCost call so it is told to ignore this object's own position, and cleared
            // afterwards.
            Map.IgnorePosition = true;
            Map.PositionToIgnore = Position;
            result = Map.getLOSCost( Position, pos );
            Map.IgnorePosition = false;

            return result;
        }

        public int getNumberOfTreesToTarget( Object target )
        {
            return getNumberOfTreesToPosition( target.Position );
        }

        public ArrayList Weapons
        {
            get { return weapons; }
        }

        public ArrayList ActiveWeapons
        {
            get { return activeWeapons; }
        }

        /// <summary>
        /// Checks the Selected flags on all weapons, not activeWeapons, and stops at the first
        /// selected one.
        /// </summary>
        public bool HasAnyWeaponsActivated()
        {
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.Selected == true )
                {
                    return true;
                }
            }
            return false;
        }

        public void ActivateWeaponsFromList()
        {
            // Rebuilds the list from scratch. A selected weapon is kept only if it has ammo and is
            // intact for this mech.
            activeWeapons.Clear();
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.Selected == true )
                {
                    // The cast needs this object to be a Mech.
                    Mech mech = (Mech)this;
                    if ( weapon.HasAmmo( mech ) && weapon.Intact( mech ) )
                    {
                        activeWeapons.Add( weapon );
                    }
                }
            }
        }

        public int getActiveWeaponsToHitModifier(float distance)
        {
            // Gives -100 when no weapons are active; otherwise each active weapon adds to the
            // total.
            if (activeWeapons.Count == 0)
            {
                return -100;
            }

            int result = 0;

            foreach (Weapon weapon in activeWeapons)
            {
                int tohitMod = weapon.getWeaponToHitModifier(distance);
                // Short-range objects take each weapon's modifier minus 2. Long-range objects take
                // a flat -2 when the distance falls in (ShortRange, LongRange], and modifier minus
                // 2 otherwise. For example, a long-range object with ShortRange 3, LongRange 9 and
                // distance 6 adds -2 whatever the modifier is.
                if (rangeType == ERangeType.eShort) 
                {
                    result += tohitMod - 2;
                }
                else if ( distance > weapon.ShortRange && distance <= weapon.LongRange) 
                {
                    result += -2;
                }
                else
                {
                    result += tohitMod - 2;
                }
            }

            return result;
        }

        public bool ChooseActiveWeapons( Object target )
        {
            Mech thisMech = (Mech)this;
            // Rebuilds activeWeapons from every usable non-melee weapon and ignores the Selected
            // flags.
            activeWeapons.Clear();

            ArrayList orderedWeapons = new ArrayList( 12 );
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.validForUse( thisMech ) && weapon.Melee <= 0 )
                {
                    OrderedWeapon newOne = new OrderedWeapon();
                    newOne.weapon = weapon;
                    newOne.score = weapon.getToHitValue( thisMech, (Mech)target );
                    // Scores above 12 are dropped, and the rest are insertion-sorted in ascending
                    // order.
                    if ( newOne.score <= 12 )
                    {
                        int index = 0;
                        foreach ( OrderedWeapon oldOne in orderedWeapons )
                        {
                            // The loop breaks only on a strictly greater score, so ties land after
                            // existing equal scores: with [5, 8], a new 8 goes to index 2.
                            if ( oldOne.score > newOne.score )
                            {
                                break;
                            }
                            index++;
                        }
                        orderedWeapons.Insert( index, newOne );
                    }
                }
            }

            // WeaponHeat is reset and then rebuilt from the weapons chosen below.
            thisMech.WeaponHeat = 0;

            {
                // The budget starts from the current heat plus EstimateHeat(false). Lower scores
                // are tried first, and each accepted weapon raises the projection for the next
                // one.
                float projectedHeat = thisMech.Heat;
                projectedHeat += thisMech.EstimateHeat( false );
                foreach ( OrderedWeapon bestWeapon in orderedWeapons )
                {
                    // The test is strictly below MaxPossibleHeat, so reaching the limit exactly
                    // does not fire.
                    bool fire = ( projectedHeat + bestWeapon.weapon.Heat ) < thisMech.MaxPossibleHeat;
                    // A shot scoring 4 or less may still fire with up to 10 heat over the limit.
                    // With MaxPossibleHeat 30 and projectedHeat 33, a weapon of heat 5 (38 < 40) fires.
                    if ( fire == false && bestWeapon.score <= 4 )
                    {
                        fire = ( projectedHeat + bestWeapon.weapon.Heat ) < ( thisMech.MaxPossibleHeat + 10 );
                    }

                    if ( fire == true )
                    {
                        activeWeapons.Add( bestWeapon.weapon );
                        projectedHeat += bestWeapon.weapon.Heat;
                        thisMech.WeaponHeat += bestWeapon.weapon.Heat;
                    }
                }

                // True when at least one weapon was chosen.
                return activeWeapons.Count > 0;
            }
        }

        /// <summary>
        /// Activate or deactivate all weapons
        /// </summary>
        public virtual void ActivateWeapons( bool Active, int target )
        {
            Object Target = Objects.instance.GetObject( target );
            // Only weapons already in activeWeapons are switched, with this object cast to Mech
            // for each call.
            foreach ( Weapon weapon in activeWeapons )
            {
                weapon.SetActive( Active, (Mech)this );
            }
        }

        /// <summary>
        /// Generate randoms
        /// </summary>
        public virtual void CalculateWeaponRands()
        {
            // Rands and hits, like activation, cover only activeWeapons, so
            // ActivateWeaponsFromList or ChooseActiveWeapons must fill it first.
            foreach ( Weapon weapon in activeWeapons )
            {
                weapon.calculateRands();
            }
        }

        /// <summary>
        /// Calc hits
        /// </summary>
        public virtual void CalculateWeaponHits( Object target )
        {
            foreach ( Weapon weapon in activeWeapons )
            {
                weapon.calculateHitTarget( this, target );
            }
        }

        /// <summary>
        /// Get average min range of activated weapons
        /// </summary>
        public float GetAverageMinRange()
        {
            ArrayList minRanges = new ArrayList( activeWeapons.Count );
            float averageMinRange = 0;
            foreach ( Weapon weapon in activeWeapons )
            {
                // Zero min ranges are skipped, and each distinct value counts once. Min ranges 3,
                // 3, 6 and 0 give (3 + 6) / 2 = 4.5, and no nonzero values give 0.
                if ( weapon.MinRange != 0 )
                {
                    if ( minRanges.Contains( weapon.MinRange ) == false )
                    {
                        minRanges.Add( weapon.MinRange );
                    }
                }
            }
            foreach ( float range in minRanges )
            {
                averageMinRange += range;
            }
            if ( minRanges.Count > 0 )
            {
                averageMinRange /= minRanges.Count;
            }
            return averageMinRange;
        }

        /// <summary>
        /// Get the highest max range
        /// </summary>
        public float GetMaxRange()
        {
            float range = 0;
            // Scans all weapons, including unselected, damaged or empty ones, and gives 0 when
            // there are no weapons.
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.LongRange > range )
                {
                    range = weapon.LongRange;
                }
            }

            return range;
        }

        public float getActiveMaxRange( Mech mech )
        {
            float result = 0;
            foreach ( Weapon weapon in weapons )
            {
                // Unlike GetMaxRange, this counts only selected, intact weapons with ammo, and
                // gives 0 if none qualify.
                if ( weapon.Selected && weapon.Intact( mech ) && weapon.HasAmmo( mech ) && weapon.LongRange > result )
                {
                    result = weapon.LongRange;
                }
            }

            return result;
        }

        public float getActiveMinRange( Mech mech )
        {
            // 9999 marks that no weapon qualified, and it is turned into -1 below.
            float result = 9999;
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.Selected && weapon.Intact( mech ) && weapon.HasAmmo( mech ) && weapon.MinRange < result )
                {
                    result = weapon.MinRange;
                }
            }

            if ( result == 9999 )
            {
                return -1;
            }

            return result;
        }

        /// <summary>
        /// Copy this object from this one
        /// </summary>
        public virtual void CopyFrom( Object other )
        {
            // The model list is shared by reference rather than copied, so model changes show on
            // both objects.
            models = other.models;
            foreach ( Weapon weapon in other.weapons )
            {
                // Each weapon is rebuilt by name and then copies the other weapon's state, so the
                // two objects do not share weapon instances.
                Weapon newWeapon = Weapon.CreateWeapon( weapon.Name );
                newWeapon.CopyFromOther( weapon );
                weapons.Add( newWeapon );
            }

            // Build new weapon lists (so we have the active ones)
            foreach ( Weapon weapon in other.activeWeapons )
            {
                // Finds the active weapon's position in other.weapons by Reference and takes the
                // copy at the same index. This lines up only if weapons here was empty before the
                // loop above appended the copies in the same order.
                for ( int loop = 0; loop < other.weapons.Count; loop++ )
                {
                    if ( weapon == (Weapon)other.weapons[ loop ] && weapon.Reference != ( (Weapon)other.weapons[ loop ] ).Reference )
                    {
                        break;
                    }
                    if ( weapon.Reference == ( (Weapon)other.weapons[ loop ] ).Reference )
                    {
                        activeWeapons.Add( weapons[ loop ] );
                        break;
                    }
                }
            }

            // Copy object state
            Position = other.Position;
            velocity = other.velocity;
            // The id is copied as well, so the copy carries the original's ID instead of the one
            // its constructor assigned.
            id = other.id;
            clan = other.clan;
            rangeType = other.rangeType;
            type = other.type;
            dead = other.dead;
            collides = other.collides;
            selectedIndex = other.selectedIndex;
            AI.CopyFromOther( this, other.AI );
        }

        /// <summary>
        /// Calculate range type (short or long using a lazy algorithm)
        /// </summary>
        public void CalculateRangeType()
        {
            // For each intact weapon with ammo, adds MaxShots times Missile.Damage of its
            // projectile to a short or a long total.
            float[] WeaponRangeTypes = new float[2] { 0, 0 };           // Short, Long
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.Intact( (Mech)this ) && weapon.HasAmmo( (Mech)this ) )
                {
                    // A weapon counts as long when it has any minimum range or a long range of 10
                    // or more.
                    if ( weapon.MinRange > 0 || weapon.LongRange >= 10 )
                    {
                        WeaponRangeTypes[ (int)ERangeType.eLong ] += weapon.MaxShots * Missile.Damage( weapon.Projectile );
                    }
                    else
                    {
                        WeaponRangeTypes[ (int)ERangeType.eShort ] += weapon.MaxShots * Missile.Damage( weapon.Projectile );
                    }
                }
            }
            // Short wins only when its total is strictly greater, so ties, including no usable
            // weapons at all, give eLong. For example, a short weapon firing 2 shots of 5 and a
            // long weapon firing 1 shot of 10 tie at 10, giving eLong.
            if ( WeaponRangeTypes[ (int)ERangeType.eShort ] > WeaponRangeTypes[ (int)ERangeType.eLong ] )
            {
                rangeType = ERangeType.eShort;
            }
            else
            {
                rangeType = ERangeType.eLong;
            }
        }

        private float GetIdealWeaponRange( Weapon weapon )
        {
            // The ideal range for a weapon is simply its ShortRange.
            return weapon.ShortRange;
        }

        /// <summary>
        /// Calculate ideal fight range (summation of weapon ranges)
        /// </summary>
        public virtual float GetIdealRange()
        {
            float idealRange = 0;
            foreach ( Weapon weapon in weapons )
            {
                if ( weapon.validForUse( (Mech)this ) == true )
                {
                    idealRange += GetIdealWeaponRange( weapon );
                }
            }
            // Divides by the count of all weapons, usable or not: ranges 3 and 6 from two usable
            // weapons out of three give 9 / 3 = 3.
            if ( weapons.Count > 0 )
            {
                idealRange /= weapons.Count;
            }

            return idealRange;
        }

        /// <summary>
        /// Process weapon info
        /// </summary>
        public virtual bool ProcessWeapons( WeaponInfo WeapInfo )
        {
            bool result = false;
            foreach ( Weapon Weap in weapons )
            {
                // |= does not short-circuit, so every weapon is processed even after one returns
                // true; the result is true if any did.
                result |= Weap.Process( WeapInfo );
            }

            return result;
        }

        /// <summary>
        /// Render Subclass 
        /// </summary>
        public virtual void Render( ModelProcess Process )
        {
            foreach ( Model model in models )
            {
                model.Render( Process );
            }
        }

        public virtual bool standingInWater() { return false; }

        /// <summary>
        /// Render transparent parts of this
        /// </summary>
        public virtual void RenderTransparent( RenderInfo Info )
        {
            bool selected = false;
            System.Drawing.Color selectedColor = System.Drawing.Color.White;
            // Indexed colouring applies when RenderSelectedIndexes is on and this object has an
            // index. Otherwise the circle shows, in white, if any model is selected.
            if ( RenderSelectedIndexes == true && selectedIndex >= 0 )
            {
                selected = true;
                selectedColor = RenderUtils.instance.GetColor( selectedIndex );
            }
            else
            {
                foreach ( Model model in models )
                {
                    selected |= model.m_bSelected;
                }
            }

            if ( selected == true )
            {
                // render under circle
                Vector3 centrePos = Position;
                float scale = 0.5f;
                // The circle's default yaw is the first model's yaw, which the pointer branch may
                // replace.
                float orient = ( (Model)ModelList[ 0 ] ).m_PreRotation.Y;

                if ( selectedIndex < 0 )
                {
                    // pointer
                    Info.device.Material = RenderUtils.instance.WhiteMaterial;

                    // With a cached intersect, the pointer turns toward that point. It uses the
                    // cached destination angle instead when the point is within 0.1 of this
                    // object, where the direction would be ill-defined.
                    if ( World.CachedIntersectValid == true )
                    {
                        Vector3 diff = World.CachedIntersect;
                        diff -= position;
                        if ( diff.Length() < 0.1f )
                        {        // hack
                            orient = MathUtils.NormaliseAngle( World.CachedDestinationAngle );
                        }
                        else
                        {
                            // Atan2(X, Z) measures yaw from +Z toward +X, which matches the
                            // rotation GetFacing uses.
                            orient = MathUtils.NormaliseAngle( (float)Math.Atan2( diff.X, diff.Z ) );
                        }

                        // interpolate a little, setup from and to
                        Vector2 from = Vector2.Empty;
                        // The previous angle is shifted by 2π when the gap exceeds π, so the lerp
                        // takes the short way round. A previous angle of 3.0 and a target of -3.0
                        // give from = -3.283 and a result of about -3.255.
                        float diffAng = World.previousPointerAngle - orient;
                        if ( diffAng > (float)Math.PI )
                        {
                            from = new Vector2( World.previousPointerAngle - 2 * (float)Math.PI, 0 );
                        }
                        else if ( diffAng < (float)-Math.PI )
                        {
                            from = new Vector2( World.previousPointerAngle + 2 * (float)Math.PI, 0 );
                        }
                        else
                        {
                            from = new Vector2( World.previousPointerAngle, 0 );
                        }
                        Vector2 to = new Vector2( orient, 0 );
                        // Moves 10% of the way each frame. The stored angle may drift outside ±π,
                        // and the wrap test above absorbs that on the next frame.
                        orient = Vector2.Lerp( from, to, 0.1f ).X;
                        World.previousPointerAngle = orient;
                    }
                }
                else
                {
                    // object selected
                    Direct3D.Material material = new Direct3D.Material();
                    // An indexed selection colours the circle with the RenderUtils colour for
                    // selectedIndex.
                    material.Diffuse = selectedColor;
                    material.Ambient = selectedColor;
                    Info.device.Material = material;
                }

                // Draw back circle
                Direct3D.Mesh floorMesh = Meshes.GetMesh( "floor" );
                float actualY = Position.Y;
                // In water, the circle sits at the map height at the object's X/Z instead of the
                // object's own Y, and the selected bias offset then lifts it.
                if ( standingInWater() ) actualY = Map.getHeightAt( centrePos );
                centrePos.Y = actualY + (float)RenderUtils.instance.BiasOffsets[ (int)RenderUtils.ERenderBias.eSelected ];
                // The order is scale, then yaw, then translate: the floor mesh is shrunk to half
                // size in X and Z, turned, and placed at centrePos.
                Info.device.Transform.World = Matrix.Scaling( scale, 1, scale );
                Info.device.Transform.World *= Matrix.RotationY( orient );
                Info.device.Transform.World *= Matrix.Translation( centrePos );
                Textures.SetTexture( "pointer.png", Info.device );
                floorMesh.DrawSubset( 0 );

                // Only display other player if multiplayer or on the same clan
                if ( this.Clan == Scenario.instance.HomeClan || Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer )
                {
                    // Each blip is raised 0.001 above the last one so overlapping blips sit at
                    // distinct heights.
                    float yInc = 0.001f;

                    Textures.SetTexture( "blip2.png", Info.device );
                    // Blips use Position.Y plus the blip bias, not the water height used for the
                    // circle.
                    centrePos.Y = Position.Y + (float)RenderUtils.instance.BiasOffsets[ (int)RenderUtils.ERenderBias.eBlip ];
                    foreach ( Mech mech in Mech.Mechs )
                    {
                        // Draws one blip for each mech of another clan, turned to point from this
                        // object toward that mech.
                        if ( mech.Clan != this.Clan )
                        {
                            Vector3 diff = mech.position;
                            diff -= position;
                            orient = (float)Math.Atan2( diff.X, diff.Z );
                            Info.device.Transform.World = Matrix.Scaling( scale, 1, scale );
                            Info.device.Transform.World *= Matrix.RotationY( orient );
                            Info.device.Transform.World *= Matrix.Translation( centrePos );
                            floorMesh.DrawSubset( 0 );

                            centrePos.Y += yInc;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Test for intersection of a ray
        /// </summary>
        public virtual bool Intersects( Vector3 Pos, Vector3 Dir, ref Object Selected )
        {
            Vector3 calcDir = position;
            calcDir -= Pos;
            calcDir.Normalize();
            // A cheap cone test runs before the mesh tests: the object's centre must lie within
            // about 18 degrees of the ray (cosine 0.95). This angle holds only if Dir has unit
            // length.
            float dot = Vector3.Dot( calcDir, Dir );
            if ( dot < 0.95f )
            {
                return false;
            }

            foreach ( Model model in models )
            {
                float Dist = 1.0f;
                // The first model hit selects this object, and the hit distance is not used.
                if ( Model.Intersects( model, Pos, Dir, ref Dist ) )
                {
                    Selected = this;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Test for intersection of a ray
        /// </summary>
        public virtual bool Intersects( Model model, Vector3 Pos, Vector3 NormDir, float RayLength, ref IntersectInfo Info )
        {
            // Test bounding box
            float Dist = 1.0f;
            // A hit counts only within RayLength. The hit point is Pos plus NormDir times the
            // distance, so Pos (0,0,0), NormDir (0,0,1) and Dist 4 give (0,0,4).
            if ( Model.Intersects( model, Pos, NormDir, ref Dist ) && Dist < RayLength )
            {
                Info.HitPos = NormDir;
                Info.HitPos *= Dist;
                Info.HitPos += Pos;
                // Info must not be null, because its fields are written directly.
                Info.Model = model.meshIndex;
                Info.Mesh = model.meshName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Test for intersection of a ray
        /// </summary>
        public virtual bool Intersects( Vector3 Pos, Vector3 Dir, ref IntersectInfo Info )
        {
            // The length of Dir is the ray length. Dir is a struct copy, so normalising it here
            // does not change the caller's vector.
            float RayLength = Dir.Length();
            Dir.Normalize();

            // Returns on the first model hit in list order, which need not be the nearest hit.
            foreach ( Model model in models )
            {
                if ( Intersects( model, Pos, Dir, RayLength, ref Info ) )
                {
                    return true;
                }
            }
            return false;
        }
    };

    /// <summary>
    /// Extra game stuff
    /// </summary>
    public class GameObject : Object
    {
        public override void ApplyDamage( float amount, Vector3 position, DamageInfo damageInfo  )
        {
            // The hit effect goes to GlobalExplosion instead of the base particle burst, and then
            // a sound plays.
            GlobalExplosion.instance.ObjectHit( position, amount );
            dodamageSound( amount, position );
        }

        protected void dodamageSound( float amount, Vector3 position )
        {
            if ( explosions != null )
            {
                Sound.Info info = new Sound.Info();
                int index = 0;      // Base can be a little quieter
                // Damage above 9 uses sound 2, above 5 uses sound 1, and anything else uses sound
                // 0, so an amount of 7 plays index 1. Heavy hits therefore need three entries in
                // the array.
                if ( amount > 9 )
                {
                    index = 2;
                }
                else if ( amount > 5 )
                {
                    index = 1;
                }
                explosions[ index ].SetPosition( position );
                // The pitch varies per hit as 0.75 plus half of Rand.FluffFloat().
                explosions[ index ].SetPitch( 0.75f + Rand.FluffFloat() * 0.5f );
                explosions[ index ].Play( info );
            }
        }
    };
}
