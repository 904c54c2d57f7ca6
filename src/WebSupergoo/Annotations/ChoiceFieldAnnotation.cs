/*
 * Builds a choice-field widget annotation whose rectangle is parsed from a string, with a
 * one-component background and a three-component black border in its appearance characteristics.
 */
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class ChoiceFieldAnnotation : WidgetAnnotation
	{
		public ChoiceFieldAnnotation(InteractiveForm form, string rect)
			: base(form)
		{
			WidgetAnnotationElement wae = this.WidgetElement;
			wae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), wae.Host);
			wae.EntryMK = new AppearanceCharacteristicsElement(wae);
			wae.EntryMK.EntryBG = new double[] { 1.0 };
			wae.EntryMK.EntryBC = new double[] { 0.0, 0.0, 0.0 };
		}
	}
}
