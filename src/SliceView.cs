/*
 * Describes a slice plane and its curves. The plane is either orthogonal, placed by one
 * coordinate, or oblique, placed by two coordinates and a rotation angle. It carries up to
 * MAX_SPLINES named curves, each of which can be drawn dashed. reset sets the defaults that other
 * paths start from: the constructor calls it after allocating the curve arrays, and
 * readFromXmlFile calls it before parsing. addToXmlFile and readFromXmlFile map the state to and
 * from a "slice-view" element, writing only the fields selected by the plane type and the oblique
 * flag, so the other fields come back at their reset values. ToString and hasSameSettingsAs use
 * that same subset, while copyTo copies every field.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;
using xml=System.Xml;

using Image3D;
using static Image3D_2.Image3D;
namespace Image3D_2
{
	public class SliceView
	{
		/// <summary>
		/// Selects which fields are in use. XY uses the Z coordinate when orthogonal, and X, Y and
		/// the Z angle when oblique. YZ uses X, or Y, Z and the X angle. XZ uses Y, or X, Z and the
		/// Y angle.
		/// </summary>
		public PlaneType planeType;
		public bool isOblique;

		public double orthoPlaneX_cm;
		public double orthoPlaneY_cm;
		public double orthoPlaneZ_cm;

		public double obliquePlaneX_cm;
		public double obliquePlaneY_cm;
		public double obliquePlaneZ_cm;
		public double obliqueAngleX_deg;
		public double obliqueAngleY_deg;
		public double obliqueAngleZ_deg;

		/// <summary>
		/// The three curve arrays are parallel by index. A curve with no control points counts as
		/// an empty slot and is skipped when writing XML.
		/// </summary>
		public CatmullRomSpline2D[] spline;
		public string[] splineName;
		public bool[] isDashedSpline;

		public string description;

		/// <summary>
		/// When false, addToXmlFile writes nothing; readFromXmlFile sets it to true.
		/// </summary>
		public bool used;

		public SliceView()
		{
			// All three curve arrays hold MAX_SPLINES entries; reset, copyTo and the XML code
			// index them up to MAX_SPLINES.
			splineName = new string[MAX_SPLINES];
			isDashedSpline = new bool[MAX_SPLINES];
			spline = new CatmullRomSpline2D[MAX_SPLINES];
			// Each slot needs an object before reset runs, because reset calls clear on every
			// curve.
			for(int i=0; i<MAX_SPLINES; i++) spline[i] = new CatmullRomSpline2D();
			reset();
		}

		public void reset() {
			planeType = PlaneType.XY;
			isOblique = false;
			used = false;
			description = "";
			orthoPlaneX_cm = 0.0;
			orthoPlaneY_cm = 0.0;
			orthoPlaneZ_cm = 0.0;

			// Oblique positions default to 5, 5 and 1 cm, unlike the orthogonal ones, which
			// default to 0.
			obliquePlaneX_cm = 5.0;
			obliquePlaneY_cm = 5.0;
			obliquePlaneZ_cm = 1.0;
			obliqueAngleX_deg = 0.0;
			obliqueAngleY_deg = 0.0;
			obliqueAngleZ_deg = 0.0;

			for(int i=0; i<MAX_SPLINES; i++) {
				splineName[i] = "";
				isDashedSpline[i] = false;
				spline[i].clear();
			}
		}

		public override string ToString() {
			string text;
			if (isOblique) {
				switch(planeType) {
				case PlaneType.XY:
					// For example, an oblique XY view at X 1.5, Y 2 and angle 30 yields
					// "obliqueXY(1.50; 2.00; 30.0°): " followed by the description.
					text = System.String.Format(numberFormat, "obliqueXY({0:0.00}; {1:0.00}; {2:0.0}°): ", obliquePlaneX_cm, obliquePlaneY_cm, obliqueAngleZ_deg);
					break;
				case PlaneType.YZ:
					text = System.String.Format(numberFormat, "obliqueYZ({0:0.00}; {1:0.00}; {2:0.0}°): ", obliquePlaneY_cm, obliquePlaneZ_cm, obliqueAngleX_deg);
					break;
				default:	// XZ
					text = System.String.Format(numberFormat, "obliqueXZ({0:0.00}; {1:0.00}; {2:0.0}°): ", obliquePlaneX_cm, obliquePlaneZ_cm, obliqueAngleY_deg);
					break;
				}
			} else {
				switch(planeType) {
				case PlaneType.XY:
					text = System.String.Format(numberFormat, "orthoXY({0:0.00}): ", orthoPlaneZ_cm);
					break;
				case PlaneType.YZ:
					text = System.String.Format(numberFormat, "orthoYZ({0:0.00}): ", orthoPlaneX_cm);
					break;
				default: // XZ
					text = System.String.Format(numberFormat, "orthoXZ({0:0.00}): ", orthoPlaneY_cm);
					break;
				}
			}			

			return text + description;
		}

		/// <summary>
		/// The invariant number format keeps a decimal point in labels and XML whatever the user's
		/// culture, so written numbers parse back the same way on any machine.
		/// </summary>
		static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;

		/// <summary>
		/// Compares the description, the plane type, the oblique flag and the fields the plane type
		/// uses, with exact double equality. Curves and used are not compared with v's.
		/// </summary>
		public bool hasSameSettingsAs(SliceView v) {
			// Check descriptions
			if (description != v.description) return false;
			if (planeType != v.planeType || isOblique != v.isOblique) return false;
			
			// Each break falls through to the final return false. Fields the plane type does not
			// use may differ without affecting the result.
			if (isOblique) {
				switch(planeType) {
				case PlaneType.XY:
					if (obliquePlaneX_cm != v.obliquePlaneX_cm) break;
					if (obliquePlaneY_cm != v.obliquePlaneY_cm) break;
					if (obliqueAngleZ_deg != v.obliqueAngleZ_deg) break;
					return true;
				case PlaneType.YZ:
					if (obliquePlaneY_cm != v.obliquePlaneY_cm) break;
					if (obliquePlaneZ_cm != v.obliquePlaneZ_cm) break;
					if (obliqueAngleX_deg != v.obliqueAngleX_deg) break;
					return true;
				default:	// XZ
					if (obliquePlaneX_cm != v.obliquePlaneX_cm) break;
					if (obliquePlaneZ_cm != v.obliquePlaneZ_cm) break;
					if (obliqueAngleY_deg != v.obliqueAngleY_deg) break;
					return true;
				}
			} else {
				switch(planeType) {
				case PlaneType.XY:
					if (orthoPlaneZ_cm==v.orthoPlaneZ_cm) return true;
					break;
				case PlaneType.YZ:
					if (orthoPlaneX_cm==v.orthoPlaneX_cm) return true;
					break;
				default: // XZ
					if (orthoPlaneY_cm==v.orthoPlaneY_cm) return true;
					break;
				}
			}
			return false;
		}

		public bool addToXmlFile(XmlWriter w) {
			// Returning false with nothing written lets the caller skip unused slots.
			if (!used) return false;

			w.WriteStartElement("slice-view");

			w.WriteAttributeString("desc", description);

			// XY is written as "sagittal" and YZ as "coronal". Every other value is written as
			// "axial", which readFromXmlFile reads back as XZ.
			switch(planeType) {
			case PlaneType.XY:
				w.WriteAttributeString("plane", "sagittal");
				break;
			case PlaneType.YZ:
				w.WriteAttributeString("plane", "coronal");
				break;
			default:
				w.WriteAttributeString("plane", "axial");
				break;
			}

			if (isOblique) {
				w.WriteAttributeString("oblique", "true");
				switch(planeType) {
				case PlaneType.XY:
					w.WriteAttributeString("oblique-plane-x-cm", obliquePlaneX_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-plane-y-cm", obliquePlaneY_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-angle-deg", obliqueAngleZ_deg.ToString(numberFormat));
					break;
				case PlaneType.YZ:
					w.WriteAttributeString("oblique-plane-y-cm", obliquePlaneY_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-plane-z-cm", obliquePlaneZ_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-angle-deg", obliqueAngleX_deg.ToString(numberFormat));
					break;
				default:
					w.WriteAttributeString("oblique-plane-x-cm", obliquePlaneX_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-plane-z-cm", obliquePlaneZ_cm.ToString(numberFormat));
					w.WriteAttributeString("oblique-angle-deg", obliqueAngleY_deg.ToString(numberFormat));
					break;
				}
			} else {
				w.WriteAttributeString("oblique", "false");
				switch(planeType) {
				case PlaneType.XY:
					w.WriteAttributeString("ortho-plane-z-cm", orthoPlaneZ_cm.ToString(numberFormat));
					break;
				case PlaneType.YZ:
					w.WriteAttributeString("ortho-plane-x-cm", orthoPlaneX_cm.ToString(numberFormat));
					break;
				default:
					w.WriteAttributeString("ortho-plane-y-cm", orthoPlaneY_cm.ToString(numberFormat));
					break;
				}
			}

			for(int i=0; i<MAX_SPLINES; i++) {
				if (spline[i].numControlPoints > 0) {
					w.WriteStartElement("spline");
					w.WriteAttributeString("name", splineName[i]);
					// bool.ToString writes "True" or "False", which is why the reader lowercases
					// this attribute before comparing.
					w.WriteAttributeString("dashed", isDashedSpline[i].ToString());

					// Points are written as space-separated "x y " pairs rounded to two decimals;
					// for example, (1.5, 2) gives "1.50 2.00 ". Finer coordinates do not survive a
					// save and reload.
					for(int j=0; j<spline[i].numControlPoints; j++) {
						Point2D p = spline[i].getControlPoint(j);
						w.WriteString(String.Format(numberFormat, "{0:0.00} {1:0.00} ", p.x, p.y));
					}
					w.WriteEndElement();
				}
			}

			w.WriteEndElement();

			return true;
		}

		public bool readFromXmlFile(XmlElement root) {
			// Resetting first means any field absent from the element keeps its default, and
			// curves left from an earlier load are cleared.
			reset();
			used = true;

			description = root.GetAttribute("desc");
			string planeStr = root.GetAttribute("plane");
			// Any other plane value, including a missing attribute, becomes XZ.
			if (planeStr == "sagittal") planeType = PlaneType.XY;
			else if (planeStr == "coronal") planeType = PlaneType.YZ;
			else planeType = PlaneType.XZ;

			if (root.GetAttribute("oblique") == "true") {
				isOblique = true;
				// A missing or malformed number makes Double.Parse throw, and the message box is
				// shown. Values parsed before the failure stay, the rest keep their reset
				// defaults, and the method still returns true.
				try {
					switch(planeType) {
					case PlaneType.XY:
						obliquePlaneX_cm = Double.Parse(root.GetAttribute("oblique-plane-x-cm"), numberFormat);
						obliquePlaneY_cm = Double.Parse(root.GetAttribute("oblique-plane-y-cm"), numberFormat);
						obliqueAngleZ_deg = Double.Parse(root.GetAttribute("oblique-angle-deg"), numberFormat);
						break;
					case PlaneType.YZ:
						obliquePlaneY_cm = Double.Parse(root.GetAttribute("oblique-plane-y-cm"), numberFormat);
						obliquePlaneZ_cm = Double.Parse(root.GetAttribute("oblique-plane-z-cm"), numberFormat);
						obliqueAngleX_deg = Double.Parse(root.GetAttribute("oblique-angle-deg"), numberFormat);
						break;
					default:
						obliquePlaneX_cm = Double.Parse(root.GetAttribute("oblique-plane-x-cm"), numberFormat);
						obliquePlaneZ_cm = Double.Parse(root.GetAttribute("oblique-plane-z-cm"), numberFormat);
						obliqueAngleY_deg = Double.Parse(root.GetAttribute("oblique-angle-deg"), numberFormat);
						break;
					}
				} catch {
					MessageBox.Show("Invalid number format in the xml file!", "Error!");
				}
			} else {
				isOblique = false;
				try {
					switch(planeType) {
					case PlaneType.XY:
						orthoPlaneZ_cm = Double.Parse(root.GetAttribute("ortho-plane-z-cm"), numberFormat);
						break;
					case PlaneType.YZ:
						orthoPlaneX_cm = Double.Parse(root.GetAttribute("ortho-plane-x-cm"), numberFormat);
						break;
					default:
						orthoPlaneY_cm = Double.Parse(root.GetAttribute("ortho-plane-y-cm"), numberFormat);
						break;
					}
				} catch {
					MessageBox.Show("Invalid number format in the xml file!", "Error!");
				}
			}

			XmlNodeList nl = root.ChildNodes;
			// Child nodes fill the curve slots in order, and anything past MAX_SPLINES is ignored.
			// Each child is cast to XmlElement, so a non-element child such as a comment throws.
			for(int i=0; i<nl.Count && i<MAX_SPLINES; i++) {
				XmlElement xn = (XmlElement)nl[i];
				splineName[i] = xn.GetAttribute("name");
				if (xn.GetAttribute("dashed").ToLower() == "true")
					isDashedSpline[i] = true;
				else
					isDashedSpline[i] = false;
				In.OpenString(xn.InnerText);
				double x, y;
				// A point is added only when In.Done is true after both reads, and the loop ends
				// the first time it is false.
				do {
					x = In.ReadDouble();
					y = In.ReadDouble();
					if (In.Done) spline[i].addControlPoint(new Point2D(x, y));
				} while(In.Done);
				In.Close();
			}
			return true;
		}

		/// <summary>
		/// Every field is copied, including ones the current plane type does not use. Curves go
		/// through each slot's own copyTo into the target's existing slot, so the target must
		/// already hold MAX_SPLINES entries in each array, as the constructor builds them.
		/// </summary>
		public void copyTo(SliceView target) {
			target.planeType = planeType;
			target.isOblique = isOblique;
			target.used = used;

			target.description = description;
			target.orthoPlaneX_cm = orthoPlaneX_cm;
			target.orthoPlaneY_cm = orthoPlaneY_cm;
			target.orthoPlaneZ_cm = orthoPlaneZ_cm;

			target.obliquePlaneX_cm = obliquePlaneX_cm;
			target.obliquePlaneY_cm = obliquePlaneY_cm;
			target.obliquePlaneZ_cm = obliquePlaneZ_cm;
			target.obliqueAngleX_deg = obliqueAngleX_deg;
			target.obliqueAngleY_deg = obliqueAngleY_deg;
			target.obliqueAngleZ_deg = obliqueAngleZ_deg;

			for(int i=0; i<MAX_SPLINES; i++) {
				target.splineName[i] = splineName[i];
				target.isDashedSpline[i] = isDashedSpline[i];
				spline[i].copyTo(target.spline[i]);
			}
		}
	}
}
