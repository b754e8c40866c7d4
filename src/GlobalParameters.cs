using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

using SMath.Manager;

namespace WriterManager
{
	/// <summary>
	/// Common parameters.
	/// </summary>
	public static class GlobalParameters
	{
		/// <summary>
		/// Shows any exception as a message box instead of letting it stop startup.
		/// </summary>
		public static void Init()
		{
			try
			{
			
				InitDataDirectory();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		static void InitDataDirectory()
		{
			try
			{

				// CodeBase is a URI, so it is unescaped before use as a file path.
				string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
				string dirName = System.Uri.UnescapeDataString(new System.UriBuilder(path).Path);
				// Everything before the first "plugin" in the path is kept, then its parent folder
				// is taken. If the path has no "plugin", IndexOf returns -1 and Substring throws,
				// so no settings directory is set.
				dirName = System.IO.Path.GetDirectoryName(dirName.Substring(0, dirName.IndexOf("plugin")));
				
				// if it is common extension
				if (dirName == System.IO.Path.GetDirectoryName(GlobalParams.ApplicationPath))
				{
					// use directory in user-data
					dirName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
						+ System.IO.Path.DirectorySeparatorChar + "SMath";
				}

                dirName = dirName + System.IO.Path.DirectorySeparatorChar  + "WriterManager";  // ADD THE PLUGIN SPECIFIC PART OF THE PATH

				// check if directory exists
				if (System.IO.Directory.Exists(dirName) == false)
					System.IO.Directory.CreateDirectory(dirName);

                SettingsDirectory = dirName;
                // The settings file is always in the plugin's own folder, whether local or under
                // application data.
                SettingsFile = System.IO.Path.Combine(dirName, "settings.xml");
			}
			catch
			{
				// if some exception - it is regulated as default configuration
			}
		}
		
		static void InitTempDirectory()
		{
			try
			{
				throw new Exception("JUST FOR TESTING PURPOSES");
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// These stay empty when directory setup fails, since InitDataDirectory swallows all
		/// exceptions.
		/// </summary>
		public static string SettingsDirectory = string.Empty;
		public static string SettingsFile = string.Empty;
		public static string TempDirectory = string.Empty;
		

		/// <summary>
		/// The table holds both directions in one dictionary, so a lookup swaps Latin to Greek and
		/// back with the same call. Every key must be unique or the initializer throws at type
		/// load.
		/// </summary>
		public static Dictionary<char, char> GreekLatinSwapMap = new Dictionary<char, char>{
			{'a', 'α'},
			{'A', 'Α'},
			{'b', 'β'},
			{'B', 'Β'},
			{'g', 'γ'},
			{'G', 'Γ'},
			{'d', 'δ'},
			{'D', 'Δ'},
			{'e', 'ε'},
			{'E', 'Ε'},
			{'z', 'ζ'},
			{'Z', 'Ζ'},
			{'h', 'η'},
			{'H', 'Η'},
			{'q', 'θ'},
			{'Q', 'Θ'},
			{'i', 'ι'},
			{'I', 'Ι'},
			{'k', 'κ'},
			{'K', 'Κ'},
			{'l', 'λ'},
			{'L', 'Λ'},
			{'m', 'μ'},
			{'M', 'Μ'},
			{'n', 'ν'},
			{'N', 'Ν'},
			{'x', 'ξ'},
			{'X', 'Ξ'},
			{'o', 'ο'},
			{'O', 'Ο'},
			{'p', 'π'},
			{'P', 'Π'},
			{'r', 'ρ'},
			{'R', 'Ρ'},
			{'s', 'σ'},
			{'S', 'Σ'},
			{'t', 'τ'},
			{'T', 'Τ'},
			{'u', 'υ'},
			{'U', 'Υ'},
			{'f', 'φ'},
			{'F', 'Φ'},
			{'c', 'χ'},
			{'C', 'Χ'},
			{'y', 'ψ'},
			{'Y', 'Ψ'},
			{'w', 'ω'},
			{'W', 'Ω'},
		
		
			{'α', 'a'},
			{'Α', 'A'},
			{'β', 'b'},
			{'Β', 'B'},
			{'γ', 'g'},
			{'Γ', 'G'},
			{'δ', 'd'},
			{'Δ', 'D'},
			{'ε', 'e'},
			{'Ε', 'E'},
			{'ζ', 'z'},
			{'Ζ', 'Z'},
			{'η', 'h'},
			{'Η', 'H'},
			{'θ', 'q'},
			{'Θ', 'Q'},
			{'ι', 'i'},
			{'Ι', 'I'},
			{'κ', 'k'},
			{'Κ', 'K'},
			{'λ', 'l'},
			{'Λ', 'L'},
			{'μ', 'm'},
			{'Μ', 'M'},
			{'ν', 'n'},
			{'Ν', 'N'},
			{'ξ', 'x'},
			{'Ξ', 'X'},
			{'ο', 'o'},
			{'Ο', 'O'},
			{'π', 'p'},
			{'Π', 'P'},
			{'ρ', 'r'},
			{'Ρ', 'R'},
			{'σ', 's'},
			{'Σ', 'S'},
			{'τ', 't'},
			{'Τ', 'T'},
			{'υ', 'u'},
			{'Υ', 'U'},
			{'φ', 'f'},
			{'Φ', 'F'},
			{'χ', 'c'},
			{'Χ', 'C'},
			{'ψ', 'y'},
			{'Ψ', 'Y'},
			{'ω', 'w'},
			{'Ω', 'W'},
		};
		
		
		
	}
}
