using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace FENRELIX.Code.GUI {
	public partial class PlayerUI {
		/// <summary>
		/// A label over a planned attack's target (a unit's display name; empty for other things
		/// and bare locations) that the attack bar's elbow connector runs to. It shows while it is
		/// asked for every frame.
		/// </summary>
		public class ElbowLine {
			public Thing Target { get; private set; }
			public Vector2 Location { get; private set; }
			public GUIComponentText Name { get; private set; }
			internal bool Requested;

			internal ElbowLine(Thing target, Vector2 location) {
				Target = target;
				Location = location;
				Name = new GUIComponentText(location);
				Name.useWorldLocation();
				Unit unit = target as Unit;
				if (unit != null && unit.Data != null) {
					Name.ShowDisplayName(unit.Data.Name);
				}
			}

			/// <summary>
			/// The label's world area grown by padding on every side.
			/// </summary>
			public Rectangle CalcInfoArea(int padding) {
				Rectangle area = Name.getArea();
				area.Inflate(padding, padding);
				return area;
			}
		}

		private readonly List<ElbowLine> m_elbowLines = new List<ElbowLine>();

		public ElbowLine GetElbowLine(Thing target) {
			float z = target.getZLocation();
			Vector2 location = target.getLocation();
			if (target.m_thingData != null) {
				z -= target.m_thingData.OffsetZ;
				location.Y -= target.m_thingData.OverheadOffset;
			}
			location.Y -= Functions.calcZShift(z);
			return ShowElbowLine(m_elbowLines.Find(line => line.Target == target), target, location);
		}

		public ElbowLine GetElbowLine(Vector2 location) {
			return ShowElbowLine(m_elbowLines.Find(line => line.Target == null && line.Location == location), null, location);
		}

		private ElbowLine ShowElbowLine(ElbowLine line, Thing target, Vector2 location) {
			if (line == null) {
				line = new ElbowLine(target, location);
				m_elbowLines.Add(line);
				addComponent(line.Name);
			}
			line.Name.setLocation(location);
			line.Name.FadeTarget = 1f;
			line.Requested = true;
			return line;
		}

		/// <summary>
		/// Fades out the labels nobody asked for since the last update, and drops them once gone.
		/// </summary>
		private void UpdateElbowLines() {
			for (int i = m_elbowLines.Count - 1; i >= 0; i--) {
				ElbowLine line = m_elbowLines[i];
				if (!line.Requested) {
					line.Name.FadeTarget = 0f;
					if (line.Name.FadeOpacity <= 0f) {
						m_components.Remove(line.Name);
						m_elbowLines.RemoveAt(i);
					}
				}
				line.Requested = false;
			}
		}
	}
}
