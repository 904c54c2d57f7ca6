/*
 * Builds a line annotation and offers setters for its end styles, caption, rich-text caption and
 * interior colour. Each setter wraps the same underlying object in a new line element, so its
 * writes land on the stored annotation.
 */
using System;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11;
using System.Globalization;

namespace WebSupergoo.Annotations
{
	public class LineAnnotation : Annotation
	{
		public LineAnnotation(InteractiveForm form, string line, string color)
			: base(form)
		{
			LineAnnotationElement lae = new LineAnnotationElement(this.AnnotationElement.Object);
			lae.EntrySubtype = "Line";
			lae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(line)), lae.Host);

			// The same four-number string is used for both Rect and L, so "10 20 110 20" gives L =
			// [10, 20, 110, 20].
			string[] coordinates = line.Split(' ');

			double[] val = Array.ConvertAll<string, double>(coordinates,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo); });

			lae.EntryL = val;

			string[] colours = color.Split(' ');

			double[] c = Array.ConvertAll<string, double>(colours,
			delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

			lae.EntryC = c;

			this.AnnotationElement = lae;
		}

		public LineAnnotationElement LineElement
		{
			get { return (LineAnnotationElement)AnnotationElement; }
		}

		public string LineEndingsStyle
		{
			set
			{
				string[] endStyles = value.Split(' ');

				// Only a pair of end styles is written; any other token count leaves LE unchanged
				// and raises no error.
				if (endStyles.Length == 2)
				{
					LineAnnotationElement le = new LineAnnotationElement(this.AnnotationElement.Object);

					le.EntryLE = endStyles;
				}
			}
		}

		public string Caption
		{
			set
			{
				LineAnnotationElement le = new LineAnnotationElement(this.AnnotationElement.Object);

				le.EntryCap = value != null; // So that the text appears above the line
				le.EntryContents = value;
			}
		}

		public string RichTextCaption
		{
			set
			{
				LineAnnotationElement le = new LineAnnotationElement(this.AnnotationElement.Object);

				// Cap is set true whenever a caption is given; null sets it false.
				le.EntryCap = value != null;
				le.EntryRC = new Element(new StringAtom(value), le.Host); // This text displayed instead of Contents
			}
		}

		public string FillColor
		{
			set
			{
				LineAnnotationElement le = new LineAnnotationElement(this.AnnotationElement.Object);

				string[] colours = value.Split(' ');

				// The colour components are divided by 255, the same as the constructor's stroke
				// colour.
				double[] c = Array.ConvertAll<string, double>(colours,
				delegate(string s) { return Double.Parse(s, NumberFormatInfo.InvariantInfo) / 255.0; });

				le.EntryIC = c;
			}
		}
	}
}
