using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.Annotations
{
	public class InteractiveForm
	{
		public readonly Doc Doc;

		public readonly FormXObjectElement YesCheckBoxAppearance;
		public readonly FormXObjectElement OffCheckBoxAppearance;
		public readonly FormXObjectElement YesRadioBtnAppearance;
		public readonly FormXObjectElement OffRadioBtnAppearance;

		/// <summary>
		/// The check mark in ZapfDingbats.
		/// </summary>
		public readonly string YesCheckBoxCharacter = "4";

		public InteractiveForm(Doc doc)
		{
			Doc = doc;

			CatalogElement catalog = new CatalogElement(doc.ObjectSoup[doc.Root]);
			if (catalog.EntryAcroForm == null)
				catalog.EntryAcroForm = new AcroFormElement(catalog);
			if (catalog.EntryAcroForm.EntryFields == null)
				catalog.EntryAcroForm.EntryFields = new ArrayElement<FieldElement>(catalog);
			if (catalog.EntryAcroForm.EntryDA == null)
			{
				// the default appearance of variable text, in Helvetica of the field's height
				catalog.EntryAcroForm.EntryDA = "/Helv 0 Tf 0 g";
				catalog.EntryAcroForm.EntryDR = new Element(Atom.FromString("<</Font <</Helv " + doc.AddFont("Helvetica") + " 0 R>>>>"), catalog.Host);
			}

			YesCheckBoxAppearance = GenerateAppearanceStream(YesCheckBoxCharacter);
			OffCheckBoxAppearance = GenerateAppearanceStream(null);
			YesRadioBtnAppearance = GenerateAppearanceStream("l"); // a dot in ZapfDingbats
			OffRadioBtnAppearance = OffCheckBoxAppearance;
		}

		/// <summary>
		/// Makes a form field from its widget annotations.
		/// </summary>
		/// <param name="name">The full name; a dotted name puts the field under its parent field, a name ending in '.' adds a widget to an existing field.</param>
		/// <param name="type">The field type: Tx, Btn or Ch.</param>
		/// <param name="flags">The field flags, such as radio (1 &lt;&lt; 15), push button (1 &lt;&lt; 16) or combo (1 &lt;&lt; 17).</param>
		/// <param name="widgets">One widget is the field itself; several (a radio group) or none (a parent field) get a field dictionary of their own.</param>
		public FormField AddField(string name, string type, int flags, params WidgetAnnotation[] widgets)
		{
			foreach (WidgetAnnotation widget in widgets)
				new FieldElement(widget.WidgetElement.Object).EntryFT = type;

			FormField field;
			if (widgets.Length == 1)
				field = new FormField(this, name, widgets[0]);
			else
				field = new FormField(this, name, Doc.AddObject("<<>>"), new List<WidgetAnnotation>(widgets));

			if (flags != 0)
				field.FieldElement.EntryFf = flags;
			return field;
		}

		/// <summary>
		/// Gets the rectangle around the x, y pairs.
		/// </summary>
		public static XRect GetBoundingRect(double[] points)
		{
			IEnumerable<double> xs = points.Where((p, i) => i % 2 == 0);
			IEnumerable<double> ys = points.Where((p, i) => i % 2 == 1);
			return new XRect(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", xs.Min(), ys.Min(), xs.Max(), ys.Max()));
		}

		private FormXObjectElement GenerateAppearanceStream(string character)
		{
			int previousPage = Doc.Page;
			string previousRect = Doc.Rect.String;
			int previousFont = Doc.Font;
			int previousFontSize = Doc.FontSize;

			Doc.Page = Doc.AddPage();
			Doc.Rect.String = "0 0 20 20";
			Doc.FrameRect(0, 0, true);
			if (character != null)
			{
				Doc.Font = Doc.AddFont("ZapfDingbats");
				Doc.FontSize = 16;
				Doc.Pos.String = "3 18";
				Doc.AddText(character);
			}

			Page page = (Page)Doc.ObjectSoup[Doc.Page];
			page.MediaBox = Doc.Rect;
			FormXObject fxo = page.MakeFormXObject();
			Doc.Delete(Doc.Page);

			Doc.Page = previousPage;
			Doc.Rect.String = previousRect;
			Doc.Font = previousFont;
			Doc.FontSize = previousFontSize;

			return new FormXObjectElement(fxo);
		}
	}
}
