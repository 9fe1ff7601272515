/*
 * Draws a targeting overlay around the targeted enemy mech while a mech of the player's is
 * selected. Each frame it rebuilds its panes and projects the target's head point and base into
 * screen space to size and place them. It then shows a line-of-sight gauge, a heat gauge and text
 * for range, pilot and type, before handing off to the base Gui render. The range stays readable
 * through CurrentRange and is 0 on any frame the overlay is not drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Summary description for TargetGui.
	/// </summary>
	public class TargetGui : Gui
	{
		Gui.Pane targetPane = null;
		Gui.Pane targetLOSPane = null;
		Gui.Pane targetLOSPointer = null;
		Gui.Pane targetRangePane = null;
		Gui.Pane targetRangePointer = null;

		Gui.Pane targetPicture = null;
		Gui.Pane targetPictureBack = null;

		public static TargetGui instance = new TargetGui();

		private float currentRange = 0.0f;
		public float CurrentRange
		{
			get
			{
				return currentRange;
			}
		}

		private float originaltargetPaneSize = 0.0f;

		public TargetGui() : base("TargetUI")
		{	
		}

		public override void Init(Device device)
		{
			base.Init (device);
		}


		protected override void TargetSet()
		{
			base.TargetSet ();
		}



		public override void Render( Device device)
		{
			// Reset every frame, so CurrentRange reads 0 whenever a condition below fails.
			currentRange = 0;
			Object myObj = Objects.instance.GetSelectedMech();
			if (Active && Target != null && myObj != null && Target.HasType(Object.EType.eMech))
			{
				Mech targetMech = ((Mech)Target);
				Mech selectedMech = (Mech)myObj;

				// Panes are cleared and created again each frame, so sizes and positions set below
				// never carry over between frames.
				panes.Clear();
				targetPane = CreatePane("targetback");
				targetLOSPane = CreatePane("targetLOS");
				targetLOSPointer = CreatePane("targetLOSPointer");
				targetRangePane = CreatePane("targetRange");
				targetRangePointer = CreatePane("targetRangePointer");

				targetPictureBack = CreatePane("targetpictureback");
				targetPicture = CreatePane("targetpicture");

				Gui.Pane asback = CreatePane("asback");

				// This is read right after creation, before it is resized below, and serves as the
				// minimum overlay height.
				originaltargetPaneSize = targetPane.size.Y;

				targetPicture.texture = targetMech.Pilot.Image;


				Vector3 targetHead = Target.GetUnTransformedTargetPosition();
				Model headModel = ((Model)Target.ModelList[2]);
				// The untransformed target point is moved into world space by the World matrix of
				// the third model in the target's list.
				targetHead = Vector3.TransformCoordinate(targetHead, headModel.World);

				// This uses the same flat, one-decimal distance that weapon to-hit rolls use.
				currentRange = MathUtils.WeaponDistance(Target.Position, myObj.Position);
	
				Matrix matMainView = Camera.MainCamera.CurrentView;
				// View times projection maps world points into clip space; TransformCoordinate
				// divides by w, giving coordinates from -1 to 1.
				matMainView *= device.Transform.Projection;

				Vector3 pbody = Vector3.TransformCoordinate( targetHead, matMainView);
				Vector3 proot = Vector3.TransformCoordinate( Target.Position, matMainView);

				// This is the projected height from base to head, clamped between the original
				// size and 1.5 times it. With an original size of 0.2, a projected 0.35 becomes
				// 0.3.
				float size = pbody.Y - proot.Y;
				if(size < originaltargetPaneSize)
				{
					size = originaltargetPaneSize;
				}
				else if(size > originaltargetPaneSize * 1.5f)
				{
					size = originaltargetPaneSize * 1.5f;
				}

				// This maps -1..1 to 0..1. Y is later flipped with 1 minus the value, because
				// projected Y grows upward while pane Y grows downward.
				pbody.X += 1.0f;
				pbody.X *= 0.5f;

				pbody.Y += 1.0f;
				pbody.Y *= 0.5f;

				targetPane.size.Y = size;
				targetPane.size.X = size * 0.75f;
				targetPane.position.X = pbody.X - (targetPane.size.X* 0.5f);
				targetPane.position.Y = 1.0f - (pbody.Y + (targetPane.size.Y* 0.5f));

				// Structure and armor panes are added after the clear, so they are rebuilt each
				// frame along with the rest.
				MechGui.instance.AddStructurePanes( targetMech, this);
				MechGui.instance.AddArmorPanes( targetMech, this);

				targetLOSPane.size.Y = size * 2.0f;
				targetLOSPane.size.X = (size * 2.0f) * 0.75f;
				targetLOSPane.position.X = pbody.X - (targetLOSPane.size.X* 0.5f);
				targetLOSPane.position.Y = 1.0f - (pbody.Y + (targetLOSPane.size.Y* 0.5f));

				float numberHexes = 8.0f;
				// The shared ignore flag is set only around the line-of-sight query, so the
				// selected mech's own position is not counted; it is turned off right away so
				// other queries are not affected.
				Map.IgnorePosition = true;
				Map.PositionToIgnore = myObj.Position;
				float value = Map.getLOSCost(myObj.Position, Target.Position);
				Map.IgnorePosition = false;
				// The cost is capped at 8 hexes and scaled to 0..1. A cost of 4 gives 0.5, a
				// colour halfway from green to red, and a pointer angle of 1.375.
				value = Math.Min(numberHexes, value);
				value /= numberHexes;

				Color targetLOScolour = ColorOperator.Lerp(Color.Green, Color.Red, value);
				targetLOSPane.SetColour(targetLOScolour.ToArgb());

				targetLOSPointer.size.Y = size * 2.0f;
				targetLOSPointer.size.X = (size * 2.0f) * 0.75f;
				targetLOSPointer.position.X = pbody.X - (targetLOSPointer.size.X* 0.5f);
				targetLOSPointer.position.Y = 1.0f - (pbody.Y + (targetLOSPointer.size.Y* 0.5f));
				targetLOSPointer.angle = value * 2.75f;

				targetRangePane.size.Y = size * 2.0f;
				targetRangePane.size.X = (size * 2.0f) * 0.75f;
				targetRangePane.position.X = pbody.X - (targetRangePane.size.X* 0.5f);
				targetRangePane.position.Y = 1.0f - (pbody.Y + (targetRangePane.size.Y* 0.5f));

				// Heat is divided by 30 with no clamp; its pointer turns in the opposite direction
				// to the line-of-sight pointer.
				float targetHeat = targetMech.Heat / 30.0f;
				Color targetColour = ColorOperator.Lerp(Color.Green, Color.Red, targetHeat);
				targetRangePane.SetColour(targetColour.ToArgb());

				targetRangePointer.size.Y = size * 2.0f;
				targetRangePointer.size.X = (size * 2.0f) * 0.75f;
				targetRangePointer.position.X = pbody.X - (targetRangePointer.size.X* 0.5f);
				targetRangePointer.position.Y = 1.0f - (pbody.Y + (targetRangePointer.size.Y* 0.5f));
				targetRangePointer.angle = targetHeat * -2.75f;

				ScreenTemplate.Text targetText = GetText("targettext");
				Vector2 position = targetPane.position;
				position.X += targetPane.size.X * 0.4f;
				// The text is placed relative to the target pane and the range gauge, and the
				// range is appended to the template text.
				position.Y += (targetRangePane.size.Y * 0.55f) + (targetText.size.Y * 1.1f);
				GraphicsFont.instance.DrawTextScaled(ToFont(position.X), ToFont(position.Y), 0, targetText.size.X, targetText.size.Y, targetText.colour, targetText.text + currentRange);
				
				// The picture takes the text position before the lines below move it down, then
				// shifts left by 1.1 of its width.
				targetPicture.position = position;

				Mech.MechTemplate template = targetMech.Template;
				position.Y += targetText.size.Y* 0.75f;
				GraphicsFont.instance.DrawTextScaled(ToFont(position.X), ToFont(position.Y), 0, targetText.size.X, targetText.size.Y, targetText.colour, "name: " + targetMech.Pilot.Name);
				position.Y += targetText.size.Y* 0.75f;
				GraphicsFont.instance.DrawTextScaled(ToFont(position.X), ToFont(position.Y), 0, targetText.size.X, targetText.size.Y, targetText.colour, "type: " + template.name);

				targetPicture.position.X -= (targetPicture.size.X * 1.1f);
				targetPicture.position.Y += targetText.size.Y * 0.25f;

				targetPictureBack.position = targetPicture .position;

				// The backing pane sits 0.01 up and to the left of the picture so it shows behind
				// it as a border.
				targetPictureBack.position.X -= 0.01f;
				targetPictureBack.position.Y -= 0.01f;

				// The base render runs only inside this block, so nothing is drawn when the
				// conditions fail.
				base.Render(device);
			}
		}



	}
}
