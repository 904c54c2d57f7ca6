// Stand-in for ABCpdf 11 (WebSupergoo), which no registry serves: typed views of PDF dictionaries.
// A value set through a view is in the document; an element set as a value is written as a reference
// when it views an indirect object, inline otherwise.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.ABCpdf11.Elements
{
	public class Element
	{
		public Element(Atom atom, IndirectObject host)
		{
			Atom = atom;
			Host = host;
		}

		protected Element(IndirectObject obj) : this(obj.Atom, obj)
		{
			Object = obj;
		}

		protected Element(Element host) : this(new DictAtom(), host.Host) { }

		public IndirectObject Host { get; private set; }
		public IndirectObject Object { get; private set; }
		public Atom Atom { get; private set; }

		internal Atom Value
		{
			get { return Object != null ? new RefAtom(Object.ID) : Atom; }
		}

		internal DictAtom Dict
		{
			get { return (DictAtom)Atom; }
		}

		internal string GetName(string key) { return (Dict[key] as NameAtom)?.Text; }
		internal void SetName(string key, string value) { Dict[key] = value == null ? null : new NameAtom(value); }
		internal string GetText(string key) { return (Dict[key] as StringAtom)?.Text; }
		internal void SetText(string key, string value) { Dict[key] = value == null ? null : new StringAtom(value); }
		internal double GetNum(string key) { return (Dict[key] as NumAtom)?.Num ?? 0; }
		internal void SetNum(string key, double value) { Dict[key] = new NumAtom(value); }
		internal double[] GetNums(string key) { return (Dict[key] as ArrayAtom)?.Items.Select(a => ((NumAtom)a).Num).ToArray(); }
		internal void SetNums<T>(string key, IEnumerable<T> value) { Dict[key] = value == null ? null : new ArrayAtom(value.Select(v => (Atom)new NumAtom(System.Convert.ToDouble(v)))); }
		internal void Set(string key, Element value) { Dict[key] = value?.Value; }

		// a view of the stored value; a reference is followed to its object
		internal T Get<T>(string key) where T : Element
		{
			Atom atom = Dict[key];
			if (atom == null)
				return null;
			IndirectObject obj = atom is RefAtom ? Host.Soup[((RefAtom)atom).ID] : null;
			Element view = (Element)FormatterServices.GetUninitializedObject(typeof(T));
			view.Atom = obj != null ? obj.Atom : atom;
			view.Host = obj ?? Host;
			view.Object = obj;
			return (T)view;
		}
	}

	public class ArrayElement<T> : Element where T : Element
	{
		public ArrayElement() : base(new ArrayAtom(), null) { }
		public ArrayElement(Element host) : base(new ArrayAtom(), host.Host) { }
		public ArrayElement(Atom atom, IndirectObject host) : base(atom, host) { }

		public void Add(T item)
		{
			((ArrayAtom)Atom).Items.Add(item.Value);
		}
	}

	public class DictElement<T> : Element where T : Element
	{
		public DictElement(Element host) : base(host) { }

		public T this[string key]
		{
			set { Set(key, value); }
		}
	}

	// an element with a /Type and a /Subtype
	public class TypedElement : Element
	{
		protected TypedElement(IndirectObject obj) : base(obj) { }
		protected TypedElement(Element host) : base(host) { }

		public string EntryType { get { return GetName("Type"); } set { SetName("Type", value); } }
		public string EntrySubtype { get { return GetName("Subtype"); } set { SetName("Subtype", value); } }
	}

	public class AnnotationElement : TypedElement
	{
		public AnnotationElement(IndirectObject obj) : base(obj) { }

		public RectangleElement EntryRect { get { return Get<RectangleElement>("Rect"); } set { Set("Rect", value); } }
		public double[] EntryC { get { return GetNums("C"); } set { SetNums("C", value); } }
		public PageObjectElement EntryP { get { return Get<PageObjectElement>("P"); } set { Set("P", value); } }
		public string EntryContents { get { return GetText("Contents"); } set { SetText("Contents", value); } }
		public AppearanceElement EntryAP { get { return Get<AppearanceElement>("AP"); } set { Set("AP", value); } }
	}

	// the border style and interior colour of the geometric markup annotations
	public class GeometryAnnotationElement : AnnotationElement
	{
		public GeometryAnnotationElement(IndirectObject obj) : base(obj) { }

		public BorderStyleElement EntryBS { get { return Get<BorderStyleElement>("BS"); } set { Set("BS", value); } }
		public double[] EntryIC { get { return GetNums("IC"); } set { SetNums("IC", value); } }
	}

	public class CircleAnnotationElement : GeometryAnnotationElement
	{
		public CircleAnnotationElement(IndirectObject obj) : base(obj) { }
	}

	public class SquareAnnotationElement : GeometryAnnotationElement
	{
		public SquareAnnotationElement(IndirectObject obj) : base(obj) { }
	}

	public class LineAnnotationElement : GeometryAnnotationElement
	{
		public LineAnnotationElement(IndirectObject obj) : base(obj) { }

		public double[] EntryL { get { return GetNums("L"); } set { SetNums("L", value); } }
		public string[] EntryLE { set { Dict["LE"] = value == null ? null : new ArrayAtom(value.Select(v => (Atom)new NameAtom(v))); } }
		public bool EntryCap { get { return (Dict["Cap"] as BoolAtom)?.Value ?? false; } set { Dict["Cap"] = new BoolAtom(value); } }
		public Element EntryRC { get { return Get<Element>("RC"); } set { Set("RC", value); } }
	}

	public class PolygonAnnotationElement : GeometryAnnotationElement
	{
		public PolygonAnnotationElement(IndirectObject obj) : base(obj) { }

		public double[] EntryVertices { get { return GetNums("Vertices"); } set { SetNums("Vertices", value); } }
		public BorderEffectElement EntryBE { get { return Get<BorderEffectElement>("BE"); } set { Set("BE", value); } }
	}

	public class PolylineAnnotationElement : AnnotationElement
	{
		public PolylineAnnotationElement(IndirectObject obj) : base(obj) { }

		public double[] EntryVertices { get { return GetNums("Vertices"); } set { SetNums("Vertices", value); } }
	}

	public class RubberStampAnnotationElement : AnnotationElement
	{
		public RubberStampAnnotationElement(IndirectObject obj) : base(obj) { }
	}

	public class WidgetAnnotationElement : AnnotationElement
	{
		public WidgetAnnotationElement(IndirectObject obj) : base(obj) { }

		public AppearanceCharacteristicsElement EntryMK { get { return Get<AppearanceCharacteristicsElement>("MK"); } set { Set("MK", value); } }
		public string EntryAS { get { return GetName("AS"); } set { SetName("AS", value); } }
	}

	public class D3DAnnotationElement : AnnotationElement
	{
		public D3DAnnotationElement(IndirectObject obj) : base(obj) { }

		public D3DActivationElement Entry3DA { get { return Get<D3DActivationElement>("3DA"); } set { Set("3DA", value); } }
		public D3DStreamElement Entry3DD { get { return Get<D3DStreamElement>("3DD"); } set { Set("3DD", value); } }
	}

	public class D3DActivationElement : Element
	{
		public D3DActivationElement(Atom atom, IndirectObject host) : base(atom, host) { }
	}

	public class BorderStyleElement : Element
	{
		public BorderStyleElement(Element host) : base(host) { }

		public double EntryW { get { return GetNum("W"); } set { SetNum("W", value); } }
		public string EntryS { get { return GetName("S"); } set { SetName("S", value); } }
		public ArrayElement<Element> EntryD { get { return Get<ArrayElement<Element>>("D"); } set { Set("D", value); } }
	}

	public class BorderEffectElement : Element
	{
		public BorderEffectElement(Element host) : base(host) { }

		public string EntryS { get { return GetName("S"); } set { SetName("S", value); } }
		public double EntryI { get { return GetNum("I"); } set { SetNum("I", value); } }
	}

	public class RectangleElement : Element
	{
		public RectangleElement(ArrayAtom atom, IndirectObject host) : base(atom, host) { }
	}

	public class AppearanceElement : Element
	{
		public AppearanceElement(Element host) : base(host) { }

		public Element EntryN { get { return Get<Element>("N"); } set { Set("N", value); } }
	}

	public class AppearanceCharacteristicsElement : Element
	{
		public AppearanceCharacteristicsElement(Element host) : base(host) { }

		public double[] EntryBG { get { return GetNums("BG"); } set { SetNums("BG", value); } }
		public double[] EntryBC { get { return GetNums("BC"); } set { SetNums("BC", value); } }
		public string EntryCA { get { return GetText("CA"); } set { SetText("CA", value); } }
	}

	public class FormXObjectElement : Element
	{
		public FormXObjectElement(IndirectObject obj) : base(obj) { }
	}

	public class EmbeddedFileStreamElement : TypedElement
	{
		public EmbeddedFileStreamElement(StreamObject obj) : base(obj) { }

		public EmbeddedFileParameterElement EntryParams { get { return Get<EmbeddedFileParameterElement>("Params"); } set { Set("Params", value); } }
	}

	public class EmbeddedFileParameterElement : Element
	{
		public EmbeddedFileParameterElement(Element host) : base(host) { }

		public int EntrySize { get { return (int)GetNum("Size"); } set { SetNum("Size", value); } }
		public string EntryModDate { get { return GetText("ModDate"); } set { SetText("ModDate", value); } }
		public string EntryCreationDate { get { return GetText("CreationDate"); } set { SetText("CreationDate", value); } }
	}

	public class PageObjectElement : Element
	{
		public PageObjectElement(IndirectObject obj) : base(obj) { }

		public ArrayElement<AnnotationElement> EntryAnnots { get { return Get<ArrayElement<AnnotationElement>>("Annots"); } set { Set("Annots", value); } }
	}

	public class CatalogElement : Element
	{
		public CatalogElement(IndirectObject obj) : base(obj) { }

		public AcroFormElement EntryAcroForm { get { return Get<AcroFormElement>("AcroForm"); } set { Set("AcroForm", value); } }
	}

	public class AcroFormElement : Element
	{
		public AcroFormElement(Element host) : base(host) { }

		public ArrayElement<FieldElement> EntryFields { get { return Get<ArrayElement<FieldElement>>("Fields"); } set { Set("Fields", value); } }
		public string EntryDA { get { return GetText("DA"); } set { SetText("DA", value); } }
		public Element EntryDR { get { return Get<Element>("DR"); } set { Set("DR", value); } }
	}

	public class FieldElement : Element
	{
		public FieldElement(IndirectObject obj) : base(obj) { }

		public ArrayElement<FieldElement> EntryKids { get { return Get<ArrayElement<FieldElement>>("Kids"); } set { Set("Kids", value); } }
		public FieldElement EntryParent { get { return Get<FieldElement>("Parent"); } set { Set("Parent", value); } }
		public string EntryT { get { return GetText("T"); } set { SetText("T", value); } }
		public string EntryFT { get { return GetName("FT"); } set { SetName("FT", value); } }
		public Element EntryV { get { return Get<Element>("V"); } set { Set("V", value); } }
		public Element EntryDV { get { return Get<Element>("DV"); } set { Set("DV", value); } }
		public ArrayElement<Element> EntryOpt { get { return Get<ArrayElement<Element>>("Opt"); } set { Set("Opt", value); } }
		public int EntryFf { get { return (int)GetNum("Ff"); } set { SetNum("Ff", value); } }
	}

	public class ComboFieldElement : FieldElement
	{
		public ComboFieldElement(IndirectObject obj) : base(obj) { }

		public int[] EntryI { set { SetNums("I", value); } }
	}

	public class D3DViewElement : TypedElement
	{
		public D3DViewElement(Element host) : base(host) { }

		public string EntryXN { get { return GetText("XN"); } set { SetText("XN", value); } }
		public string EntryIN { get { return GetText("IN"); } set { SetText("IN", value); } }
		public D3DBackgroundElement EntryBG { get { return Get<D3DBackgroundElement>("BG"); } set { Set("BG", value); } }
		public RenderModeElement EntryRM { get { return Get<RenderModeElement>("RM"); } set { Set("RM", value); } }
		public D3DLightingSchemeElement EntryLS { get { return Get<D3DLightingSchemeElement>("LS"); } set { Set("LS", value); } }
		public ProjectionElement EntryP { get { return Get<ProjectionElement>("P"); } set { Set("P", value); } }
		public double EntryCO { get { return GetNum("CO"); } set { SetNum("CO", value); } }
		public List<double> EntryC2W { set { SetNums("C2W", value); } }
		public string EntryMS { get { return GetName("MS"); } set { SetName("MS", value); } }
	}

	public class D3DBackgroundElement : TypedElement
	{
		public D3DBackgroundElement(Element host) : base(host) { }

		public string EntryCS { get { return GetName("CS"); } set { SetName("CS", value); } }
		public List<double> EntryC { set { SetNums("C", value); } }
	}

	public class RenderModeElement : TypedElement
	{
		public RenderModeElement(Element host) : base(host) { }
	}

	public class D3DLightingSchemeElement : TypedElement
	{
		public D3DLightingSchemeElement(Element host) : base(host) { }
	}

	public class ProjectionElement : TypedElement
	{
		public ProjectionElement(Element host) : base(host) { }

		public double EntryFOV { get { return GetNum("FOV"); } set { SetNum("FOV", value); } }
		public Element EntryPS { get { return Get<Element>("PS"); } set { Set("PS", value); } }
	}

	public class D3DStreamElement : Element
	{
		public D3DStreamElement(D3DStream obj) : base(obj) { }

		public ArrayElement<D3DViewElement> EntryVA { get { return Get<ArrayElement<D3DViewElement>>("VA"); } set { Set("VA", value); } }
		public Element EntryDV { get { return Get<Element>("DV"); } set { Set("DV", value); } }
	}
}
