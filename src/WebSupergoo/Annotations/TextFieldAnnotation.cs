/*
 * Creates a plain text-field widget annotation, setting only its rectangle, which is parsed from a
 * space-separated string.
 */
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;

namespace WebSupergoo.Annotations
{
	public class TextFieldAnnotation : WidgetAnnotation
	{
		public TextFieldAnnotation(InteractiveForm form, string rect)
			: base(form)
		{
			WidgetAnnotationElement wae = this.WidgetElement;
			wae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), wae.Host);
		}
	}
}
