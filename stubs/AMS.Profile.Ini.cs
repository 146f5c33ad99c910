// Stand-in for AMS.Profile.Ini, the INI library this program was written against, which no
// registry serves. It holds only the members that MainForm calls, and hands the reading and
// writing of the INI text to the served package ini-parser-netstandard.
using System;
using System.Text;
using IniParser;
using IniParser.Model;

namespace AMS.Profile
{
	public class Ini
	{
		private string fileName;
		private FileIniDataParser parser = new FileIniDataParser();

		public Ini(string fileName)
		{
			this.fileName = fileName;
			// Entries are written as key=value, and names are matched as Windows matches them.
			parser.Parser.Configuration.AssigmentSpacer = "";
			parser.Parser.Configuration.CaseInsensitive = true;
		}

		/// <summary>
		/// The entry's text, or null when the section or entry is absent.
		/// </summary>
		public object GetValue(string section, string entry)
		{
			KeyDataCollection keys = parser.ReadFile(fileName, Encoding.Default)[section];
			return keys == null ? null : keys[entry];
		}

		/// <summary>
		/// Writes the text of value, adding the section or entry where missing, and saves the file.
		/// </summary>
		public void SetValue(string section, string entry, object value)
		{
			IniData data = parser.ReadFile(fileName, Encoding.Default);
			data.Sections.AddSection(section);
			data[section][entry] = value.ToString();
			parser.WriteFile(fileName, data, Encoding.Default);
		}

		/// <summary>
		/// The section's entry names in file order; empty where the section has none or is absent.
		/// </summary>
		public string[] GetEntryNames(string section)
		{
			KeyDataCollection keys = parser.ReadFile(fileName, Encoding.Default)[section];
			if (keys == null)
				return new string[0];
			string[] names = new string[keys.Count];
			int i = 0;
			foreach (KeyData key in keys)
				names[i++] = key.KeyName;
			return names;
		}
	}
}
