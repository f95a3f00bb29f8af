using System.Collections.Generic;
using System.Text;

namespace fs
{
	/// <summary>
	/// Text helpers for translated strings and their tags (Consts.TAG_*).
	/// </summary>
	public static class StringTools
	{
		/// <summary>
		/// Replaces the tags of a text: a string tag by its translation, a control tag by the
		/// control's key, a world random element tag by its value in the current world; hint tags
		/// keep their text. Texture tags are taken out and returned as (texture path, position in
		/// the returned text), in order.
		/// </summary>
		public static string ReplaceTags(string text, out List<Pair<string, int>> images)
		{
			images = new List<Pair<string, int>>();
			if (string.IsNullOrEmpty(text))
				return text;

			StringBuilder sb = new StringBuilder(text.Length);
			int pos = 0;
			while (pos < text.Length)
			{
				int start = text.IndexOf("<fs_", pos);
				if (start < 0)
					break;
				string open = null, close = null;
				foreach (var tag in TAGS)
				{
					if (string.CompareOrdinal(text, start, tag[0], 0, tag[0].Length) == 0)
					{
						open = tag[0];
						close = tag[1];
						break;
					}
				}
				int end = open == null ? -1 : text.IndexOf(close, start + open.Length);
				if (end < 0)
				{
					sb.Append(text, pos, start + 4 - pos);
					pos = start + 4;
					continue;
				}

				sb.Append(text, pos, start - pos);
				string inner = text.Substring(start + open.Length, end - start - open.Length);
				if (open == Consts.TAG_TEX_S)
					images.Add(new Pair<string, int>(inner, sb.Length));
				else if (open == Consts.TAG_STRING_S)
					sb.Append(Tr.T(inner));
				else if (open == Consts.TAG_CONTROL_S)
					sb.Append(Control.GetText(inner));
				else if (open == Consts.TAG_WRE_S)
					sb.Append(PlayerGameData.instance != null && PlayerGameData.instance.world != null
						? (string)PlayerGameData.instance.world.GetWorldRandomElementValue(inner) : inner);
				else
					sb.Append(inner);
				pos = end + close.Length;
			}
			if (pos < text.Length)
				sb.Append(text, pos, text.Length - pos);
			return sb.ToString();
		}

		/// <summary>
		/// The translated name of a tool class (Types.TOOL_CLASS_*).
		/// </summary>
		public static string ToolClassToString(int toolClass)
		{
			switch (toolClass)
			{
				case Types.TOOL_CLASS_FISH: return Tr.T("string.tool_fishing_pole");
				case Types.TOOL_CLASS_WOOD: return Tr.T("string.tool_axe");
				case Types.TOOL_CLASS_DIG: return Tr.T("string.tool_spade");
			}
			return string.Empty;
		}

		private static readonly string[][] TAGS = new string[][]
		{
			new string[] { Consts.TAG_TEX_S, Consts.TAG_TEX_E },
			new string[] { Consts.TAG_STRING_S, Consts.TAG_STRING_E },
			new string[] { Consts.TAG_CONTROL_S, Consts.TAG_CONTROL_E },
			new string[] { Consts.TAG_WRE_S, Consts.TAG_WRE_E },
			new string[] { Consts.TAG_HINT_S, Consts.TAG_HINT_E },
		};
	}
}
