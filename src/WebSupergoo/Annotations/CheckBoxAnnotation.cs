using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.Annotations
{
	public class CheckBoxAnnotation : WidgetAnnotation
	{
		public CheckBoxAnnotation(InteractiveForm form, string rect, bool selected)
			: base(form)
		{
			WidgetAnnotationElement wae = this.WidgetElement;
			wae.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), wae.Host);

			//Create a DictElement which will only contain the 2 (normal) appearance streams.
			DictElement<FormXObjectElement> normalAppearances = new DictElement<FormXObjectElement>(wae);
			// These keys are the on/off state names; EntryAS below must use one of them, since it
			// picks which appearance is drawn.
			normalAppearances["Yes"] = this.Form.YesCheckBoxAppearance;
			normalAppearances["Off"] = this.Form.OffCheckBoxAppearance;

			wae.EntryAP = new AppearanceElement(wae);
			wae.EntryAP.EntryN = normalAppearances;

			// set appearance charateristics (font stuff/border stuff)
			wae.EntryMK = new AppearanceCharacteristicsElement(wae);
			// The checked-state caption character is shared from the form, so it matches
			// YesCheckBoxAppearance.
			wae.EntryMK.EntryCA = this.Form.YesCheckBoxCharacter;

			// set the on/off-State to its proper value
			wae.EntryAS = selected ? "Yes" : "Off";
		}
	}
}
