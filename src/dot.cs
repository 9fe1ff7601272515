/*
 * Models one particle that fades from its colour to black over its life, along with named template
 * records for single explosions and groups of them, kept in shared static lists. Process runs once
 * per frame: on the first call it shortens the life of dots far from the eye horizontally, then it
 * fades, ages, moves and applies gravity, and returns false when the dot should be discarded.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections;
using System.Drawing;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Dot.
	/// </summary>
    public class Dot
    {
        public class ExplosionTemplate
        {
            public string name = "";
            public Vector3 position;
            public int amount;
            public float width;
            public float speed;

            public float baseLife;
            public float randLife;

            public Color color = Color.White;
            public float size;

            public Vector3 gravity = Vector3.Empty;

            public ExplosionTemplate()
            {

            }
        }

        public class SystemTemplate
        {
            public string name = "";
            /// <summary>
            /// Holds explosion names; Dots resolves each one by name when the group fires.
            /// </summary>
            public ArrayList templates = new ArrayList(6);

            public SystemTemplate()
            {

            }
        }
        public static ArrayList explosionTemplates = new ArrayList(12);
        public static ArrayList systemTemplates = new ArrayList(12);

        /// <summary>
        /// Sentinel marking that Process has not yet run for this dot.
        /// </summary>
        private static float _uninit = -99;

        public Vector3 position;
        public Vector3 velocity;
        public float life;
        public float size;
        public int colour;
        public Color originalColor = Color.White;
        public Vector3 gravity = Vector3.Empty;

        public bool invisible = false;
        private float maxLife = _uninit;

        public bool Process(float time, Vector3 eye)
        {
            if (maxLife == _uninit)
            {
                //Do a camera distance calc to fade distant particles.
                Vector3 toEye = eye;
                // Copying the dot's height into the eye leaves only horizontal distance.
                toEye.Y = this.position.Y;
                toEye -= this.position;

                float camDist = toEye.Length();
                float camDistOffset = 25.0f;

                maxLife = life;
                // Dots within 25 keep full life; e.g. at 40 the excess 15 gives 0.6, so life
                // becomes 40%, and at 50 or beyond life drops to zero and the dot is flagged
                // invisible.
                if (camDist > camDistOffset)
                {
                    camDist -= camDistOffset;
                    if (camDist > camDistOffset)
                    {
                        camDist = camDistOffset;
                    }
                    camDist = camDist / camDistOffset;

                    life = life * (1.0f - camDist);
                    invisible = (camDist == 1);
                }
                else
                {
                    invisible = false;
                }
            }
            // Brightness follows the remaining share of the starting life, reaching black as life
            // runs out.
            Color newColor = ColorOperator.Lerp(Color.Black, originalColor, life / maxLife);
            colour = newColor.ToArgb();

            life -= time;
            if (life <= 0)
            {
                return false;
            }

            if (time > 0)
            {
                // Gravity is added once per call regardless of the frame time, and not at all when
                // time is zero.
                velocity = velocity + this.gravity;
            }
            position += velocity * time;

            // A dot that falls below ground level is discarded.
            if (position.Y < 0)
            {
                return false;
            }

            return true;
        }
	}
}
