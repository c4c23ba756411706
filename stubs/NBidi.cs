// Stand-in for the NBidi text library: puts right-to-left runs (Hebrew, Arabic) into visual order
// and leaves left-to-right text alone. No served package does this; it is a small replacement.
using System;
using System.Linq;

namespace NBidi {
	public static class NBidi {
		static bool IsRtl(char c) => c >= '\u0590' && c <= '\u08FF' || c >= '\uFB1D' && c <= '\uFEFC';

		public static string LogicalToVisual(string text) {
			char[] chars = text.ToCharArray();
			bool rtlParagraph = chars.FirstOrDefault(c => char.IsLetter(c)) is char f && IsRtl(f);
			int paragraph = rtlParagraph ? 1 : 0;
			// Levels: right-to-left letters 1, left-to-right letters and digits even, the rest (-1)
			// takes the level of the strong letters around it when both agree, else the paragraph's.
			int[] levels = chars.Select(c => IsRtl(c) ? 1 : char.IsLetterOrDigit(c) ? paragraph * 2 : -1).ToArray();
			for (int i = 0; i < levels.Length; i++) {
				if (levels[i] >= 0) continue;
				int before = Array.FindLastIndex(levels, i, l => l >= 0), after = Array.FindIndex(levels, i, l => l >= 0);
				bool agree = before >= 0 && after >= 0 && levels[before] % 2 == levels[after] % 2;
				levels[i] = agree ? levels[before] : paragraph;
			}
			// From the highest level down to 1, each run at that level or above is reversed.
			for (int level = levels.DefaultIfEmpty().Max(); level >= 1; level--) {
				for (int start = 0; start < chars.Length; start++) {
					if (levels[start] < level) continue;
					int end = start;
					while (end + 1 < chars.Length && levels[end + 1] >= level) end++;
					Array.Reverse(chars, start, end - start + 1);
					Array.Reverse(levels, start, end - start + 1);
					start = end;
				}
			}
			return new string(chars);
		}
	}
}
