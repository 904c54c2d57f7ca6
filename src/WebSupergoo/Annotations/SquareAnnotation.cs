/*
 * Builds a square annotation from a rectangle string with border (C) and interior (IC) colours. A
 * typed square element is placed over the base annotation's object and assigned back, so the
 * SquareElement cast succeeds.
 */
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
			SquareAnnotationElement sae = new SquareAnnotationElement(this.AnnotationElement.Object);
			sae.EntrySubtype = "Square";
			sae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new WebSupergoo.ABCpdf11.XRect(rect)), sae.Host);

			string[] borderColours = borderColor.Split(' ');

			double[] clr = Array.ConvertAll<string, double>(borderColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			sae.EntryC = clr;		

			string[] fillColours = fillColor.Split(' ');

			// Fill components are divided by 255, so "0 0 255" gives 0, 0 and 1. The number of
			// tokens sets how many components the colour has.
			double[] ec = Array.ConvertAll<string, double>(fillColours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			sae.EntryIC = ec;

			this.AnnotationElement = sae;
		}

		public SquareAnnotationElement SquareElement
		{
			get { return (SquareAnnotationElement)AnnotationElement; }
		}
	}
}
