using System;
using System.IO;

// Reads a Windows .ini file: [section] headers and key=value lines, names matched without regard to case.
public class IniFile {
	string path;

	public IniFile(string iniPath){
		path = iniPath;
	}

	// Gives "" for a missing section or key.
	public string Read(string section, string key){
		string current = null;
		foreach(string line in File.ReadAllLines(path)){
			string text = line.Trim();
			int equals = text.IndexOf('=');
			if(text.StartsWith("[") && text.EndsWith("]")){
				current = text.Substring(1, text.Length - 2).Trim();
			}else if(equals > 0 && String.Equals(current, section, StringComparison.OrdinalIgnoreCase)
				&& String.Equals(text.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase)){
				return text.Substring(equals + 1).Trim();
			}
		}
		return "";
	}
}
