/*
 * Builds a push-button widget annotation: the widget gets a rectangle parsed from a string, a
 * one-component (gray) background and the caption as its appearance label.
 */
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;

namespace WebSupergoo.Annotations
{
	public class ButtonAnnotation : WidgetAnnotation
	{
		public ButtonAnnotation(InteractiveForm form, string rect, string caption)
			: base(form)
		{
			WidgetAnnotationElement wae = this.WidgetElement;
			wae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), wae.Host);
			wae.EntryMK = new AppearanceCharacteristicsElement(wae);
			wae.EntryMK.EntryBG = new double[] { 0.75293 };
			wae.EntryMK.EntryCA = caption;
		}
	}
}
