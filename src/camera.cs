/*
 * Camera that builds the view and projection matrices and passes its listener pose to Audio. Each
 * Process call first eases zoom, then runs one mode in priority order: reinforcement capture,
 * local replay of one object, global orbit around the two farthest-apart mechs, or a timed move
 * toward a follow pose set by SetTarget. The time and timeout fields hold the total and remaining
 * length of the current transition; target moves and the global orbit both use them. Whenever no
 * transition is running and tracking is off, ReCalculateView snaps the camera to the follow pose
 * around the target. Init must run first to build the projection.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Camera.
	/// </summary>
	public class Camera
	{
		public enum EViewType
		{
			eCommand,
			eHeat,
			eReplay,
		}

		/// <summary>
		/// Shared base for the two replay modes; active says whether Process should run that mode.
		/// </summary>
		private class Replay
		{
			public bool		active;
			public virtual void init() { active = false; }
		}

		/// <summary>
		/// Replay that stays near one object. storedLookAt keeps the last computed look point, so
		/// the view holds steady if the object's target goes away.
		/// </summary>
		private class LocalReplay : Replay
		{
			public Object					obj;
			public Microsoft.DirectX.Vector3	storedLookAt;
			public bool						hasTarget;

			public LocalReplay() { init(); }
			public override void init()
			{
				base.init();
				obj = null;
				hasTarget = false;
				storedLookAt = Microsoft.DirectX.Vector3.Empty;
			}
		}

		/// <summary>
		/// Replay that orbits the midpoint between the two mechs farthest apart. angle and height
		/// set the orbit point, and mechDistance sets its radius.
		/// </summary>
		private class GlobalReplay : Replay
		{
			public Microsoft.DirectX.Vector3	mechCentre;
			public Microsoft.DirectX.Vector3 previousCentre;
			public Microsoft.DirectX.Vector3 currentLerpedCentre;
			public float		angle;
			public float		height;
			public float		mechDistance;

			public class ObjPair
			{
				public Object	obj1;
				public Object	obj2;
			}

			public ObjPair	currentPair=null;

			/// <summary>
			/// centreTime is the full length of a centre move, and centreTimeout is the time left
			/// in it.
			/// </summary>
			private float	centreTime = 0;
			private float	centreTimeout = 0;

			public override void init()
			{
				base.init();
				mechCentre = Microsoft.DirectX.Vector3.Empty;
				previousCentre = Microsoft.DirectX.Vector3.Empty;
				currentLerpedCentre = Microsoft.DirectX.Vector3.Empty;
				angle = 0;
				mechDistance = 0;
				currentPair = null;
				centreTimeout = 0;
			}

			public bool isLerping()
			{
				return centreTimeout > 0;
			}

			public void setTimeout( float time )
			{
				centreTime = centreTimeout = time;
			}

			/// <summary>
			/// Each new capture moves the orbit 0.5 radians further round and picks a fresh height
			/// between 2 and 6.
			/// </summary>
			public void initForRepeat()
			{
				angle+= 0.5f;
				height = 2 + Rand.FluffFloat() * 4;
				currentPair = null;
				centreTimeout = 0;
			}

			/// <summary>
			/// While a centre move runs, the centre moves linearly from previousCentre to
			/// mechCentre. With centreTime 2, a 0.5 step leaves 1.5, so lerp is 0.25. Passing 0
			/// reads the current point without advancing the move.
			/// </summary>
			public Microsoft.DirectX.Vector3 getCentre( float time )
			{
				if ( centreTimeout > 0 )
				{
					centreTimeout-= time;
					if ( centreTimeout < 0 )
					{
						centreTimeout = 0;
					}

					float	lerp = 1 - (centreTimeout / centreTime);

					currentLerpedCentre = Microsoft.DirectX.Vector3.Lerp( previousCentre, mechCentre, lerp );
					return currentLerpedCentre;
				}

				return mechCentre;
			}

			/// <summary>
			/// Gives true when there is no pair yet, or when a current member's ID matches neither
			/// new member. The same two mechs in swapped order count as the same pair.
			/// </summary>
			public bool differentPair( ObjPair pair )
			{
				if ( currentPair == null ) return true;
				if ( pair.obj2 == null ) return false;
				if ( pair.obj2 == null ) return false;
				if ( currentPair.obj1 == null ) return false;
				
				if ( currentPair.obj1.ID != pair.obj1.ID && currentPair.obj1.ID != pair.obj2.ID )
				{
					return true;
				}

				if ( currentPair.obj2.ID != pair.obj1.ID && currentPair.obj2.ID != pair.obj2.ID )
				{
					return true;
				}

				return false;
			}
		}

		private	LocalReplay				localReplay = new LocalReplay();
		private	GlobalReplay			globalReplay = new GlobalReplay();

		private Microsoft.DirectX.Matrix	currentView;
		private Microsoft.DirectX.Matrix	currentProjection;

		// where the camera is
		private Microsoft.DirectX.Vector3	position;
		private Microsoft.DirectX.Vector3 originalPosition;
		private Microsoft.DirectX.Vector3	destinationPosition;

		// where the camera is looking
		private Microsoft.DirectX.Vector3	lookAtPosition;
		private Microsoft.DirectX.Vector3	originalLookAtPosition;
		private Microsoft.DirectX.Vector3	destinationLookAtPosition;

		/// <summary>
		/// X is pitch, clamped to -1..0 by SetView. Y is the heading used to orbit the follow
		/// camera and to move the free camera.
		/// </summary>
		private Microsoft.DirectX.Vector3	Angle;

		private Microsoft.DirectX.Vector3		reinforcementPosition;

		// offsets from objects for different camera types
		private Microsoft.DirectX.Vector3		heatOffset;
		private Microsoft.DirectX.Vector3		commandOffset;

		/// <summary>
		/// The command view sits above and behind the unit (offsets are measured from behind it);
		/// the heat view looks at it from one side and in front.
		/// </summary>
		public Camera()
		{
			// Offsets are in the target's own frame. They are rotated by heading in
			// getPositionForFollowCam.
			commandOffset = new Microsoft.DirectX.Vector3( 0, 1.2f, 2.2f );
			heatOffset = new Microsoft.DirectX.Vector3( 1.2f, 0.3f, -1.2f );
		}

		public Microsoft.DirectX.Vector3 Position
		{
			get { return position; }
		}

		/// <summary>
		/// Offset for the current target, filled by getPositionOffset in SetTarget.
		/// </summary>
		private	Microsoft.DirectX.Vector3		camOffset;

		// vertical zoom level of the camera, Smoothed to the DEST level
		private float						camZoom;

		/// <summary>
		/// Zoom target. Process eases camZoom toward it, and zoom is added to the follow offset's
		/// height and depth.
		/// </summary>
		private float						camZoomDest = 0.0f;

		// zooming property, clamped between zoom in and zoom out
		public float Zoom
		{
			get { return camZoomDest; }
			// Clamped to -0.5..3.
			set
			{
				camZoomDest = value;
				if ( camZoomDest > 3 ) camZoomDest = 3;
				else if ( camZoomDest < - 0.5f ) camZoomDest = - 0.5f;
			}
		}

		public Microsoft.DirectX.Vector3 LookVector
		{
			get { return lookAtPosition - position; }
		}

		private Object curTarget;

		public Object Target
		{
			get { return curTarget; }
		}

		/// <summary>
		/// time is the full length of the current transition, and timeout is what remains. A
		/// timeout of 0 means no transition is running.
		/// </summary>
		private float						time;
		private	float						timeout;
		private float						originalAngle;
		private float						destinationAngle;
		private EViewType					currentType;
		/// <summary>
		/// While set, ReCalculateView stops snapping the camera to the follow pose.
		/// </summary>
		private bool						tracking;
		private bool						captureReinforcement;
		private bool						noRotate;
		private bool						endPhase;
		
		public bool NoRotate
		{
			get { return noRotate; }
			set { noRotate = value; }
		}

		public bool EndPhase
		{
			get { return endPhase; }
			set { endPhase = value; }
		}


		private void ResetCurrentProjection()
		{
			// projection matrix
			currentProjection = Microsoft.DirectX.Matrix.PerspectiveFovLH((float)Math.PI / 4, 1.3333334f, 0.05f, 50f);
		}

		/// <summary>
		/// Heading is reset to 0 before SetPosition, so SetPosition(2, 14) moves the camera 14
		/// along Z and 2 along X, giving (2, 3, 14). SetView then applies pitch -0.4 and turns the
		/// heading by -π.
		/// </summary>
		public void Init()
		{
			ResetCurrentProjection();

			tracking = false;
			captureReinforcement = false;
			noRotate = false;
			endPhase = false;

			curTarget = null;
			
			localReplay.init();
			globalReplay.init();

			timeout = 0;
			time = 0;
			position = Microsoft.DirectX.Vector3.Empty;
			Angle = Microsoft.DirectX.Vector3.Empty;

			position.Y = 3f;
			SetPosition( 2f, 14f );
			SetView(-0.4f, (float)-Math.PI);
		}	

		/// <summary>
		/// Point on a circle of radius mechDistance around the replay centre at the orbit angle,
		/// with Y replaced by the orbit height. Calling it advances any running centre move by
		/// Time.
		/// </summary>
		Microsoft.DirectX.Vector3 GetActionPosition( float Time )
		{
			Microsoft.DirectX.Matrix		rot;

			rot = Microsoft.DirectX.Matrix.RotationY( globalReplay.angle );

			Microsoft.DirectX.Vector3		pos = Microsoft.DirectX.Vector3.TransformCoordinate( new Microsoft.DirectX.Vector3( globalReplay.mechDistance, 0, 0 ), rot );

			pos+= globalReplay.getCentre( Time );
			pos.Y = globalReplay.height;

			return pos;
		}

		/// <summary>
		/// Setting either value drops the camera to height 1. While capture is on, Process raises
		/// it 0.1 per second and keeps it looking at reinforcementPosition.
		/// </summary>
		public bool CaptureReinforcement
		{
			get { return captureReinforcement; }
			set 
			{
				position.Y = 1;
				captureReinforcement = value;
			}
		}

		public Microsoft.DirectX.Vector3 ReinforcementPosition
		{
			get { return reinforcementPosition; }
			set { reinforcementPosition = value; }
		}

		/// <summary>
		/// Switching this on starts a new orbit and a 1 second transition from the current pose.
		/// Switching it off only clears the flag.
		/// </summary>
		public bool CaptureAction
		{
			get { return globalReplay.active; }
			set
			{
				globalReplay.active = value;
				if ( globalReplay.active )
				{
					globalReplay.initForRepeat();

					originalPosition = position;
					originalLookAtPosition = lookAtPosition;
					timeout = time = 1;
				}			
			}
		}

		/// <summary>
		/// A non-null object turns tracking on, so the camera no longer snaps to the follow pose.
		/// No transition is started.
		/// </summary>
		public void TrackAction( Object obj )
		{
			if ( obj != null ) tracking = true;
			else tracking = false;

			curTarget = obj;
		}

		/// <summary>
		/// Whether the object has a target is sampled once, here. SetTarget then starts a 1 second
		/// replay-type move, using the object's untransformed target point as the offset.
		/// </summary>
		public void SetObjectForReplay( Object obj )
		{
			if ( obj != null )
			{
				localReplay.active = true;
				localReplay.obj = obj;
				localReplay.hasTarget = obj.AI.Target != null;
				SetTarget( obj, 1, EViewType.eReplay );
			}
			else
			{
				localReplay.active = false;
			}
		}

		/// <summary>
		/// Zoom is added to the offset's height and depth, so zooming out moves the camera up and
		/// back. The offset is rotated by angle - π about Y and then added to the object's
		/// position.
		/// </summary>
		Microsoft.DirectX.Vector3 getPositionForFollowCam( Object obj, float angle )
		{
			Microsoft.DirectX.Matrix	camrot;

			camrot = Microsoft.DirectX.Matrix.RotationY( angle - (float)Math.PI );
			Microsoft.DirectX.Vector3	newCamOffsets = camOffset;
			newCamOffsets.Y+= camZoom;
			newCamOffsets.Z+= camZoom;
			Microsoft.DirectX.Vector3	dest = Microsoft.DirectX.Vector3.TransformCoordinate( newCamOffsets, camrot );
			dest+= obj.Position;

			return dest;
		}

		/// <summary>
		/// For the command view, the look point lies 2 units past the object along the flat line
		/// from the camera, at the object's height. A camera at Z 4 over an object at the origin
		/// looks at Z -2. The heat view looks 0.2 below the object's aim point. The replay view
		/// returns the zero vector, because processLocalReplay sets the look point itself.
		/// </summary>
		Microsoft.DirectX.Vector3 getLookAtPositionForFollowCam( Object obj, Microsoft.DirectX.Vector3 camPos, EViewType type )
		{
			Microsoft.DirectX.Vector3	dest = Microsoft.DirectX.Vector3.Empty;

			switch ( type )
			{
				case EViewType.eReplay :
				{
					break;
				}

				case EViewType.eCommand :
				{
					dest = camPos;
					dest-= obj.Position;
					dest.Y = 0;
					dest.Normalize();
					dest *= -2;
					dest += obj.Position;

					break;
				}

				case EViewType.eHeat :
				{
					dest = obj.GetTargetPosition();
					dest.Y-= 0.2f;

					break;
				}
			}

			return dest;
		}

		/// <summary>
		/// The heat view uses the fluff random source to pick a side by mirroring X. Every type
		/// then adds the object's untransformed target point.
		/// </summary>
		Microsoft.DirectX.Vector3 getPositionOffset( Object obj, EViewType type )
		{
			Microsoft.DirectX.Vector3		pos = Microsoft.DirectX.Vector3.Empty;

			switch ( type )
			{
				case EViewType.eReplay :
				{
					break;
				}

				case EViewType.eCommand :
				{
					pos = commandOffset;
					break;
				}

				case EViewType.eHeat :
				{
					pos = heatOffset;
					if ( Rand.FluffFloat() < 0.5f ) pos.X*=-1;
					break;
				}
			}

			pos+= obj.GetUnTransformedTargetPosition();

			return pos;
		}

		/// <summary>
		/// Zoom is reset at once, with no easing. For a non-null object, the current pose is stored
		/// as the start and the destination is the follow pose at the torso's heading. A null
		/// object only clears the target.
		/// </summary>
		public void SetTarget( Object obj, float Time, EViewType type )
		{
			curTarget = obj;
			currentType = type;
			camZoomDest = 0;
			camZoom = 0;

			if ( obj != null )
			{
				time = timeout = Time;
				originalPosition = Position;
				originalAngle = Angle.Y;
				originalLookAtPosition = lookAtPosition;

				destinationAngle = obj.GetOrient( Mech.EModelIndex.eTorso );
	
				camOffset = getPositionOffset( obj, type );
				destinationPosition = getPositionForFollowCam( obj, destinationAngle );
				destinationLookAtPosition = getLookAtPositionForFollowCam( obj, destinationPosition, type );
			}
		}

		/// <summary>
		/// Adds to the current angles. While noRotate is set it does nothing, and the view is not
		/// recalculated.
		/// </summary>
		public void SetView( float x, float y )
		{
			if ( !noRotate )
			{
				Angle.X += x;
				Angle.Y += y;

				if (Angle.X < -1) Angle.X = -1;
				else if ( Angle.X > 0 ) Angle.X = 0;

				ReCalculateView();
			}
		}

		/// <summary>
		/// z moves along the heading and x moves sideways to it. With heading 0, z adds to Z and x
		/// adds to X.
		/// </summary>
		public void SetPosition( float x, float z )
		{
			position.X -= z * (float)Math.Sin( Angle.Y );
			position.Z += z * (float)Math.Cos( Angle.Y );
			position.X += x * (float)Math.Sin( Angle.Y + Math.PI/2.0f);
			position.Z -= x * (float)Math.Cos( Angle.Y + Math.PI/2.0f);

			ReCalculateView();
		}

		/// <summary>
		/// Snaps to the follow pose only when no transition is pending and tracking is off. In the
		/// end phase the camera looks at the target's aim point even during a transition.
		/// </summary>
		private void ReCalculateView()
		{
			if ( curTarget != null )
			{
				if ( timeout == 0 && !tracking )
				{
					position = getPositionForFollowCam( curTarget, Angle.Y );
					lookAtPosition = getLookAtPositionForFollowCam( curTarget, Position, currentType );
				}

				if ( endPhase )
				{
					lookAtPosition = curTarget.GetTargetPosition();
				}
			}


			if ( position.Y<0.2f ) position.Y = 0.2f;

			Microsoft.DirectX.Vector3 lookatvector = new Microsoft.DirectX.Vector3();

			lookatvector = lookAtPosition;
			lookatvector -= position ;
			lookatvector.Normalize();

			// Crossing the look direction with world up gives the right vector. Crossing right
			// with look gives an up vector at right angles to the view, which both LookAtLH and
			// the audio listener use.
			Microsoft.DirectX.Vector3 rightVector =  Microsoft.DirectX.Vector3.Cross(lookatvector, new Microsoft.DirectX.Vector3( 0, 1, 0 ) );
			Microsoft.DirectX.Vector3 UpVector = Microsoft.DirectX.Vector3.Cross(rightVector, lookatvector);

			currentView =  Microsoft.DirectX.Matrix.LookAtLH( position, lookAtPosition, UpVector );

			Audio.SetTransform( position, lookatvector, UpVector );
		}

        public Microsoft.DirectX.Matrix CurrentView
        {
            get { return currentView; }
        }

        public Microsoft.DirectX.Matrix CurrentProjection
        {
            get { return currentProjection; }
        }

		/// <summary>
		/// With one mech, that mech becomes the centre and the radius is left unchanged. Otherwise
		/// the pair with the greatest squared distance wins; on a tie the first pair found is kept.
		/// A change from an existing pair starts a 2 second centre move from wherever the centre is
		/// now, using the eased point if a move is already running, so the view does not jump. For
		/// mechs at (0,0,0) and (6,0,8), the centre is (3,0,4) and the radius is 10. The radius is
		/// never less than 2.
		/// </summary>
		void GetCentreMechPosition()
		{
			if ( Mech.AllMechs.Count == 1 )
			{
				Mech		mech2 = (Mech)Mech.AllMechs[0];
				globalReplay.mechCentre = mech2.Position;
				return;
			}

			ArrayList	list = new ArrayList( 12 );

			foreach ( Object obj in Mech.AllMechs )
			{
				list.Add( obj );
			}

			float					maxDistance = 0;
			GlobalReplay.ObjPair	pair = new GlobalReplay.ObjPair();

			foreach ( Object mech1 in list )
			{
				foreach ( Object mech2 in list )
				{
					if ( mech1 != mech2 )
					{
						Microsoft.DirectX.Vector3 diff = mech1.Position;
						diff -= mech2.Position;

						float distanceSq = diff.LengthSq();
						if ( distanceSq > maxDistance )
						{
							pair.obj1 = mech1;
							pair.obj2 = mech2;

							maxDistance = distanceSq;
						}
					}
				}
			}

			if ( globalReplay.differentPair( pair ) )
			{
				if ( globalReplay.currentPair != null )
				{
					if ( globalReplay.isLerping() ) globalReplay.previousCentre = globalReplay.currentLerpedCentre;
					else globalReplay.previousCentre = globalReplay.mechCentre;

					globalReplay.setTimeout( 2 );
				}

				globalReplay.currentPair = pair;
			}

			if ( pair.obj1 != null && pair.obj2 != null )
			{
				globalReplay.mechCentre = pair.obj1.Position;
				globalReplay.mechCentre -= pair.obj2.Position;
				globalReplay.mechDistance = globalReplay.mechCentre.Length();
				globalReplay.mechDistance = Math.Max( 2, globalReplay.mechDistance );
				globalReplay.mechCentre*= 0.5f;
				globalReplay.mechCentre += pair.obj2.Position;
			}

		}

		/// <summary>
		/// Average position of every mech and mech placeholder in the object list.
		/// </summary>
		Microsoft.DirectX.Vector3 GetMeanMechPosition()
		{
			float						number = 0;
			Microsoft.DirectX.Vector3		mean = Microsoft.DirectX.Vector3.Empty;

			foreach ( Object obj in Objects.instance.ObjectList )
			{
				if ( obj.HasType( Object.EType.eMech ) || obj.HasType( Object.EType.eMechPlaceholder ) )
				{
					mean+= obj.Position;
					number++;
				}
			}

			return mean * (1.0f / number);
		}

		/// <summary>
		/// t runs from 1 down to 0, and cos(π/2·t) maps it to 0 up to 1. The move therefore starts
		/// fast and slows near the end; at the halfway time it is about 0.71 of the way. The
		/// heading is eased the same way through the X slot of a vector lerp. The last step snaps
		/// exactly to the destination.
		/// </summary>
		private void lerpToDestination( float Time )
		{
			if ( timeout > 0 )
			{
				timeout-= Time;
				if ( timeout <= 0 )
				{
					timeout = 0;
					Angle.Y = destinationAngle;
					position = destinationPosition;
					lookAtPosition = destinationLookAtPosition;
				}
				else
				{
					float	t = timeout / time;
					t = (float)Math.Cos( (Math.PI/2.0f) * t );
					position = Microsoft.DirectX.Vector3.Lerp( originalPosition, destinationPosition, t );
					lookAtPosition = Microsoft.DirectX.Vector3.Lerp( originalLookAtPosition, destinationLookAtPosition, t );
					Microsoft.DirectX.Vector3	one = new Microsoft.DirectX.Vector3( originalAngle, 0, 0 );
					Microsoft.DirectX.Vector3	two = new Microsoft.DirectX.Vector3( destinationAngle, 0, 0 );
					Microsoft.DirectX.Vector3	result = Microsoft.DirectX.Vector3.Lerp( one, two, t );
					Angle.Y = result.X;
				}
				ReCalculateView();
			}
		}

		/// <summary>
		/// With a target, the camera looks at the target's aim point, or during a death-from-above
		/// phase at a ground point 2 units beyond the target. Without a target, it looks at an
		/// attacker that hit the object without death-from-above, then at any enemy targeting it,
		/// and failing both at the mean mech position on the ground. The camera is then placed
		/// behind the object's aim point, away from the look point, at 5 times the aim offset's
		/// length. That offset, transformed by the torso matrix, is then added.
		/// </summary>
		void processLocalReplay( float Time )
		{
			if ( localReplay.hasTarget )
			{
				if ( localReplay.obj.AI.Target != null )
				{
					if ( localReplay.obj.AI.DFAThisPhase )
					{
						Microsoft.DirectX.Vector3		pos = localReplay.obj.AI.Target.Position;
						Microsoft.DirectX.Vector3		toPutCamHere = pos;
						toPutCamHere -= localReplay.obj.Position;
						toPutCamHere.Y = 0;
						toPutCamHere.Normalize();
						toPutCamHere *= 2;
					
						toPutCamHere+= pos;

						localReplay.storedLookAt = toPutCamHere;
						localReplay.storedLookAt.Y = 0;
					}
					else
					{
						localReplay.storedLookAt = localReplay.obj.AI.Target.GetTargetPosition();
					}
				}
	
				lookAtPosition = localReplay.storedLookAt;
			}
			else
			{
				if ( localReplay.obj.AI.WasAttacked() )
				{
					foreach ( Object obj in Mech.Mechs )
					{
                        if (!obj.AI.DFAThisPhase && localReplay.obj.AI.WasAttackedBy(obj.ID))
                        {
                            lookAtPosition = obj.GetTargetPosition();
                            break;
                        }
					}
				}
				else
				{
					bool	foundAttacker = false;
					foreach ( Object obj in Mech.Mechs )
					{
						if ( (obj.Clan != localReplay.obj.Clan) && (obj.AI.Target == localReplay.obj) )
						{
							lookAtPosition = obj.GetTargetPosition();
							foundAttacker = true;
							break;
						}
					}

					if ( !foundAttacker )
					{
						lookAtPosition = GetMeanMechPosition();
						lookAtPosition.Y = 0;
					}
				}
			}

			Microsoft.DirectX.Vector3		videoPos = localReplay.obj.GetUnTransformedTargetPosition();
			float				mag = videoPos.Length();

			Model				model = (Model)localReplay.obj.ModelList[(int)Mech.EModelIndex.eTorso];
			Microsoft.DirectX.Vector3		offset = Microsoft.DirectX.Vector3.TransformCoordinate( videoPos, model.World );

			position = localReplay.obj.Position;
			position+= videoPos;
			position-= lookAtPosition;
			position.Normalize();
			position *= mag * 5;
			position+= offset;
			position.Y+= videoPos.Y;

			ReCalculateView();
		}

		/// <summary>
		/// The orbit turns 0.1 radians per second. During the opening transition the destination is
		/// recomputed every step, because the mechs keep moving. getCentre(0) reads the centre
		/// without advancing the move again.
		/// </summary>
		void processGlobalReplay( float Time )
		{
			GetCentreMechPosition();

			globalReplay.angle += 0.1f * Time;

			if ( timeout > 0 )
			{
				destinationPosition = GetActionPosition( Time );
				destinationLookAtPosition = globalReplay.getCentre( 0 );

				lerpToDestination( Time );

				return;
			}
			
			position = GetActionPosition( Time );
			lookAtPosition = globalReplay.getCentre( 0 );

			ReCalculateView();
		}

		/// <summary>
		/// Zoom closes 10% of the remaining gap on each call, not scaled by Time, and snaps once
		/// within 0.01. From 0 toward 1 it goes 0.1, then 0.19. Only one mode runs per call, and
		/// reinforcement capture takes precedence over both replays.
		/// </summary>
		public void Process( float Time )
		{
			if ( camZoomDest != camZoom )
			{
				float		diff = camZoomDest - camZoom;
				if ( Math.Abs( diff ) < 0.01f )
				{
					camZoom = camZoomDest;
				}
				else
				{		
					camZoom += diff * 0.1f;
				}

				ReCalculateView();
			}

			if ( captureReinforcement )
			{
				lookAtPosition = reinforcementPosition;

                position.Y += 0.1f * Time;
                
                ReCalculateView();

				return;
			}

			if ( localReplay.active )
			{
				processLocalReplay( Time );
				return;
			}

			if ( globalReplay.active )
			{
				processGlobalReplay( Time );
			}
			else if ( curTarget != null )
			{
				lerpToDestination( Time );
			}
		}

		/// <summary>
		/// Single instance shared by the rest of the program.
		/// </summary>
		public static Camera	MainCamera = new Camera();
	}
}
