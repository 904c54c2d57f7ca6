using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class RadioButtonAnnotation : WidgetAnnotation
	{
		public RadioButtonAnnotation(InteractiveForm form, string rect, string inName, bool selected)
			: base(form)
		{
			WidgetAnnotationElement wae = this.WidgetElement;
			wae.EntrySubtype = "Widget";
			wae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), wae.Host);

			// set the back color
			wae.EntryMK = new AppearanceCharacteristicsElement(wae);
			// One-component arrays are gray levels: a black border and a white background.
			wae.EntryMK.EntryBC = new double[] { 0.0 };
			wae.EntryMK.EntryBG = new double[] { 1.0 };

			// set the on/off-State to its proper value
			wae.EntryAS = selected ? inName : "Off";

			//Create a DictElement which will only contain the 2 (normal) appearance streams.
			DictElement<FormXObjectElement> normalAppearences = new DictElement<FormXObjectElement>(wae);
			// If inName were "Off", the next line would overwrite this entry and leave a single
			// appearance.
			normalAppearences[inName] = this.Form.YesRadioBtnAppearance;
			normalAppearences["Off"] = this.Form.OffRadioBtnAppearance;

			wae.EntryAP = new AppearanceElement(wae);
			wae.EntryAP.EntryN = normalAppearences;
		}
	}
}
