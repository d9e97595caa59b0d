// Stand-in for I2 Localization (I2.Loc): terms are read from the game's language source Localization.csv (Key,English...) next to the build.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static string[] s_languages;
		static Dictionary<string, string[]> s_terms;
		static string s_currentLanguage;

		public static string CurrentLanguage
		{
			get { Load(); return s_currentLanguage; }
			set { Load(); if (Array.IndexOf(s_languages, value) >= 0) s_currentLanguage = value; }
		}

		/// <summary>
		/// GetTranslation is internal here and reached through ScriptLocalization.Get, while I2
		/// Localization makes LocalizationManager.GetTranslation public.
		/// </summary>
		internal static string GetTranslation(string term)
		{
			Load();
			string[] row;
			int i = Array.IndexOf(s_languages, s_currentLanguage) + 1;
			return term != null && i > 0 && s_terms.TryGetValue(term, out row) && i < row.Length ? row[i] : null;
		}

		static void Load()
		{
			if (s_terms != null) return;
			s_terms = new Dictionary<string, string[]>();
			s_languages = new string[0];
			string path = Path.Combine(AppContext.BaseDirectory, "Localization.csv");
			if (!File.Exists(path)) return;
			using (var parser = new TextFieldParser(path) { HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false })
			{
				parser.SetDelimiters(",");
				string[] header = parser.EndOfData ? new string[1] : parser.ReadFields();
				s_languages = header.Length > 1 ? header[1..] : new string[0];
				s_currentLanguage = s_languages.Length > 0 ? s_languages[0] : null;
				while (!parser.EndOfData)
				{
					string[] row = parser.ReadFields();
					if (row.Length > 0 && row[0].Length > 0) s_terms[row[0]] = row;
				}
			}
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string Term) { return LocalizationManager.GetTranslation(Term); }
	}
}
