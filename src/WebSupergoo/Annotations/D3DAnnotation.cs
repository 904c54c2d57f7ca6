/*
 * Builds a PDF 3D annotation through the ABCpdf object model. The constructor creates the
 * annotation dictionary with subtype 3D, an activation dictionary and a placement rectangle.
 * SetOBJ then attaches a 3D data stream read from a file, along with two named views. SetOBJ must
 * follow construction because it fills Entry3DD on the element the constructor installed, and it
 * hosts the views in the document's current page object.
 */
using System;
using System.Collections.Generic;
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Objects;
using WebSupergoo.ABCpdf11.Elements;

namespace WebSupergoo.Annotations
{
	public class D3DAnnotation : Annotation
	{
		/// <summary>
		/// rect is parsed by XRect from its string form and gives the annotation's position on the
		/// page.
		/// </summary>
		public D3DAnnotation(InteractiveForm form, string rect)
			: base(form)
		{
			D3DAnnotationElement annotElem = new D3DAnnotationElement(AnnotationElement.Object);
			AnnotationElement = annotElem;

			annotElem.EntrySubtype = "3D";
			// Per the PDF 3D rules, /A /PV activates the annotation when the page becomes visible
			// and /D /PI deactivates it when the page becomes invisible.
			annotElem.Entry3DA = new D3DActivationElement(Atom.FromString("<</A /PV /D /PI>>"), annotElem.Host);
			annotElem.EntryRect = new RectangleElement(ArrayAtom.FromXRect(new XRect(rect)), annotElem.Host);
		}

		public void SetOBJ(string path)
		{
			// Both views and the view array are hosted in the page object chosen by Form.Doc.Page
			// at call time.
			PageObjectElement po = new PageObjectElement(Form.Doc.ObjectSoup[Form.Doc.Page]);

			// Default view: white background, solid rendering, CAD lighting and 45-degree
			// perspective at orbit distance 4. IN is the internal name that the default-view entry
			// below refers to.
			D3DViewElement view = new D3DViewElement(po);
			view.EntryType = "3DView";
			view.EntryXN = "Default (at 4 units distance)";
			view.EntryIN = "default_4";
			view.EntryBG = new D3DBackgroundElement(view);
			view.EntryBG.EntryType = "3DBG";
			view.EntryBG.EntrySubtype = "SC";
			view.EntryBG.EntryCS = "DeviceRGB";
			view.EntryBG.EntryC = new List<double>(new double[] { 1, 1, 1 }); // white
			view.EntryRM = new RenderModeElement(view);
			view.EntryRM.EntryType = "3DRenderMode";
			view.EntryRM.EntrySubtype = "Solid";
			view.EntryLS = new D3DLightingSchemeElement(view);
			view.EntryLS.EntryType = "3DLightingScheme";
			view.EntryLS.EntrySubtype = "CAD";
			view.EntryP = new ProjectionElement(view);
			view.EntryP.EntrySubtype = "P";
			view.EntryP.EntryFOV = 45.0;
			view.EntryP.EntryPS = new Element(Atom.FromString("/Min"), view.Host);
			view.EntryCO = 4.0;
			// Twelve numbers: three 3-component axis vectors, then the camera position, here
			// 0,0,4, which matches the orbit of 4.
			view.EntryC2W = new List<double>(new double[] { -1, 0, 0, 0, 1, 0, 0, 0, -1, 0, 0, 4 });
			view.EntryMS = "M";

			// Second view: dark grey background, solid wireframe and night lighting, with the
			// camera at 0,10,0 according to its matrix.
			D3DViewElement view2 = new D3DViewElement(po);
			view2.EntryType = "3DView";
			view2.EntryXN = "Top (at 10 units)";
			view2.EntryIN = "top_10";
			view2.EntryBG = new D3DBackgroundElement(view2);
			view2.EntryBG.EntryType = "3DBG";
			view2.EntryBG.EntrySubtype = "SC";
			view2.EntryBG.EntryCS = "DeviceRGB";
			view2.EntryBG.EntryC = new List<double>(new double[] { 0.1, 0.1, 0.1 });
			view2.EntryRM = new RenderModeElement(view2);
			view2.EntryRM.EntryType = "3DRenderMode";
			view2.EntryRM.EntrySubtype = "SolidWireframe";
			view2.EntryLS = new D3DLightingSchemeElement(view2);
			view2.EntryLS.EntryType = "3DLightingScheme";
			view2.EntryLS.EntrySubtype = "Night";
			view2.EntryP = new ProjectionElement(view2);
			view2.EntryP.EntrySubtype = "P"; // Perspective
			view2.EntryP.EntryFOV = 45.0;
			view2.EntryP.EntryPS = new Element(Atom.FromString("/Min"), view2.Host);
			view2.EntryCO = 10.0;
			view2.EntryC2W = new List<double>(new double[] { 1, 0, 0, 0, 0, 1, 0, -1, 0, 0, 10, 0 });
			view2.EntryMS = "M";

			// The stream object is created in the document's object soup and filled from the file
			// at path.
			D3DStream d3dStrm = new D3DStream(Form.Doc.ObjectSoup);
			d3dStrm.SetFile3D(path);
			D3DStreamElement d3dStrmElem = new D3DStreamElement(d3dStrm);
			d3dStrmElem.EntryVA = new ArrayElement<D3DViewElement>(po);
			d3dStrmElem.EntryVA.Add(view);
			d3dStrmElem.EntryVA.Add(view2);
			// The default view is chosen by internal name, so this must equal view's IN value
			// default_4.
			d3dStrmElem.EntryDV = new Element(new StringAtom("default_4"), po.Host);

			D3DElement.Entry3DD = d3dStrmElem;
		}

		/// <summary>
		/// Typed access to AnnotationElement; the cast holds while the constructor's element has
		/// not been replaced.
		/// </summary>
		public D3DAnnotationElement D3DElement
		{
			get { return (D3DAnnotationElement)AnnotationElement; }
		}
	}
}
