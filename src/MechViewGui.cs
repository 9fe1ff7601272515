/*
 * Renders the current target's models into a 256x256 off-screen texture, then shows that texture
 * in a framed pane with the target template's name and weight as text. Process moves a camera
 * around the model: each pan interpolates yaw/tilt angles and an offset from an origin to a
 * destination over half a second, then holds for a random pause before initPan chooses the next
 * destination. Init must create the panes before Reinit can attach the texture to the picture
 * pane. TargetSet reads the target's height, which scales every camera distance, and starts on the
 * standard front shot.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa {
    // pane based, panel showing a rotating view of the targeted mech
    public class MechViewGui : Gui 
    {
        static public MechViewGui instance = new MechViewGui();

        public MechViewGui() : base("MechViewUI")
        {
        }

        /// <summary>
        /// picture displays the render-target texture on screen, back is drawn inside that texture
        /// behind the model, and frame is drawn over the picture.
        /// </summary>
        Pane picture;
        Pane back;
        Pane frame;
        Texture texture;

        Vector3 cameraPos;
        /// <summary>
        /// Angles hold tilt in Z and yaw in Y, in radians; dist vectors are the camera offset
        /// before rotation. Origin and Dest are the two ends of the current pan.
        /// </summary>
        Vector3 angleOrigin;
        Vector3 angleDest;
        Vector3 distOrigin;
        Vector3 distDest;
        /// <summary>
        /// timeout counts down from time during a pan; waitTimeout counts down the pause between
        /// pans.
        /// </summary>
        float timeout;
        float time;
        float waitTimeout;

        /// <summary>
        /// Scale applied to the model along Y only, in render.
        /// </summary>
        float scale;

        float height;
        int pansToFrontShot;

        public override void Init(Device device)
        {
            base.Init(device);
            back = CreatePane("back");
            picture = CreatePane("picture");
            frame = CreatePane("backframe");

            // Sizes the background to 255 pixels in viewport-relative units, e.g. 255/1024 ≈ 0.249
            // on a 1024-wide viewport.
            back.size.X = 255.0f / device.Viewport.Width;
            back.size.Y = 255.0f / device.Viewport.Height;
        }

        public override void Reinit(Device device)
        {
            base.Reinit(device);
            if (texture != null)
                texture.Dispose();
            // One mip level, in the display format, usable as a render target. Any previous
            // texture is disposed first.
            texture = new Texture(device, 256, 256, 1, Usage.RenderTarget, device.DisplayMode.Format, Pool.Default);
            // picture is null if Reinit runs before Init; TargetSet assigns the surface again
            // later.
            if (picture != null)
                picture.surface = texture;
        }

        void initPan()
        {
            // Both are 0.5, so the interpolation factor in Process runs from 0 to 1 over half a
            // second.
            timeout = time = 0.5f;
            // The new pan starts where the last one ended, so the camera does not jump.
            angleOrigin = angleDest;
            distOrigin = distDest;

            // This counts down the pans left before the fixed front view; reaching zero forces the
            // standard shot.
            pansToFrontShot--;
            if (pansToFrontShot <= 0)
            {
                // Front shot: half a turn of yaw and no tilt, with the camera at 40% of the
                // height, 1.5 heights away. For example, height 4 gives Y 1.6 and Z 6. X is never
                // assigned here.
                angleDest.Y = (float)Math.PI;
                angleDest.Z = 0;
                distDest.Y = height * 0.4f;
                distDest.Z = height + height * 0.5f;
                // Up to two random pans follow before the standard shot comes round again.
                pansToFrontShot = 1 + (int)(Rand.FluffFloat() * 3);
            }
            else
            {
                // Random pan: FluffFloat scales a full turn of yaw, one radian of tilt, an extra
                // 0.2 heights above the 0.4 base, and an extra half height beyond one height of
                // distance.
                angleDest.Y = Rand.FluffFloat() * (float)Math.PI * 2;
                angleDest.Z = Rand.FluffFloat() * 1.0f;
                distDest.Y = height * 0.4f + Rand.FluffFloat() * (height * 0.2f);
                distDest.Z = height + Rand.FluffFloat() * height * 0.5f;
            }
        }

        void render(Device device)
        {
            if (Online.instance.gameFailed())
                return;

            // At this point the texture is the bound target, so the texture is what gets cleared.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
            device.Transform.World = Matrix.Identity;

            panes.Clear();
            panes.Add(back);
            // The background is drawn without depth writes, so it cannot hide the model drawn
            // after it.
            device.RenderState.ZBufferWriteEnable = false;
            base.Render(device);
            device.RenderState.ZBufferWriteEnable = true;

            // This look-at matrix is used as a world transform: it moves the model into the space
            // of a camera at cameraPos, looking at 40% of the model's height.
            Matrix World = Matrix.LookAtLH(cameraPos,
                new Vector3(0, height * 0.4f, 0), new Vector3(0, 1, 0));

            device.Transform.View = Matrix.LookAtLH(new Vector3(100, 0, 100),
                new Vector3(100, 0, 101), new Vector3(0, 1, 0));

            // The order matters: scale in model space, then the look-at transform, then the move
            // to the fixed eye.
            device.Transform.World = Matrix.Scaling(1.0f, scale, 1.0f);
            device.Transform.World *= World;
            device.Transform.World *= Matrix.Translation(new Vector3(100, 0, 100));
            Textures.SetTexture("", device);

            device.Material = RenderUtils.instance.DarkGrayMaterial;
            // Only subset 0 of each model's mesh is drawn, in dark gray. Each model's own world
            // matrix is not used.
            foreach (Model model in Target.ModelList)
            {
                Mesh mesh = Meshes.GetMesh(model.meshName);
                mesh.DrawSubset(0);
            }
        }

        public override void Process(float Time)
        {
            if (!Active)
                return;

            base.Process(Time);

            // During the pause, cameraPos keeps its last value.
            if (waitTimeout > 0)
            {
                waitTimeout -= Time;
                return;
            }

            // For example, 0.2 s left of 0.5 gives t = 0.6. timeout is reset before it can be
            // negative here, so t stays within 0 to 1.
            float t = 1.0f - timeout / time;
            Vector3 ang = Vector3.Lerp(angleOrigin, angleDest, t);
            Vector3 dist = Vector3.Lerp(distOrigin, distDest, t);
            // The tilt about Z is applied to the offset first, then the yaw about Y.
            Matrix matrix = Matrix.RotationZ(ang.Z);
            matrix *= Matrix.RotationY(ang.Y);

            cameraPos = Vector3.TransformCoordinate(dist, matrix);

            timeout -= Time;
            if (timeout < 0)
            {
                initPan();
                waitTimeout = 0.5f + Rand.FluffFloat() * 1.0f;
            }
        }

        public override void Render(Device device)
        {
            if (!Active)
                return;

            // render overwrites View and World; they are restored below, before the on-screen
            // drawing.
            Matrix lastView = device.Transform.View;
            Matrix lastWorld = device.Transform.World;
            Surface oldSurface, surface;

            // The current target is swapped for texture level 0 and put back afterwards. Both
            // surface references are disposed once they are no longer needed.
            oldSurface = device.GetRenderTarget(0);
            surface = texture.GetSurfaceLevel(0);
            device.SetRenderTarget(0, surface);
            render(device);
            surface.Dispose();
            device.SetRenderTarget(0, oldSurface);
            oldSurface.Dispose();

            device.Transform.View = lastView;
            device.Transform.World = lastWorld;

            // The same panes list is reused, now holding the on-screen picture and frame.
            panes.Clear();
            panes.Add(picture);
            panes.Add(frame);
            base.Render(device);

            // The target must be a Mech; any other type throws InvalidCastException here.
            Mech mech = (Mech)Target;

            Gui.ScreenTemplate.Text text = GetText("type");
            GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y),
                0, text.size.X, text.size.Y, text.colour, mech.Template.name);

            text = GetText("weight");
            GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y),
                0, text.size.X, text.size.Y, text.colour, "Weight:" + mech.Template.weight);
        }

        protected override void TargetSet()
        {
            base.TargetSet();

            // The camera is set only when the GUI is active and has a target.
            if (Active && Target != null)
            {
                picture.surface = texture;

                Vector3 trans = ((Mech)Target).GetUnTransformedTargetPosition();

                // The Y of the untransformed target position becomes the height that every camera
                // distance scales with.
                height = trans.Y;
                // Zero makes the first pan the standard front shot.
                pansToFrontShot = 0;
                initPan();
                // There is a one-second hold first. With origin equal to destination, the first
                // pan after the hold keeps the front shot for another half second.
                waitTimeout = 1.0f;
                angleOrigin = angleDest;
                distOrigin = distDest;
                Matrix matrix = Matrix.RotationZ(angleDest.Z);
                matrix *= Matrix.RotationY(angleDest.Y);
                cameraPos = Vector3.TransformCoordinate(distDest, matrix);
            }
        }
    }
}
