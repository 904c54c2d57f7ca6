using System;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Atoms;
using System.Globalization;

namespace WebSupergoo.Annotations
{
	public class SquareAnnotation : Annotation
	{
		public SquareAnnotation(InteractiveForm form, string rect, string borderColor, string fillColor)
			: base(form)
		{
			SquareAnnotationElement cae = new SquareAnnotationElement(this.AnnotationElement.Object);
			cae.EntrySubtype = "Square";
			cae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new WebSupergoo.ABCpdf11.XRect(rect)), cae.Host);

			string[] borderColours = borderColor.Split(' ');

			double[] clr = Array.ConvertAll<string, double>(borderColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			cae.EntryC = clr;		

			string[] endColours = fillColor.Split(' ');

			double[] ec = Array.ConvertAll<string, double>(endColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			cae.EntryIC = ec;

			this.AnnotationElement = cae;
		}

		public SquareAnnotationElement PolylineElement
		{
			get { return (SquareAnnotationElement)AnnotationElement; }
		}
	}
}
