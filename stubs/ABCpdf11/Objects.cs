// Stand-in for ABCpdf 11 (WebSupergoo), which no registry serves: the indirect objects of a document.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using WebSupergoo.ABCpdf11.Atoms;

namespace WebSupergoo.ABCpdf11.Objects
{
	public class ObjectSoup
	{
		// indexed by object id; id 0 and deleted objects are null
		internal readonly List<IndirectObject> Items = new List<IndirectObject> { null };

		public IndirectObject this[int id]
		{
			get { return id > 0 && id < Items.Count ? Items[id] : null; }
		}
	}

	public class IndirectObject
	{
		internal readonly ObjectSoup Soup;
		internal readonly Atom Atom;

		internal IndirectObject(ObjectSoup soup, Atom atom, int id = 0)
		{
			Soup = soup;
			Atom = atom;
			ID = id;
			if (id == 0)
			{
				ID = soup.Items.Count;
				soup.Items.Add(this);
			}
		}

		public int ID { get; private set; }

		internal DictAtom Dict
		{
			get { return (DictAtom)Atom; }
		}

		internal virtual void WriteTo(Stream stream)
		{
			byte[] text = Atom.Latin1.GetBytes(Atom.ToString());
			stream.Write(text, 0, text.Length);
		}

		public override string ToString()
		{
			return Atom.ToString();
		}
	}

	public class StreamObject : IndirectObject
	{
		internal byte[] Data = new byte[0];

		internal StreamObject(ObjectSoup soup) : base(soup, new DictAtom()) { }

		public StreamObject(ObjectSoup soup, string path) : this(soup)
		{
			Data = File.ReadAllBytes(path);
		}

		public int Length
		{
			get { return Data.Length; }
		}

		// zlib data: header, deflate, Adler-32
		public void CompressFlate()
		{
			MemoryStream zlib = new MemoryStream();
			zlib.Write(new byte[] { 0x78, 0x9C }, 0, 2);
			using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
				deflate.Write(Data, 0, Data.Length);
			uint a = 1, b = 0;
			foreach (byte x in Data)
			{
				a = (a + x) % 65521;
				b = (b + a) % 65521;
			}
			zlib.Write(new byte[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a }, 0, 4);
			Data = zlib.ToArray();
			Dict["Filter"] = new NameAtom("FlateDecode");
		}

		internal override void WriteTo(Stream stream)
		{
			Dict["Length"] = new NumAtom(Data.Length);
			base.WriteTo(stream);
			byte[] start = Atom.Latin1.GetBytes("\nstream\n"), end = Atom.Latin1.GetBytes("\nendstream");
			stream.Write(start, 0, start.Length);
			stream.Write(Data, 0, Data.Length);
			stream.Write(end, 0, end.Length);
		}
	}

	public class FormXObject : StreamObject
	{
		internal FormXObject(ObjectSoup soup, XRect bbox, Atom resources, byte[] content) : base(soup)
		{
			Dict["Type"] = new NameAtom("XObject");
			Dict["Subtype"] = new NameAtom("Form");
			Dict["BBox"] = ArrayAtom.FromXRect(bbox);
			Dict["Resources"] = resources;
			Data = content;
		}
	}

	public class Page : IndirectObject
	{
		internal readonly StreamObject Content;

		internal Page(ObjectSoup soup, int pages)
			: base(soup, Atom.FromString("<</Type /Page /Parent " + pages + " 0 R /MediaBox [0 0 612 792] /Resources <<>>>>"))
		{
			Content = new StreamObject(soup);
			Dict["Contents"] = new RefAtom(Content.ID);
		}

		public XRect MediaBox
		{
			get { return new XRect(Dict["MediaBox"].ToString()); }
			set { Dict["MediaBox"] = ArrayAtom.FromXRect(value); }
		}

		public FormXObject MakeFormXObject()
		{
			return new FormXObject(Soup, MediaBox, Dict["Resources"], Content.Data);
		}

		// the named resource dictionary (Font, ExtGState) of the page, made when missing
		internal DictAtom Resources(string kind)
		{
			DictAtom resources = (DictAtom)Dict["Resources"];
			if (resources[kind] == null)
				resources[kind] = new DictAtom();
			return (DictAtom)resources[kind];
		}

		internal void Draw(string operators)
		{
			Content.Data = Content.Data.Concat(Atom.Latin1.GetBytes(operators + "\n")).ToArray();
		}
	}

	public class Annotation : IndirectObject
	{
		internal Annotation(ObjectSoup soup, Atom atom) : base(soup, atom) { }

		private double[] Nums(string key)
		{
			return Dict[key] == null ? null : Atom.Nums(Dict[key].ToString());
		}

		private static string Color(double[] color, string op)
		{
			if (color.Length == 1) op = op == "RG" ? "G" : "g";
			if (color.Length == 4) op = op == "RG" ? "K" : "k";
			return string.Join(" ", color.Select(Atom.Format)) + " " + op + " ";
		}

		// a plain normal appearance for Square, Circle, Line, Polygon and PolyLine, in page space
		public void UpdateAppearance()
		{
			string subtype = ((NameAtom)Dict["Subtype"])?.Text;
			double[] rect = Nums("Rect"), c = Nums("C"), ic = Nums("IC");
			double[] points = subtype == "Line" ? Nums("L") : Nums("Vertices");
			DictAtom bs = Dict["BS"] as DictAtom;
			double w = bs != null && bs["W"] != null ? ((NumAtom)bs["W"]).Num : 1;

			StringBuilder ops = new StringBuilder(Atom.Format(w) + " w ");
			if (bs != null && bs["D"] != null && (bs["S"] as NameAtom)?.Text == "D") ops.Append(bs["D"] + " 0 d ");
			if (c != null) ops.Append(Color(c, "RG"));
			if (ic != null) ops.Append(Color(ic, "rg"));
			if (subtype == "Square" || subtype == "Circle")
			{
				double h = w / 2, l = rect[0] + h, b = rect[1] + h, r = rect[2] - h, t = rect[3] - h;
				ops.Append(subtype == "Square" ? Doc.RoundRect(l, b, r, t, 0, 0) : Doc.RoundRect(l, b, r, t, (r - l) / 2, (t - b) / 2));
			}
			else if (points != null && (subtype == "Line" || subtype == "Polygon" || subtype == "PolyLine"))
			{
				for (int i = 0; i + 1 < points.Length; i += 2)
					ops.Append(Atom.Format(points[i]) + " " + Atom.Format(points[i + 1]) + (i == 0 ? " m " : " l "));
				if (subtype == "Polygon") ops.Append("h ");
			}
			else
				return;
			ops.Append(ic != null && subtype != "Line" && subtype != "PolyLine" ? "B" : "S");

			FormXObject ap = new FormXObject(Soup, new XRect(Dict["Rect"].ToString()), null, Atom.Latin1.GetBytes(ops.ToString()));
			DictAtom apDict = new DictAtom();
			apDict["N"] = new RefAtom(ap.ID);
			Dict["AP"] = apDict;
		}
	}

	// what Doc.Form gives: a view of a field's dictionary
	public class Field : IndirectObject
	{
		internal Field(IndirectObject field) : base(field.Soup, field.Atom, field.ID) { }
	}

	public class Form
	{
		private readonly ObjectSoup soup;
		private readonly int root;

		internal Form(ObjectSoup soup, int root)
		{
			this.soup = soup;
			this.root = root;
		}

		// the field whose partial names, joined by '.', make the full name; null when there is none
		public Field this[string name]
		{
			get
			{
				Atom acroForm = soup[root].Dict["AcroForm"];
				if (acroForm is RefAtom) acroForm = soup[((RefAtom)acroForm).ID].Atom;
				return acroForm == null ? null : Find(((DictAtom)acroForm)["Fields"] as ArrayAtom, "", name);
			}
		}

		private Field Find(ArrayAtom fields, string prefix, string name)
		{
			if (fields == null)
				return null;
			foreach (RefAtom reference in fields.Items.OfType<RefAtom>())
			{
				IndirectObject field = soup[reference.ID];
				StringAtom partial = field.Dict["T"] as StringAtom;
				if (partial == null)
					continue;
				if (prefix + partial.Text == name)
					return new Field(field);
				Field kid = Find(field.Dict["Kids"] as ArrayAtom, prefix + partial.Text + ".", name);
				if (kid != null)
					return kid;
			}
			return null;
		}
	}

	public class D3DStream : StreamObject
	{
		public D3DStream(ObjectSoup soup) : base(soup)
		{
			Dict["Type"] = new NameAtom("3D");
		}

		public void SetFile3D(string path)
		{
			Data = File.ReadAllBytes(path);
			Dict["Subtype"] = new NameAtom(path.EndsWith(".prc", StringComparison.OrdinalIgnoreCase) ? "PRC" : "U3D");
		}
	}
}
