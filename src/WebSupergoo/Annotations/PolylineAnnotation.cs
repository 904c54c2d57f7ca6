/*
 * Builds a polyline annotation from a flat, space-separated list of vertex coordinates and a
 * border colour. Unlike the polygon, it takes no fill colour.
 */
using System;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11;
using System.Globalization;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class PolylineAnnotation : Annotation
	{
		public PolylineAnnotation(InteractiveForm form, string polygon, string borderColor)
			: base(form)
		{
			PolylineAnnotationElement pae = new PolylineAnnotationElement(this.AnnotationElement.Object);

			string[] coordinates = polygon.Split(' ');

			// Coordinates are parsed with the invariant culture, so "0 0 50 100" gives vertices
			// [0, 0, 50, 100]. Rect then comes from InteractiveForm.GetBoundingRect over these
			// points.
			double[] points = Array.ConvertAll<string, double>(coordinates,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo); });

			pae.EntrySubtype = "PolyLine";
			pae.EntryVertices = points;
			pae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(InteractiveForm.GetBoundingRect(points)), pae.Host);

			string[] borderColours = borderColor.Split(' ');

			double[] clr = Array.ConvertAll<string, double>(borderColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			pae.EntryC = clr;

			this.AnnotationElement = pae;
		}

		public PolylineAnnotationElement PolylineElement
		{
			get { return (PolylineAnnotationElement) AnnotationElement; }
		}
	}
}
