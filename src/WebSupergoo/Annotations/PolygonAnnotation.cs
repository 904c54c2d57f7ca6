/*
 * Builds a polygon annotation from a flat list of vertex coordinates and from border and fill
 * colours. A cloudy border effect can be added afterwards. Rect is derived from the vertices
 * instead of being passed in.
 */
using System;
using WebSupergoo.ABCpdf11.Elements;
using System.Globalization;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class PolygonAnnotation : Annotation
	{
		public PolygonAnnotation(InteractiveForm form, string polygon, string borderColor, string fillColor)
			: base(form)
		{
			PolygonAnnotationElement pae = new PolygonAnnotationElement(this.AnnotationElement.Object);

			string[] coordinates = polygon.Split(' ');

			double[] points = Array.ConvertAll<string, double>(coordinates,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo); });

			pae.EntrySubtype = "Polygon";
			pae.EntryVertices = points;
			// Rect comes from InteractiveForm.GetBoundingRect over the parsed vertices, not from a
			// string the caller supplies.
			pae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(InteractiveForm.GetBoundingRect(points)), pae.Host);

			string[] borderColours = borderColor.Split(' ');

			double[] clr = Array.ConvertAll<string, double>(borderColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			pae.EntryC = clr;

			string[] fillColours = fillColor.Split(' ');

			double[] ec = Array.ConvertAll<string, double>(fillColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			pae.EntryIC = ec;

			this.AnnotationElement = pae;
		}

		public PolygonAnnotationElement PolygonElement
		{
			get { return (PolygonAnnotationElement)AnnotationElement; }
		}

		public double CloudyEffect
		{
			set
			{
				// Zero or negative intensities are ignored. A positive value creates the
				// border-effect dictionary if it is missing, then sets style C and the intensity
				// to that value.
				if (value > 0)
				{
					PolygonAnnotationElement ee = new PolygonAnnotationElement(this.AnnotationElement.Object);
					
					if (ee.EntryBE == null)
					{
						ee.EntryBE = new BorderEffectElement(ee);
					}

					ee.EntryBE.EntryS = "C";
					ee.EntryBE.EntryI = value;
				}
			}
		}
	}
}
