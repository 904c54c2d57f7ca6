// Stand-in for ABCpdf 11 (WebSupergoo), which no registry serves: the document, its drawing state and PDF output.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.ABCpdf11
{
	public class Doc
	{
		private readonly int pages;
		private readonly List<XRect> drawn = new List<XRect>();

		public Doc()
		{
			ObjectSoup = new ObjectSoup();
			pages = AddObject("<</Type /Pages /Kids [] /Count 0>>");
			Root = AddObject("<</Type /Catalog /Pages " + pages + " 0 R>>");
			Form = new Form(ObjectSoup, Root);
		}

		public ObjectSoup ObjectSoup { get; private set; }
		public int Root { get; private set; }
		public Form Form { get; private set; }
		public int Page { get; set; }
		public XRect Rect { get; } = new XRect("0 0 612 792");
		public double Width { get; set; } = 1;
		public XColor Color { get; } = new XColor();
		public int Font { get; set; }
		public int FontSize { get; set; } = 10;
		public XTextStyle TextStyle { get; } = new XTextStyle();
		public XPoint Pos { get; } = new XPoint();

		public int AddPage()
		{
			Page page = new Page(ObjectSoup, pages);
			DictAtom tree = ObjectSoup[pages].Dict;
			ArrayAtom kids = (ArrayAtom)tree["Kids"];
			kids.Items.Add(new RefAtom(page.ID));
			tree["Count"] = new NumAtom(kids.Items.Count);
			return page.ID;
		}

		public int AddObject(string text)
		{
			Atom atom = Atom.FromString(text);
			DictAtom dict = atom as DictAtom;
			if (dict != null && dict["Type"] is NameAtom && ((NameAtom)dict["Type"]).Text == "Annot")
				return new Annotation(ObjectSoup, atom).ID;
			return new IndirectObject(ObjectSoup, atom).ID;
		}

		public int AddFont(string name)
		{
			bool symbolic = name == "Symbol" || name == "ZapfDingbats";
			return AddObject("<</Type /Font /Subtype /Type1 /BaseFont /" + name + (symbolic ? "" : " /Encoding /WinAnsiEncoding") + ">>");
		}

		// draws on the current page in Color (with its Alpha) and Width; the id is for GetInfo
		private int Draw(string operators, XRect bounds)
		{
			Page page = (Page)ObjectSoup[Page];
			string state = "";
			if (Color.Alpha < 255)
			{
				string alpha = Atom.Format(Color.Alpha / 255.0);
				page.Resources("ExtGState")["GS" + Color.Alpha] = Atom.FromString("<</ca " + alpha + " /CA " + alpha + ">>");
				state = "/GS" + Color.Alpha + " gs ";
			}
			page.Draw("q " + state + Color.Operators + " " + Atom.Format(Width) + " w " + operators + " Q");
			drawn.Add(bounds);
			return drawn.Count;
		}

		// the text at Pos, the top left of its first line
		public int AddText(string text)
		{
			((Page)ObjectSoup[Page]).Resources("Font")["F" + Font] = new RefAtom(Font);
			// Width is estimated as 0.7 × FontSize per character plus spacing, unlike ABCpdf,
			// which measures text with the font's own glyph widths.
			double width = text.Length * (FontSize * 0.7 + TextStyle.CharSpacing);
			string operators = "BT /F" + Font + " " + FontSize + " Tf " + Atom.Format(TextStyle.CharSpacing) + " Tc "
				+ Atom.Format(Pos.X) + " " + Atom.Format(Pos.Y - FontSize * 0.8) + " Td " + StringAtom.Literal(text) + " Tj ET";
			XRect bounds = new XRect();
			bounds.String = string.Join(" ", new[] { Pos.X, Pos.Y - FontSize, Pos.X + width, Pos.Y }.Select(Atom.Format));
			return Draw(operators, bounds);
		}

		public string GetInfo(int id, string type)
		{
			// Answers only "Rect", for ids returned by AddText, FrameRect or FillRect, and gives
			// null for any other type, unlike ABCpdf, whose GetInfo reports many other properties.
			return type == "Rect" ? drawn[id - 1].String : null;
		}

		public int FrameRect(double rx, double ry, bool inset)
		{
			double d = inset ? Width / 2 : 0;
			return Draw(RoundRect(Rect.Left + d, Rect.Bottom + d, Rect.Right - d, Rect.Top - d, rx, ry) + "S", new XRect(Rect.String));
		}

		public int FillRect(double rx, double ry)
		{
			return Draw(RoundRect(Rect.Left, Rect.Bottom, Rect.Right, Rect.Top, rx, ry) + "f", new XRect(Rect.String));
		}

		// a rectangle path whose corners are quarter ellipses of radii rx, ry (Bezier constant 0.5523)
		internal static string RoundRect(double l, double b, double r, double t, double rx, double ry)
		{
			double k = 1 - 0.5523;
			double[] p = { l + rx, b, r - rx, b, r - rx * k, b, r, b + ry * k, r, b + ry, r, t - ry, r, t - ry * k, r - rx * k, t, r - rx, t,
				l + rx, t, l + rx * k, t, l, t - ry * k, l, t - ry, l, b + ry, l, b + ry * k, l + rx * k, b, l + rx, b };
			StringBuilder path = new StringBuilder();
			int i = 0;
			foreach (string op in new[] { "m", "l", "c", "l", "c", "l", "c", "l", "c" })
			{
				for (int n = op == "c" ? 3 : 1; n > 0; n--, i += 2)
					path.Append(Atom.Format(p[i]) + " " + Atom.Format(p[i + 1]) + " ");
				path.Append(op + " ");
			}
			return path + "h ";
		}

		public void Delete(int id)
		{
			Page page = ObjectSoup[id] as Page;
			if (page != null)
			{
				DictAtom tree = ObjectSoup[pages].Dict;
				ArrayAtom kids = (ArrayAtom)tree["Kids"];
				kids.Items.RemoveAll(kid => ((RefAtom)kid).ID == id);
				tree["Count"] = new NumAtom(kids.Items.Count);
				ObjectSoup.Items[page.Content.ID] = null;
			}
			ObjectSoup.Items[id] = null;
		}

		public void Save(string path)
		{
			using (FileStream file = File.Create(path))
			{
				Write(file, "%PDF-1.7\n%\u00E2\u00E3\u00CF\u00D3\n");
				StringBuilder xref = new StringBuilder("xref\n0 " + ObjectSoup.Items.Count + "\n0000000000 65535 f \n");
				foreach (IndirectObject obj in ObjectSoup.Items.Skip(1))
				{
					if (obj == null)
					{
						xref.Append("0000000000 65535 f \n");
						continue;
					}
					xref.Append(file.Position.ToString("D10") + " 00000 n \n");
					Write(file, obj.ID + " 0 obj\n");
					obj.WriteTo(file);
					Write(file, "\nendobj\n");
				}
				long start = file.Position;
				Write(file, xref + "trailer\n<</Size " + ObjectSoup.Items.Count + " /Root " + Root + " 0 R>>\nstartxref\n" + start + "\n%%EOF\n");
			}
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Atom.Latin1.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	public class XRect
	{
		internal double Left, Bottom, Right, Top;

		public XRect() { }

		public XRect(string text)
		{
			String = text;
		}

		// "left bottom right top", also as a PDF array "[l b r t]"
		public string String
		{
			get { return string.Join(" ", new[] { Left, Bottom, Right, Top }.Select(Atom.Format)); }
			set
			{
				double[] v = Atom.Nums(value);
				Left = v[0]; Bottom = v[1]; Right = v[2]; Top = v[3];
			}
		}

		public double Width
		{
			get { return Right - Left; }
			set { Right = Left + value; }
		}

		public double Height
		{
			get { return Top - Bottom; }
			set { Top = Bottom + value; }
		}
	}

	public class XColor
	{
		private double[] rgb = { 0, 0, 0 };

		// "r g b", each 0-255
		public string String
		{
			get { return string.Join(" ", rgb.Select(Atom.Format)); }
			set { rgb = Atom.Nums(value); }
		}

		public int Alpha { get; set; } = 255;

		internal string Operators
		{
			get
			{
				string color = string.Join(" ", rgb.Select(c => Atom.Format(c / 255)));
				return color + " rg " + color + " RG";
			}
		}
	}

	public class XPoint
	{
		internal double X, Y;

		// "x y"
		public string String
		{
			get { return Atom.Format(X) + " " + Atom.Format(Y); }
			set
			{
				double[] v = Atom.Nums(value);
				X = v[0]; Y = v[1];
			}
		}
	}

	public class XTextStyle
	{
		public double CharSpacing { get; set; }
	}
}
