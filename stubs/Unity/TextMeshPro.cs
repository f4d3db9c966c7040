// Stand-in for the TextMesh Pro package (TMPro) as plain data: text, colour, visibility limits and a size/line estimate from the text,
// after the package's public docs. Nothing is drawn.
using System;
using System.Text;
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
		Left = 513, Center = 514, Right = 516, Justified = 520,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
		BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
		CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
	}

	public class TMP_FontAsset : ScriptableObject { }

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public int lineNumber;
		public bool isVisible;
	}

	public class TMP_TextInfo
	{
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public int characterCount;
		public int spaceCount;
		public int wordCount;
		public int lineCount;
		public int pageCount;
	}

	// Size estimate: each character is 0.6 em wide, a line is 1 em plus lineSpacing (in em/100) high.
	public class TMP_Text : UnityEngine.UI.Graphic
	{
		const float CharWidthEm = 0.6f;
		// A world-space TextMeshPro draws a point of font size as 0.1 units; UI text measures in pixels.
		internal virtual float UnitScale => 1f;
		string _text = "";
		string _shown;                 // text with rich-text tags removed
		// TextMesh Pro's rich-text tags (its docs' list) besides the <#RRGGBB> colour form; other <...> text is shown as written.
		static readonly string[] RichTextTags = { "align", "allcaps", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient", "i",
			"indent", "line-height", "line-indent", "link", "lowercase", "margin", "mark", "mspace", "nobr", "noparse", "page", "pos", "rotate", "s",
			"size", "smallcaps", "space", "sprite", "strikethrough", "style", "sub", "sup", "u", "uppercase", "voffset", "width" };
		TMP_TextInfo _info;
		public string text { get { return _text; } set { _text = value ?? ""; _info = null; _shown = null; } }
		public TMP_FontAsset font { get; set; }
		public float fontSize { get; set; } = 36f;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public int maxVisibleCharacters { get; set; } = 99999;
		public int maxVisibleWords { get; set; } = 99999;
		public float lineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; _info = null; } }
		float _lineSpacing;
		public float characterSpacing { get; set; }
		public float outlineWidth { get; set; }
		public bool richText { get; set; } = true;
		public Vector4 margin { get; set; }
		public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

		string Shown
		{
			get
			{
				if (_shown != null) return _shown;
				if (!richText) return _shown = _text;
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < _text.Length; i++)
				{
					int close = _text[i] == '<' ? _text.IndexOf('>', i + 1) : -1;
					string tag = close > i + 1 && _text.IndexOf('<', i + 1, close - i - 1) < 0 ? _text.Substring(i + 1, close - i - 1) : null;
					string name = tag?.TrimStart('/').Split('=', ' ')[0].ToLowerInvariant();
					if (tag != null && (tag.StartsWith("#") || Array.IndexOf(RichTextTags, name) >= 0))
					{
						// A sprite is one character (a private-use code point here); a line-break tag is a line feed.
						if (name == "sprite" && tag[0] != '/') sb.Append('\uE000');
						if (name == "br") sb.Append('\n');
						i = close;
						continue;
					}
					sb.Append(_text[i]);
				}
				return _shown = sb.ToString();
			}
		}
		float WrapWidth
		{
			get
			{
				RectTransform rt = rectTransform;
				return rt != null ? rt.sizeDelta.x - margin.x - margin.z : 0f;
			}
		}
		float LineHeight => fontSize * UnitScale * (1f + lineSpacing / 100f);
		float CharWidth => fontSize * UnitScale * (CharWidthEm + characterSpacing / 100f);

		// Lines after explicit breaks and word wrap at the rect width.
		string[] Lines()
		{
			float width = WrapWidth, cw = CharWidth;
			int perLine = width > 0f && cw > 0f ? Math.Max(1, (int)(width / cw)) : int.MaxValue;
			System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
			foreach (string raw in Shown.Replace("\r", "").Split('\n'))
			{
				string rest = raw;
				while (rest.Length > perLine)
				{
					int cut = rest.LastIndexOf(' ', perLine);
					if (cut <= 0) cut = perLine;
					lines.Add(rest.Substring(0, cut));
					rest = rest.Substring(cut).TrimStart(' ');
				}
				lines.Add(rest);
			}
			return lines.ToArray();
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				if (_info != null) return _info;
				string s = Shown;
				TMP_TextInfo ti = new TMP_TextInfo();
				ti.characterCount = s.Length;
				foreach (char c in s) if (c == ' ') ti.spaceCount++;
				ti.wordCount = s.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
				string[] lines = s.Length == 0 ? new string[0] : Lines();
				ti.lineCount = lines.Length;
				// Characters in order (line numbers count explicit breaks only).
				ti.characterInfo = new TMP_CharacterInfo[s.Length];
				for (int i = 0, line = 0; i < s.Length; i++)
				{
					ti.characterInfo[i] = new TMP_CharacterInfo { character = s[i], index = i, lineNumber = line, isVisible = !char.IsWhiteSpace(s[i]) };
					if (s[i] == '\n') line++;
				}
				ti.pageCount = 1;
				return _info = ti;
			}
		}
		public void ForceMeshUpdate() { _info = null; _ = textInfo; }

		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string l in Shown.Replace("\r", "").Split('\n')) longest = Math.Max(longest, l.Length);
				return longest * CharWidth + margin.x + margin.z;
			}
		}
		public float preferredHeight => (Shown.Length == 0 ? 0 : Lines().Length) * LineHeight + margin.y + margin.w;
	}

	public class TextMeshPro : TMP_Text
	{
		internal override float UnitScale => 0.1f;
	}
	public class TextMeshProUGUI : TMP_Text { }
}
