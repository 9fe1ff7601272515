using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Draws the mechs of the setup screen: the carousel of mechs on offer and the chosen team.
	/// Both are painted in the colour the player has picked.
	/// </summary>
	public partial class GameSetup
	{
		/// <summary>
		/// The mechs stand on a ring around the origin, the current one nearest the camera and
		/// facing it, the rest turned outward. A mech's place on the ring is its index times
		/// angleAdd plus currentAngle, so turning currentAngle spins them round; those behind the
		/// middle of the ring fall into the fog the caller sets.
		/// </summary>
		private void RenderAvailableMechs(Device device)
		{
			if (mechHolders.Count == 0)
				return;
			float radius = 1.5f;
			camPos = new Vector3(0.0f, 1.0f, -3.3f);
			camLook = new Vector3(0.0f, 0.35f, 0.0f);
			Matrix lastView = device.Transform.View;
			device.Transform.View = Matrix.LookAtLH(camPos, camLook, new Vector3(0.0f, 1.0f, 0.0f));
			ModelProcess process = createModelProcess(device, camPos, camLook);
			Material material = Scenario.instance.getPlayerColor(getPlayerIndex()+colorIndex);
			device.BeginScene();
			for (int i = 0;i < mechHolders.Count;i++)
			{
				float angle = currentAngle+(i*angleAdd);
				Vector3 pos = new Vector3(radius*(float)Math.Sin(angle), 0.0f, -radius*(float)Math.Cos(angle));
				// A yaw of PI faces the camera; the ring's angle turns the others outward.
				renderMechHolder((MechHolder)mechHolders[i], pos, (float)Math.PI-angle, material, process);
			}
			device.EndScene();
			device.Transform.View = lastView;
		}

		/// <summary>
		/// Each chosen mech is drawn into its own slot of the "selectedback" row, through a
		/// viewport the size of that slot, turned a little to show its side.
		/// </summary>
		private void RenderSelectedMechs(Device device)
		{
			if (selectedMechs.Count == 0)
				return;
			Gui.ScreenTemplate.Pane slot = Gui.FindScreenTemplate("GameSetupUI").getPane("selectedback");
			float slotWidth = selectedMechPaneWidth;
			Viewport lastViewport = device.Viewport;
			Matrix lastView = device.Transform.View;
			Matrix lastProjection = device.Transform.Projection;
			Vector3 eye = new Vector3(0.0f, 0.9f, -2.2f);
			Vector3 look = new Vector3(0.0f, 0.45f, 0.0f);
			device.Transform.View = Matrix.LookAtLH(eye, look, new Vector3(0.0f, 1.0f, 0.0f));
			ModelProcess process = createModelProcess(device, eye, look);
			Material material = Scenario.instance.getPlayerColor(getPlayerIndex()+colorIndex);
			for (int i = 0;i < selectedMechs.Count;i++)
			{
				// Slots run left to right from the template's position, as laid out in Process.
				Viewport viewport = lastViewport;
				viewport.X = lastViewport.X+(int)((slot.position.X+(i*slotWidth))*lastViewport.Width);
				viewport.Y = lastViewport.Y+(int)(slot.position.Y*lastViewport.Height);
				viewport.Width = (int)(slotWidth*lastViewport.Width);
				viewport.Height = (int)(slot.size.Y*lastViewport.Height);
				device.Viewport = viewport;
				device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI/4, (float)viewport.Width/(float)viewport.Height, 0.05f, 50.0f);
				// The carousel may have drawn depth where the slot lies.
				device.Clear(ClearFlags.ZBuffer, System.Drawing.Color.Black, 1.0f, 0);
				device.BeginScene();
				renderMechHolder((MechHolder)selectedMechs[i], Vector3.Empty, (float)Math.PI*0.8f, material, process);
				device.EndScene();
			}
			device.Viewport = lastViewport;
			device.Transform.View = lastView;
			device.Transform.Projection = lastProjection;
		}

		private ModelProcess createModelProcess(Device device, Vector3 eye, Vector3 look)
		{
			ModelProcess process = new ModelProcess();
			process.Device = device;
			process.Time = 0;
			process.eyePosition = eye;
			process.eyeDirection = look-eye;
			process.eyeDirection.Normalize();
			return process;
		}

		/// <summary>
		/// The carousel and the team share the same models, so every part is placed, turned and
		/// coloured afresh before it is drawn.
		/// </summary>
		private void renderMechHolder(MechHolder holder, Vector3 pos, float yaw, Material material, ModelProcess process)
		{
			foreach (Model model in holder.models)
			{
				model.position = pos;
				model.m_bPreRotate = true;
				model.m_PreRotation = new Vector3(0.0f, yaw, 0.0f);
				model.material = material;
				model.useMaterial = true;
				model.Render(process);
			}
		}
	}
}
