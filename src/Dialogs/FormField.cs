using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WriterManager.Glyphs;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Chooses a field's category, type, format and auto update from the global dictionary and
	/// the area's own. OK inserts the field at the caret or changes the selected one.
	/// </summary>
	public class FormField : Form
	{
		readonly WriterArea area;
		internal readonly ComboBox CategoryBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		internal readonly ComboBox TypeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		internal readonly ComboBox FormatBox = new ComboBox { Width = 200 };
		internal readonly CheckBox AutoUpdateBox = new CheckBox { Text = "Update automatically", AutoSize = true, Checked = true };
		internal readonly Label PreviewLabel = new Label { AutoSize = true };
		internal readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

		public FormField(WriterArea area)
		{
			this.area = area;
			DialogLayout.Build(this, "Field", OkButton,
				new Label { Text = "Category", AutoSize = true }, CategoryBox,
				new Label { Text = "Type", AutoSize = true }, TypeBox,
				new Label { Text = "Format", AutoSize = true }, FormatBox,
				new Label { Text = "Value", AutoSize = true }, PreviewLabel,
				new Label(), AutoUpdateBox);

			CategoryBox.SelectedIndexChanged += (s, e) => FillTypes();
			TypeBox.SelectedIndexChanged += (s, e) => FillFormats();
			FormatBox.TextChanged += (s, e) => PreviewLabel.Text = Dictionary.GetValue((string)CategoryBox.SelectedItem, (string)TypeBox.SelectedItem, FormatBox.Text);
			OkButton.Click += (s, e) => area.ApplyField(new FieldItem((string)CategoryBox.SelectedItem, (string)TypeBox.SelectedItem, FormatBox.Text, AutoUpdateBox.Checked));

			// A selected field presets the choices; a category or type that neither dictionary
			// knows leaves the first one chosen.
			FieldItem item = area.IsFieldSelected() ? ((FieldGlyph)area.Glyphs[area.ObjectFocused]).FieldItem : null;
			CategoryBox.Items.AddRange(WriterEnvironment.FieldDictionary.GetCategories().Concat(area.FieldDictionary.GetCategories()).Distinct().ToArray());
			Choose(CategoryBox, item?.Category);
			if (item != null)
			{
				Choose(TypeBox, item.Type);
				FormatBox.Text = item.Format;
				AutoUpdateBox.Checked = item.AutoUpdate || !AutoUpdateBox.Enabled;
			}
		}

		/// <summary>
		/// The dictionary of the chosen category and type, the global one first.
		/// </summary>
		FieldDictionary Dictionary
		{
			get
			{
				return WriterEnvironment.FieldDictionary.Exists((string)CategoryBox.SelectedItem, (string)TypeBox.SelectedItem)
					? WriterEnvironment.FieldDictionary : area.FieldDictionary;
			}
		}

		IEnumerable<FieldDictionaryEntry> Entries
		{
			get { return WriterEnvironment.FieldDictionary.Concat(area.FieldDictionary); }
		}

		static void Choose(ComboBox box, string value)
		{
			box.SelectedIndex = value != null && box.Items.Contains(value) ? box.Items.IndexOf(value) : (box.Items.Count > 0 ? 0 : -1);
		}

		void FillTypes()
		{
			TypeBox.Items.Clear();
			TypeBox.Items.AddRange(Entries.Where(x => x.Category == (string)CategoryBox.SelectedItem).Select(x => x.Type).ToArray());
			Choose(TypeBox, null);
		}

		/// <summary>
		/// The formats of the chosen entry; only a customizable entry takes a format typed in. An
		/// entry that forces updates updates automatically.
		/// </summary>
		void FillFormats()
		{
			FieldDictionaryEntry entry = Dictionary.GetEntry((string)CategoryBox.SelectedItem, (string)TypeBox.SelectedItem);
			// Clearing the types unselects them on the way.
			if (entry == null)
				return;
			FormatBox.Items.Clear();
			FormatBox.Text = string.Empty;
			FormatBox.DropDownStyle = entry.Customizable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
			FormatBox.Items.AddRange(entry.Formats);
			Choose(FormatBox, null);
			AutoUpdateBox.Enabled = !entry.ForceUpdates;
			AutoUpdateBox.Checked |= entry.ForceUpdates;
			PreviewLabel.Text = Dictionary.GetValue(entry.Category, entry.Type, FormatBox.Text);
		}
	}
}
