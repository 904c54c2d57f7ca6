/*
 * Base class for form-field annotations. Each constructor wraps the base annotation's object in a
 * widget element with Subtype Widget and stores it back, so subclasses can use WidgetElement
 * without the cast failing.
 */
using System;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;

namespace WebSupergoo.Annotations
{
	public class WidgetAnnotation : Annotation
	{
		public WidgetAnnotation(InteractiveForm form)
			: base(form)
		{
			WidgetAnnotationElement wae = new WidgetAnnotationElement(AnnotationElement.Object);
			wae.EntrySubtype = "Widget";
			this.AnnotationElement = wae;
		}

		internal WidgetAnnotation(int id, InteractiveForm form, bool addToPage)
			: base(id, form, addToPage)
		{
			WidgetAnnotationElement wae = new WidgetAnnotationElement(AnnotationElement.Object);
			wae.EntrySubtype = "Widget";
			this.AnnotationElement = wae;
		}

		public WidgetAnnotationElement WidgetElement
		{
			get { return (WidgetAnnotationElement) AnnotationElement; }
		}
	}
}
