// Stand-in for ABCpdf 11 (WebSupergoo), which no registry serves: PDF atoms, read from and written as PDF syntax.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace WebSupergoo.ABCpdf11.Atoms
{
	public abstract class Atom
	{
		internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		public static Atom FromString(string text)
		{
			int pos = 0;
			return Parse(text, ref pos);
		}

		internal static string Format(double value)
		{
			return value.ToString("0.#####", CultureInfo.InvariantCulture);
		}

		internal static double[] Nums(string text)
		{
			return text.Split(new[] { ' ', '[', ']' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		}

		private static string Token(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			int start = i;
			while (i < s.Length && !char.IsWhiteSpace(s[i]) && "/[]<>()".IndexOf(s[i]) < 0) i++;
			return s.Substring(start, i - start);
		}

		private static Atom Parse(string s, ref int i)
		{
			while (char.IsWhiteSpace(s[i])) i++;
			if (string.CompareOrdinal(s, i, "<<", 0, 2) == 0)
			{
				DictAtom dict = new DictAtom();
				for (i += 2; ; )
				{
					while (char.IsWhiteSpace(s[i])) i++;
					if (s[i] == '>') { i += 2; return dict; }
					string key = ((NameAtom)Parse(s, ref i)).Text;
					dict[key] = Parse(s, ref i);
				}
			}
			if (s[i] == '[')
			{
				ArrayAtom array = new ArrayAtom();
				for (i++; ; )
				{
					while (char.IsWhiteSpace(s[i])) i++;
					if (s[i] == ']') { i++; return array; }
					array.Items.Add(Parse(s, ref i));
				}
			}
			if (s[i] == '/')
			{
				i++;
				string name = Token(s, ref i);
				return new NameAtom(System.Text.RegularExpressions.Regex.Replace(name, "#([0-9A-Fa-f]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString()));
			}
			if (s[i] == '(')
			{
				StringBuilder text = new StringBuilder();
				for (int depth = 1; ; )
				{
					char c = s[++i];
					if (c == '\\')
					{
						c = s[++i];
						int esc = "nrtbf".IndexOf(c);
						text.Append(esc < 0 ? c : "\n\r\t\b\f"[esc]);
						continue;
					}
					if (c == '(') depth++;
					if (c == ')' && --depth == 0) { i++; return new StringAtom(text.ToString()); }
					text.Append(c);
				}
			}
			string token = Token(s, ref i);
			if (token == "true" || token == "false")
				return new BoolAtom(token == "true");
			double num = double.Parse(token, CultureInfo.InvariantCulture);
			int back = i;
			Token(s, ref i);
			if (Token(s, ref i) == "R")
				return new RefAtom((int)num);
			i = back;
			return new NumAtom(num);
		}
	}

	internal class NumAtom : Atom
	{
		public readonly double Num;
		public NumAtom(double num) { Num = num; }
		public override string ToString() { return Format(Num); }
	}

	internal class BoolAtom : Atom
	{
		public readonly bool Value;
		public BoolAtom(bool value) { Value = value; }
		public override string ToString() { return Value ? "true" : "false"; }
	}

	internal class RefAtom : Atom
	{
		public readonly int ID;
		public RefAtom(int id) { ID = id; }
		public override string ToString() { return ID + " 0 R"; }
	}

	internal class NameAtom : Atom
	{
		public readonly string Text;
		public NameAtom(string text) { Text = text; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("/");
			foreach (char c in Text)
				sb.Append(c > ' ' && c <= '~' && "#/[]<>(){}%".IndexOf(c) < 0 ? c.ToString() : "#" + ((int)c).ToString("X2"));
			return sb.ToString();
		}
	}

	public class StringAtom : Atom
	{
		public readonly string Text;
		public StringAtom(string text) { Text = text; }

		public static string DateToString(DateTime date)
		{
			return "D:" + date.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
		}

		// the text as a literal string of single bytes, as a content stream shows it with a standard font
		internal static string Literal(string text)
		{
			return "(" + text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", "\\r").Replace("\n", "\\n") + ")";
		}

		public override string ToString()
		{
			if (Text.All(c => c < 128))
				return Literal(Text);
			return "<FEFF" + string.Concat(Text.Select(c => ((int)c).ToString("X4"))) + ">";
		}
	}

	public class ArrayAtom : Atom
	{
		internal readonly List<Atom> Items = new List<Atom>();

		internal ArrayAtom() { }
		internal ArrayAtom(IEnumerable<Atom> items) { Items.AddRange(items); }

		public static ArrayAtom FromXRect(XRect rect)
		{
			return new ArrayAtom(Nums(rect.String).Select(v => (Atom)new NumAtom(v)));
		}

		public static ArrayAtom FromStrings(string[] strings)
		{
			return new ArrayAtom(strings.Select(s => (Atom)new StringAtom(s)));
		}

		public override string ToString() { return "[" + string.Join(" ", Items) + "]"; }
	}

	internal class DictAtom : Atom
	{
		private readonly Dictionary<string, Atom> items = new Dictionary<string, Atom>();

		// an absent key gives null; setting null removes the key
		public Atom this[string key]
		{
			get { Atom value; items.TryGetValue(key, out value); return value; }
			set { if (value == null) items.Remove(key); else items[key] = value; }
		}

		public override string ToString()
		{
			return "<<" + string.Join(" ", items.Select(e => new NameAtom(e.Key) + " " + e.Value)) + ">>";
		}
	}
}
