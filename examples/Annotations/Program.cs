/*
 * Builds a one-page PDF from a new Doc and its InteractiveForm. It places one of each markup
 * annotation, then registers form fields by name, type, flags and widget annotations, and saves to
 * args[0]. Shapes set their border, dash and fill properties before UpdateAppearance is called. A
 * model path in args[1] adds a 3D annotation.
 */
using System;
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.Annotations;

namespace Annotations
{
	// Writes a page with one of each markup annotation and form field: Annotations.exe OUT.pdf [MODEL.u3d]
	class Program
	{
		static void Main(string[] args)
		{
			Doc doc = new Doc();
			// AddPage only appends the page and returns its id; assigning that id to Page is what
			// makes it the current page.
			doc.Page = doc.AddPage();
			InteractiveForm form = new InteractiveForm(doc);

			// Rectangles are read as left bottom right top, the order XRect.String uses, so this
			// one is 150 wide and 90 high; colors are r g b from 0 to 255.
			SquareAnnotation square = new SquareAnnotation(form, "50 650 200 740", "255 0 0", "255 240 200");
			square.BorderWidth = 3;
			square.BorderStyle = "Dashed";
			square.BorderDash = "[6 3]";
			square.UpdateAppearance();

			CircleAnnotation circle = new CircleAnnotation(form, "250 650 400 740", "0 0 255", "200 220 255");
			circle.BorderWidth = 2;
			circle.UpdateAppearance();

			LineAnnotation line = new LineAnnotation(form, "450 650 560 740", "0 128 0");
			line.LineEndingsStyle = "OpenArrow Circle";
			line.FillColor = "0 128 0";
			line.Caption = "Puščica";
			line.BorderWidth = 2;
			line.UpdateAppearance();

			// Vertices are x y pairs, here five points closing into a polygon; the polyline below
			// gets four open points.
			PolygonAnnotation polygon = new PolygonAnnotation(form, "60 520 180 520 200 600 120 630 40 600", "128 0 128", "240 200 240");
			polygon.CloudyEffect = 1;
			polygon.UpdateAppearance();

			PolylineAnnotation polyline = new PolylineAnnotation(form, "250 520 300 610 350 530 400 620", "255 128 0");
			polyline.BorderWidth = 3;
			polyline.UpdateAppearance();

			new StampAnnotation(form, "450 540 560 580", "ODOBRENO", "0 128 0");

			// Field types are PDF's FT names (Tx text, Btn button, Ch choice), and EntryV sets the
			// field's V value, here the prefilled text.
			form.AddField("ime", "Tx", 0, new TextFieldAnnotation(form, "50 440 250 465")).FieldElement.EntryV = new Element(new StringAtom("Janez Novak"), null);
			// Added first, with no type or widget, as the parent named by the dotted name
			// adresa.ulica.
			form.AddField("adresa", null, 0);
			form.AddField("adresa.ulica", "Tx", 0, new TextFieldAnnotation(form, "50 400 250 425")).FieldElement.EntryV = new Element(new StringAtom("Glavna ulica 1"), null);
			form.AddField("soglasje", "Btn", 0, new CheckBoxAnnotation(form, "300 440 320 460", true));
			// Flag 1 << 15 (32768) is PDF's Radio bit, so the two widgets form one group with
			// export names banka and gotovina, the first switched on.
			form.AddField("placilo", "Btn", 1 << 15, new RadioButtonAnnotation(form, "300 400 320 420", "banka", true),
				new RadioButtonAnnotation(form, "340 400 360 420", "gotovina", false));
			// Flag 1 << 17 is PDF's Combo bit, making a drop-down; 1 << 16 on the button below is
			// the Pushbutton bit.
			FormField currency = form.AddField("valuta", "Ch", 1 << 17, new ChoiceFieldAnnotation(form, "400 440 500 465"));
			// The selected index 0 picks EUR, which matches the value set on the next line.
			currency.SetOptions(new string[] { "EUR", "USD" }, new int[] { 0 });
			currency.FieldElement.EntryV = new Element(new StringAtom("EUR"), null);
			form.AddField("poslji", "Btn", 1 << 16, new ButtonAnnotation(form, "400 395 500 425", "Pošlji"));

			if (args.Length > 1)
				new D3DAnnotation(form, "50 100 300 350").SetOBJ(args[1]);

			doc.Save(args[0]);
			Console.WriteLine("Shranjeno: " + args[0]);
		}
	}
}
