/*
 * Builds a rubber-stamp annotation whose appearance is drawn on a temporary page of the document
 * and turned into a form XObject. The constructor keeps the caller's rectangle height and
 * recalculates its width from the aspect ratio of the drawn stamp. GenerateAppearanceStream saves
 * the Doc drawing state, draws the stamp, deletes the page and then restores that state.
 */
using System;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.Annotations
{
	public class StampAnnotation : Annotation
	{
		public StampAnnotation(InteractiveForm form, string rect, string caption, string color)
			: base(form)
		{
			Double ratio;
			FormXObject stampAP = GenerateAppearanceStream(form.Doc, caption, color, out ratio);

			XRect uncorrectedRect = new XRect(rect);
			// Example: a stamp 200 units wide and 44 tall has a ratio of about 4.55, so a
			// requested height of 22 gives a width of about 100.
			uncorrectedRect.Width = uncorrectedRect.Height * ratio;

			RubberStampAnnotationElement rae = new RubberStampAnnotationElement(AnnotationElement.Object);
			rae.EntrySubtype = "Stamp";
			rae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(uncorrectedRect), rae.Host);
			rae.EntryContents = caption;
			rae.EntryAP = new AppearanceElement(rae);
			rae.EntryAP.EntryN = new FormXObjectElement(stampAP);

			this.AnnotationElement = rae;
		}

		public RubberStampAnnotationElement StampElement
		{
			get { return (RubberStampAnnotationElement)this.AnnotationElement; }
		}

		private FormXObject GenerateAppearanceStream(Doc doc, string caption, string color, out Double aspectRatio)
		{
			int previousPage = doc.Page;
			string previousRect = doc.Rect.String;
			double previousWidth = doc.Width;
			string previousColor = doc.Color.String;
			int previousFont = doc.Font;
			int previousFontSize = doc.FontSize;
			double previousCharSpacing = doc.TextStyle.CharSpacing;
			int previousAlpha = doc.Color.Alpha;

			doc.Page = doc.AddPage();
			doc.Rect.String = "0 0 600 44";
			doc.Color.String = color;
			doc.Font = doc.AddFont("Helvetica-BoldOblique");
			doc.FontSize = 28;
			doc.Pos.String = "10 35";
			doc.TextStyle.CharSpacing = -1;
			int textID = doc.AddText(caption);
			// The stamp width is the measured text width plus 23, and the height stays fixed at
			// 44.
			doc.Rect.Width = 23 + (new XRect(doc.GetInfo(textID, "Rect"))).Width;

			doc.FrameRect(10, 10, true);

			doc.Color.Alpha = 25;
			doc.FillRect(10, 10);

			doc.Color.Alpha = previousAlpha;
			Page page = (Page)doc.ObjectSoup[doc.Page];
			page.MediaBox = doc.Rect;
			FormXObject fxo = page.MakeFormXObject();
			doc.Delete(doc.Page);

			// The ratio must be taken before doc.Rect is restored; after that, Rect would describe
			// the caller's rectangle.
			aspectRatio = doc.Rect.Width / doc.Rect.Height;

			doc.Page = previousPage;
			doc.Rect.String = previousRect;
			doc.Width = previousWidth;
			doc.Color.String = previousColor;
			doc.FontSize = previousFontSize;
			doc.Font = previousFont;
			doc.TextStyle.CharSpacing = previousCharSpacing;
			doc.Color.Alpha = previousAlpha;

			return fxo;
		}
	}
}
