/*
 * Holds the shared settings and helpers every writer area reads: the settings folder and file,
 * paragraph styles, spell-check dictionaries, auto-conversion tables, unit conversions and global
 * fields. Init must run before areas rely on them, in a fixed order: InitDataDirectory sets
 * SettingsDirectory and SettingsFile, ReadSettings reads that file, and InitSpellDirectory scans
 * the Dictionaries folder below it. ToXml writes the same XML that ReadSettings reads. All state
 * is static, so every area shares one set of settings, styles and spell engines.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NHunspell;
using SMath.Controls;
using SMath.Manager;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	/// <summary>
	/// Common parameters.
	/// </summary>
	public static partial class WriterEnvironment
	{
		public static void Init()
		{
			// One try covers all three steps, so a failure in ReadSettings also skips
			// InitSpellDirectory, leaving the language tables empty.
			try
			{
			
				InitDataDirectory();
				ReadSettings();
				InitSpellDirectory();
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

				// CodeBase is a URI, so its path is taken through UriBuilder and unescaped before
				// it is cut at the first "plugin".
				string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
				string dirName = System.Uri.UnescapeDataString(new System.UriBuilder(path).Path);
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

                // Reached only when every step above succeeds; any exception leaves both fields
                // empty, which ReadSettings, ToXml and InitSpellDirectory treat as having no
                // settings folder.
                SettingsDirectory = dirName;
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
		
		public static string SettingsDirectory = string.Empty;
		public static string SettingsFile = string.Empty;
		public static string TempDirectory = string.Empty;
		

		/// <summary>
		/// Holds both directions, so a single lookup swaps a letter either way: 'q' gives 'θ' and
		/// 'θ' gives 'q'. Latin and Greek keys never overlap; a repeated key would make the
		/// collection initializer throw when the class first loads.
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
		
		
		
			/// <summary>
		/// Reads the settings written by ToXml: the paragraph styles as CSS and the spell-check
		/// switch. Without a settings file the defaults stay.
		/// </summary>
		static void ReadSettings()
		{
			if (string.IsNullOrEmpty(SettingsFile) || !File.Exists(SettingsFile))
				return;
			// A malformed file or a SpellCheck value other than true or false throws here or
			// below, and Init shows the message.
			XElement root = XElement.Load(SettingsFile);
			var styles = new List<Style>();
			foreach (XElement element in root.Elements("Style"))
			{
				var style = new Style((string)element.Attribute("name"), (string)element.Attribute("class"));
				style.FromCSS(WriterArea.ParseStyleValue(element.Value));
				styles.Add(style);
			}
			// An empty or style-less file keeps the current styles, so the list never becomes
			// empty.
			if (styles.Count > 0)
				ParagraphStyles = styles;
			XElement spellCheck = root.Element("SpellCheck");
			if (spellCheck != null)
				UseSpellCheck = (bool)spellCheck;
		}

		/// <summary>
		/// Writes the settings to the settings file; without a settings folder nothing is written.
		/// </summary>
		public static void ToXml()
		{
			if (string.IsNullOrEmpty(SettingsFile))
				return;
			// Each style becomes a Style element carrying name and class attributes with its CSS
			// as text; a null name or class is written as an empty string.
			var root = new XElement("Settings",
				ParagraphStyles.Select(s => new XElement("Style", new XAttribute("name", s.Name ?? ""), new XAttribute("class", s.ClassName ?? ""), s.ToCSS(null))),
				new XElement("SpellCheck", UseSpellCheck));
			root.Save(SettingsFile);
		}

		/// <summary>
		/// Each folder of the dictionaries folder is a language named by the host's abbreviation,
		/// holding one .aff/.dic pair, and optionally a MyThes th_*.dat thesaurus.
		/// </summary>
		internal static void InitSpellDirectory()
		{
			// Cleared first so that calling it again rebuilds the tables from what is currently on
			// disk.
			HunsLanguages.Clear();
			ThesLanguages.Clear();
			if (string.IsNullOrEmpty(SettingsDirectory))
				return;
			SpellDirectory = Path.Combine(SettingsDirectory, "Dictionaries");
			if (!Directory.Exists(SpellDirectory))
				return;
			foreach (string folder in Directory.GetDirectories(SpellDirectory))
			{
				string language = Path.GetFileName(folder);
				// Only the first .aff file counts, and its .dic must share its name; a folder
				// lacking either is not registered as a spell-check language.
				string aff = Directory.GetFiles(folder, "*.aff").FirstOrDefault();
				string dic = aff == null ? null : Path.ChangeExtension(aff, ".dic");
				if (aff != null && File.Exists(dic))
				{
					HunsLanguages[language] = new[] { aff, dic };
					// Hunspell engines are created only when UseSpellEngine is set; otherwise only
					// the file paths are recorded.
					if (UseSpellEngine)
						SpellEngine[language] = new Hunspell(aff, dic);
				}
				string thes = Directory.GetFiles(folder, "th_*.dat").FirstOrDefault();
				if (thes != null)
					ThesLanguages[language] = new[] { thes };
			}
		}

		public static void LogInfo(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}

		public static int PointsToPixels(float points)
		{
			// A point is 1/72 inch: at 96 dpi, 12 points gives 12 * 96 / 72 = 16 pixels, rounded
			// to the nearest whole pixel.
			return (int)Math.Round(points * GlobalParams.ScreenDpi / 72d);
		}

		public static float PixelsToPoints(int pixels)
		{
			return (float)(pixels * 72d / GlobalParams.ScreenDpi);
		}

		/// <summary>
		/// The smallest multiple of step that is not below value.
		/// </summary>
		public static int RoundUp(int value, int step)
		{
			// Integer division drops the remainder after the step is nearly added: value 10, step
			// 4 gives (10 + 3) / 4 = 3, times 4 = 12; a value of 0 stays 0.
			return (value + step - 1) / step * step;
		}

		/// <summary>
		/// Distance from a formula's middle line down to the baseline of the text beside it.
		/// </summary>
		public static int MiddleToBaselineOffset(MathRegion region)
		{
			// Integer division: a 12-point font at 96 dpi is 16 pixels, giving an offset of 5.
			return PointsToPixels(region.Font.Size) / 3;
		}

		public static float[] FontSizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

		public static float FontSizeGrow(float size)
		{
			// Takes the next listed size above: 13 grows to 14, and 72 or larger is returned
			// unchanged.
			foreach (float step in FontSizes)
				if (step > size) return step;
			return size;
		}

		public static float FontSizeShrink(float size)
		{
			// Walks down the list to the next smaller size: 13 shrinks to 12, and 8 or smaller is
			// returned unchanged.
			for (int i = FontSizes.Length - 1; i >= 0; i--)
				if (FontSizes[i] < size) return FontSizes[i];
			return size;
		}

		public static int CountDigits(int value)
		{
			// The sign is dropped, so -120 counts as 3 digits.
			return Math.Abs(value).ToString(CultureInfo.InvariantCulture).Length;
		}

		public static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		public static bool IsHexDigit(char c)
		{
			return IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		public static string ImageToBase64(Bitmap image, ImageFormat format)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, format);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Saves the image as a PNG file in the temp folder and returns its path.
		/// </summary>
		public static string ImageToTemp(Bitmap image, string suffix)
		{
			// The file name depends only on the suffix, so a second image with the same suffix
			// overwrites the first.
			string file = Path.Combine(string.IsNullOrEmpty(TempDirectory) ? Path.GetTempPath() : TempDirectory, "WriterManager" + suffix + ".png");
			image.Save(file, ImageFormat.Png);
			return file;
		}

		public static List<Style> FactoryParagraphStyles = new List<Style> { new Style("Normal", "normal") };
		public static List<Style> ParagraphStyles = new List<Style> { new Style("Normal", "normal") };

		/// <summary>
		/// One style per enum value; the unordered list below leaves out the Symbol type.
		/// </summary>
		public static List<OrderedListStyle> OrderedListStyles = Enum.GetValues(typeof(OrderedListStyleType)).Cast<OrderedListStyleType>()
			.Select(t => new OrderedListStyle { Type = t }).ToList();
		public static List<UnorderedListStyle> UnorderedListStyles = Enum.GetValues(typeof(UnorderedListStyleType)).Cast<UnorderedListStyleType>()
			.Where(t => t != UnorderedListStyleType.Symbol).Select(t => new UnorderedListStyle { Type = t }).ToList();

		/// <summary>
		/// Parallel to AutoConverterTo: the text at index i becomes the symbol at the same index,
		/// so "=&gt;" becomes "⇒" and "&lt;=" becomes "≤". Both arrays must keep the same length
		/// and order.
		/// </summary>
		public static string[] AutoConverterFrom = { "(c)", "(r)", "(tm)", "->", "<-", "=>", "<=", ">=", "!=", "..." };
		public static string[] AutoConverterTo = { "©", "®", "™", "→", "←", "⇒", "≤", "≥", "≠", "…" };

		/// <summary>
		/// Read by index together with AutoLineStyle and AutoLineThickness: "===" gives a double
		/// border 3 points thick.
		/// </summary>
		public static string[] AutoLineCode = { "---", "___", "===", "***" };
		public static BorderStyles[] AutoLineStyle = { BorderStyles.Solid, BorderStyles.Solid, BorderStyles.Double, BorderStyles.Dotted };
		public static float[] AutoLineThickness = { 1f, 2f, 3f, 1f };

		/// <summary>
		/// Each pair is the opening mark followed by the closing mark.
		/// </summary>
		public static string[] PrimaryQuotes = { "“", "”" };
		public static string[] SecondaryQuotes = { "‘", "’" };

		public static bool UseSpellCheck = true;
		public static bool UseSpellEngine = false;
		public static string SpellDirectory = string.Empty;
		public static Dictionary<string, string[]> HunsLanguages = new Dictionary<string, string[]>();
		public static Dictionary<string, string[]> ThesLanguages = new Dictionary<string, string[]>();
		public static Dictionary<string, Hunspell> SpellEngine = new Dictionary<string, Hunspell>();

		public static ImageSharingMode ClipboardImages = ImageSharingMode.DataURI;

		/// <summary>
		/// Fields every area knows: the date and time, formatted with .NET format strings.
		/// </summary>
		public static FieldDictionary FieldDictionary = CreateFieldDictionary();

		static FieldDictionary CreateFieldDictionary()
		{
			var dictionary = new FieldDictionary();
			// The value lambda formats DateTime.Now with the current culture each time it is
			// asked, so the field shows the moment of the update.
			dictionary.AddEntry(new FieldDictionaryEntry("System", "Date", new[] { "d", "D" }, true, false, f => DateTime.Now.ToString(f)));
			dictionary.AddEntry(new FieldDictionaryEntry("System", "Time", new[] { "t", "T" }, true, false, f => DateTime.Now.ToString(f)));
			return dictionary;
		}
	}
}
