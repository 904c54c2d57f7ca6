/*
 * Builds a circle annotation from a rectangle string and two space-separated colour strings. The
 * base annotation's object is wrapped in a circle element, filled in and stored back as
 * AnnotationElement, so the CircleElement cast succeeds.
 */
using System;
using System.Globalization;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class CircleAnnotation : Annotation
	{
		public CircleAnnotation(InteractiveForm form, string rect, string borderColor, string fillColor)
			: base(form)
		{
			CircleAnnotationElement cae = new CircleAnnotationElement(this.AnnotationElement.Object);
			cae.EntrySubtype = "Circle";
			cae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new WebSupergoo.ABCpdf11.XRect(rect)), cae.Host);

			string[] borderColours = borderColor.Split(' ');

			// Each token is parsed with the invariant culture and divided by 255, so "255 128 0"
			// becomes 1, about 0.502 and 0; a token that is not a number throws.
			double[] clr = Array.ConvertAll<string, double>(borderColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			cae.EntryC = clr;	

			string[] fillColours = fillColor.Split(' ');

			double[] ec = Array.ConvertAll<string, double>(fillColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			cae.EntryIC = ec;

			this.AnnotationElement = cae;
		}

		public CircleAnnotationElement CircleElement
		{
			get { return (CircleAnnotationElement)AnnotationElement; }
		}
	}
}
