/*
 * Loads each line of the file named by the first command-line argument into an ItemList on a form.
 * The form is the list's Undoable host and shows its counts of undo points and modifications in
 * the title bar.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MiriLia {
	public class ExampleForm : Form, Undoable {
		private ItemList m_list = new ItemList();
		private int m_undoCount = 0;
		private int m_modificationCount = 0;

		public ExampleForm(string path) {
			SubsetList items = new SubsetList();
			foreach (string line in File.ReadAllLines(path)) {
				items.Add(line);
			}
			Controls.Add(m_list);
			m_list.UpdateItems(items, true);
			m_list.SetUndoable(this);
			m_list.SetInvalidChars("*?\"<>|");
			UpdateTitle();
		}

		public void StoreUndo() {
			m_undoCount++;
			UpdateTitle();
		}

		public void UpdateModificationCount() {
			m_modificationCount++;
			UpdateTitle();
		}

		private void UpdateTitle() {
			Text = "Undo points: " + m_undoCount + ", modifications: " + m_modificationCount;
		}

		[STAThread]
		static void Main(string[] args) {
			// args[0] must be given, or the indexing throws before any window opens.
			Application.Run(new ExampleForm(args[0]));
		}
	}
}
