/*
 * Drives an ItemList inside a real form with synthesized keys, typed characters, wheel steps and
 * mouse events, then reads back the edited SubsetList, the scroll bar and painted pixels. The test
 * class is itself the list's Undoable host and logs each callback with a snapshot of all lines.
 * Mark is the main probe. It types '#' over the cursor or selection and removes it again, so
 * selected text is gone afterwards and later expectations build on that.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiriLia {
	public class ItemListTests : IDisposable, Undoable {
		/// <summary>
		/// Exposes the list's protected input hooks so tests can feed keys, characters and wheel
		/// steps without real input; Key returns whether the list handled the key.
		/// </summary>
		private class KeyedList : ItemList {
			public bool Key(Keys keyData) {
				return ProcessDialogKey(keyData);
			}

			public void Type(char c) {
				OnKeyPress(new KeyPressEventArgs(c));
			}

			public void Wheel(int delta) {
				OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
			}
		}

		private Form m_form = new Form();
		private KeyedList m_list = new KeyedList();
		private SubsetList m_items = new SubsetList();
		private List<string> m_calls = new List<string>();
		/// <summary>
		/// Mouse and IsTinted compute pixel positions from this font's metrics, so they hit the
		/// intended rows and columns only while the list draws with the same metrics.
		/// </summary>
		private Font m_font = new Font("Lucida Console", 8);

		public ItemListTests() {
			m_form.ClientSize = new Size(400, 300);
			m_form.Controls.Add(m_list);
			m_list.SetUndoable(this);
		}

		public void Dispose() {
			m_form.Dispose();
		}

		/// <summary>
		/// Each callback records its kind with the lines at that moment, so both the order and the
		/// before/after content can be asserted.
		/// </summary>
		void Undoable.StoreUndo() {
			m_calls.Add("store " + Lines());
		}

		void Undoable.UpdateModificationCount() {
			m_calls.Add("update " + Lines());
		}

		private string Lines() {
			// Needs at least one item, since index 0 is read unguarded.
			string s = m_items[0];
			for (int i = 1; i < m_items.Count; i++) {
				s += "/" + m_items[i];
			}
			return s;
		}

		private void Show(params string[] lines) {
			foreach (string line in lines) {
				m_items.Add(line);
			}
			// Show appends to m_items, so a test that wants a fresh list replaces m_items first.
			m_list.UpdateItems(m_items, true);
			m_form.Show();
			m_list.Focus();
			// Lets the form finish showing and laying out, so sizes, scroll bar and focus are in
			// place before any input.
			Application.DoEvents();
		}

		private void Press(params Keys[] keys) {
			foreach (Keys k in keys) {
				m_list.Key(k);
			}
		}

		private void Type(string s) {
			foreach (char c in s) {
				m_list.Type(c);
			}
		}

		/// <summary>
		/// Types '#' at the cursor, over the selection if any, and returns "row:line"; Backspace then
		/// takes the '#' away again.
		/// </summary>
		private string Mark() {
			m_list.Type('#');
			// The first row holding '#' is reported, so test lines must not contain '#'
			// themselves; if no row holds it, as with an empty list, the result is "none".
			for (int y = 0; y < m_items.Count; y++) {
				if (m_items[y].Contains("#")) {
					string ret_val = y + ":" + m_items[y];
					Press(Keys.Back);
					return ret_val;
				}
			}
			return "none";
		}

		private T Part<T>() where T : Control {
			return m_list.Controls.OfType<T>().First();
		}

		/// <summary>
		/// Raises a panel event as Windows Forms does, by its protected On... method.
		/// </summary>
		private void Raise(string name, EventArgs e) {
			typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Part<Panel>(), new object[] { e });
		}

		private void Mouse(string name, int clicks, int column, int row) {
			// Subtracting the two widths cancels TextRenderer's padding and leaves one character's
			// advance; column 3 gives x = 3 * width + 1, and row r gives y = r * (Height + 1) + 2,
			// inside row r for rows Height + 1 pixels tall.
			int width = TextRenderer.MeasureText("MM", m_font).Width - TextRenderer.MeasureText("M", m_font).Width;
			Raise(name, new MouseEventArgs(MouseButtons.Left, clicks, column * width + 1, row * (m_font.Height + 1) + 2, 0));
		}

		private bool IsTinted(int row) {
			Panel panel = Part<Panel>();
			using (Bitmap bitmap = new Bitmap(panel.ClientSize.Width, panel.ClientSize.Height))
			using (Graphics g = Graphics.FromImage(bitmap)) {
				Raise("OnPaint", new PaintEventArgs(g, panel.ClientRectangle));
				// Samples 3 pixels in from the right edge at the row's y and compares the exact
				// ARGB value with Pink.
				return bitmap.GetPixel(bitmap.Width - 3, row * (m_font.Height + 1) + 2).ToArgb() == Color.Pink.ToArgb();
			}
		}

		private void OnWorker(ThreadStart start) {
			Thread worker = new Thread(start);
			worker.Start();
			// Pumps messages while waiting, so work the thread hands to the UI thread through the
			// message queue can run instead of deadlocking the join.
			while (!worker.Join(10)) {
				Application.DoEvents();
			}
		}

		private static string[] Numbered(int count) {
			return Enumerable.Range(0, count).Select(i => "line " + i).ToArray();
		}

		[Fact]
		public void ShowsListWithScrollExtentAndWheelPages() {
			Show(Numbered(40));
			VScrollBar bar = Part<VScrollBar>();
			Assert.True(bar.Enabled);
			Assert.Equal(39, bar.Maximum);
			Assert.Equal(SystemColors.Window, Part<Panel>().BackColor);
			// Only a plausible page size is asserted, so the test does not depend on the panel's
			// exact height.
			int page = bar.LargeChange;
			Assert.InRange(page, 5, 30);
			// A wheel notch of -120 scrolls down by one page.
			m_list.Wheel(-120);
			Assert.Equal(page, bar.Value);
			m_list.Wheel(-120);
			// With page 12 the values go 12, 24, then 36, which is held at 40 - 12 = 28, the last
			// full page.
			m_list.Wheel(-120);
			Assert.Equal(40 - page, bar.Value);
			m_list.Wheel(120);
			// Wheel up goes back one page from the clamped value.
			Assert.Equal(40 - 2 * page, bar.Value);
			Press(Keys.Control | Keys.End);
			m_items = new SubsetList();
			m_items.Add("a");
			m_items.Add("bc");
			// Ctrl+End left the cursor at row 39; with the shorter list the cursor is expected at
			// the end of the last row.
			m_list.UpdateItems(m_items, false);
			Assert.Equal("1:bc#", Mark());
			// An empty list disables the bar and paints the panel in the control colour.
			m_list.UpdateItems(new SubsetList(), true);
			Assert.False(bar.Enabled);
			Assert.Equal(SystemColors.Control, Part<Panel>().BackColor);
		}

		[Fact]
		public void MovesTheCursor() {
			Show("ab cd", "ef", "gh");
			Press(Keys.End);
			Assert.Equal("0:ab cd#", Mark());
			// Right at a line end wraps to the start of the next row, and Left at a row start
			// wraps to the end of the previous row.
			Press(Keys.Right);
			Assert.Equal("1:#ef", Mark());
			Press(Keys.Left, Keys.Left);
			Assert.Equal("0:ab c#d", Mark());
			Press(Keys.Home, Keys.Down);
			Assert.Equal("1:#ef", Mark());
			Press(Keys.Control | Keys.End);
			Assert.Equal("2:gh#", Mark());
			Press(Keys.Up);
			Assert.Equal("1:ef#", Mark());
			Press(Keys.Control | Keys.Home);
			Assert.Equal("0:#ab cd", Mark());
			Press(Keys.Control | Keys.Right);
			Assert.Equal("0:ab #cd", Mark());
			// SetPos takes the column, then the row; out-of-range values land at the end of the
			// last row.
			m_list.SetPos(1, 2);
			Assert.Equal("2:g#h", Mark());
			m_list.SetPos(9, 7);
			Assert.Equal("2:gh#", Mark());
		}

		[Fact]
		public void SelectsWithinALine() {
			Show("ab cd\\ef", "x  yy\\zz");
			// Ctrl+Shift+Right selects "ab ", so Mark's '#' replaces it and the line becomes
			// "cd\ef".
			Press(Keys.Control | Keys.Shift | Keys.Right);
			Assert.Equal("0:#cd\\ef", Mark());
			Mouse("OnMouseDown", 1, 1, 0);
			// Dragging from column 1 to column 3 selects "d\" of "cd\ef".
			Mouse("OnMouseMove", 0, 3, 0);
			Assert.Equal("0:c#ef", Mark());
			Mouse("OnMouseDown", 1, 3, 1);
			// A double click on a 'y' selects "yy" and stops at the backslash; on a space it
			// selects the run of spaces.
			Mouse("OnMouseDown", 2, 3, 1);
			Assert.Equal("1:x  #\\zz", Mark());
			Mouse("OnMouseDown", 1, 1, 1);
			Mouse("OnMouseDown", 2, 1, 1);
			Assert.Equal("1:x#\\zz", Mark());
			// Ctrl+A selects only the cursor row.
			Press(Keys.Control | Keys.A);
			Assert.Equal("1:#", Mark());
			// Clicks on an empty list must not throw; reaching the end of the test is the check.
			m_list.UpdateItems(new SubsetList(), true);
			Mouse("OnMouseDown", 1, 0, 0);
			Mouse("OnMouseDown", 2, 0, 0);
		}

		[Fact]
		public void EditsByTypingDeleteAndBackspace() {
			Show("abc");
			Type("xy");
			// After "xy" the line is "xyabc" with the cursor at 2; Delete removes 'a' and Back
			// removes 'y'.
			Press(Keys.Delete, Keys.Back);
			Assert.Equal("xbc", m_items[0]);
			Press(Keys.Shift | Keys.Right);
			Type("Z");
			// Typing over the selected 'b' gives "xZc"; the Z is then selected and deleted.
			Press(Keys.Shift | Keys.Left, Keys.Delete);
			Assert.Equal("xc", m_items[0]);
			Press(Keys.Shift | Keys.Right, Keys.Back);
			Assert.Equal("x", m_items[0]);
		}

		[Fact]
		public void CopiesCutsPastesAndDeletes() {
			Show("abc def");
			// Uses the system clipboard: "ab" is copied, then pasted at the end.
			Press(Keys.Shift | Keys.Right, Keys.Shift | Keys.Right, Keys.Control | Keys.C, Keys.End, Keys.Control | Keys.V);
			Assert.Equal("abc defab", m_items[0]);
			// Ctrl+X cuts 'a', and Shift+Insert pastes it back at the end.
			Press(Keys.Home, Keys.Shift | Keys.Right, Keys.Control | Keys.X, Keys.End, Keys.Shift | Keys.Insert);
			Assert.Equal("bc defaba", m_items[0]);
			// Shift+Delete cuts 'b' from "bc defaba", then pasting over the selected 'c' gives "b
			// defaba".
			Press(Keys.Home, Keys.Shift | Keys.Right, Keys.Shift | Keys.Delete, Keys.Shift | Keys.Right, Keys.Control | Keys.V);
			Assert.Equal("b defaba", m_items[0]);
			Press(Keys.Shift | Keys.End);
			m_list.Delete();
			Assert.Equal("b", m_items[0]);
			m_list.UpdateItems(new SubsetList(), true);
			m_list.PasteEvent(this, EventArgs.Empty);
		}

		[Fact]
		public void TellsTheHostBeforeAndAfterTheFirstChangeToALine() {
			Show("a", "b");
			Type("xy");
			Press(Keys.Down);
			Type("z");
			Press(Keys.Up, Keys.Back);
			// Before the first change on a visit to a row, the host gets store with the old lines,
			// and after it update with the new lines. The 'y' typed on the same visit adds
			// nothing, while returning to row 0 counts as a new first change.
			Assert.Equal(new string[] { "store a/b", "update xa/b", "store xya/b", "update xya/bz", "store xya/bz", "update xa/bz" }, m_calls);
		}

		[Fact]
		public void MarksAnErrorLineUntilItIsEdited() {
			Show("a", "b", "c");
			// The row stays pink until it is edited; Mark's typing is that edit.
			m_list.SetError(1);
			Assert.True(IsTinted(1));
			Assert.False(IsTinted(0));
			Assert.Equal("1:#b", Mark());
			Assert.False(IsTinted(1));
		}

		[Fact]
		public void ShowsAndHidesALabelFromAWorkerThread() {
			Show("a");
			Label label = Part<Label>();
			// The list is touched only from a worker thread while OnWorker pumps messages.
			OnWorker(delegate { m_list.ShowLabel("Loading"); });
			Assert.True(label.Visible);
			Assert.Equal("Loading", label.Text);
			// Child index 0 puts the label at the front of the z-order, above the panel.
			Assert.Equal(0, m_list.Controls.GetChildIndex(label));
			OnWorker(m_list.HideLabel);
			Assert.False(label.Visible);
		}

		[Fact]
		public void PagesByTheRowsOfANewFont() {
			Show(Numbered(40));
			Font font = new Font("Lucida Console", 14);
			m_list.UpdateFont(font);
			// The page comes from the new font: a client height of 300 with a font height of 19
			// gives 15 rows, so PageDown lands on row 14.
			int page = Part<Panel>().ClientSize.Height / (font.Height + 1);
			Press(Keys.PageDown);
			Assert.Equal((page - 1) + ":#line " + (page - 1), Mark());
		}

		[Fact]
		public void JumpsWordsOnSpacesAndBackslashes() {
			Show("ab", "ab cd\\ef  gh");
			// Ctrl+Right stops after a run of spaces or a backslash; Ctrl+Left stops at the end of
			// the previous word, before the separator, for example from column 10 back to column
			// 8.
			Press(Keys.Down, Keys.Control | Keys.Right);
			Assert.Equal("1:ab #cd\\ef  gh", Mark());
			Press(Keys.Control | Keys.Right);
			Assert.Equal("1:ab cd\\#ef  gh", Mark());
			Press(Keys.Control | Keys.Right);
			Assert.Equal("1:ab cd\\ef  #gh", Mark());
			Press(Keys.Control | Keys.Left);
			Assert.Equal("1:ab cd\\ef#  gh", Mark());
			Press(Keys.Control | Keys.Left);
			Assert.Equal("1:ab cd#\\ef  gh", Mark());
			// Ctrl+Shift+Left at a row start does not leave the row, so the cursor stays at column
			// 0.
			Press(Keys.Home, Keys.Control | Keys.Shift | Keys.Left);
			Assert.Equal("1:#ab cd\\ef  gh", Mark());
			// Without Shift, Ctrl+Left at column 0 goes to the end of the previous row, and
			// Ctrl+Right from there comes back.
			Press(Keys.Control | Keys.Left);
			Assert.Equal("0:ab#", Mark());
			Press(Keys.Control | Keys.Right);
			Assert.Equal("1:#ab cd\\ef  gh", Mark());
		}

		[Fact]
		public void PagesLongAndShortLists() {
			Show(Numbered(100));
			VScrollBar bar = Part<VScrollBar>();
			int page = bar.LargeChange;
			Press(Keys.PageDown);
			// With page 20, the first PageDown moves the cursor to row 19 and scrolls that row to
			// the top, so both values are 19.
			Assert.Equal(page - 1, bar.Value);
			Assert.Equal((page - 1) + ":#line " + (page - 1), Mark());
			for (int i = 0; i < 100 / page + 1; i++) {
				Press(Keys.PageDown);
			}
			// After repeated PageDown presses the bar is expected to hold at 100 - page, with the
			// cursor on row 99.
			Assert.Equal(100 - page, bar.Value);
			Assert.Equal("99:#line 99", Mark());
			Press(Keys.PageUp);
			// PageUp moves back page - 1 rows: with page 20 the bar goes from 80 to 61 and the
			// cursor to row 80.
			Assert.Equal(100 - 2 * page + 1, bar.Value);
			Assert.Equal((100 - page) + ":#line " + (100 - page), Mark());

			m_items = new SubsetList();
			Show("a", "b", "c");
			// With three rows, PageDown and PageUp go to the last and first row while the bar
			// stays at 0.
			Press(Keys.PageDown);
			Assert.Equal(0, bar.Value);
			Assert.Equal("2:#c", Mark());
			Press(Keys.PageUp);
			Assert.Equal("0:#a", Mark());
		}

		[Fact]
		public void KeepsASelectionOnOneLine() {
			Show("ab", "cd");
			// Shift+Left at a row start and Shift+Right at a row end do not cross rows, so nothing
			// is selected and Mark only shows the cursor.
			Press(Keys.Down, Keys.Shift | Keys.Left);
			Assert.Equal("1:#cd", Mark());
			Press(Keys.End, Keys.Shift | Keys.Right);
			Assert.Equal("1:cd#", Mark());
			// Up drops the one-character selection, so 'd' survives and the cursor keeps column 1
			// on row 0.
			Press(Keys.Shift | Keys.Left, Keys.Up);
			Assert.Equal("0:a#b", Mark());
			Mouse("OnMouseDown", 1, 1, 0);
			// A drag into row 1 is clipped to row 0, selecting from column 1 to the end of that
			// row.
			Mouse("OnMouseMove", 0, 2, 1);
			Assert.Equal("0:a#", Mark());
		}

		[Fact]
		public void RefusesAForbiddenCharacterWithAWarning() {
			Show("ab");
			m_list.SetInvalidChars("*?");
			List<string> shown = new List<string>();
			// Type does not return while a box waits for the user; this Forms timer ticks through
			// that box's message loop, closing every form except the test form and recording its
			// title.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer()) {
				timer.Interval = 100;
				timer.Tick += delegate {
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != m_form).ToArray()) {
						shown.Add(box.Text);
						box.Close();
					}
				};
				timer.Start();
				Type("x*");
			}
			Assert.Single(shown);
			// Only 'x' is inserted, and exactly one box was shown for the '*'.
			Assert.Equal("xab", m_items[0]);
		}

		[Fact]
		public void HandledKeysKeepTheFocusAndTabMovesIt() {
			TextBox box = new TextBox();
			box.Dock = DockStyle.Right;
			m_form.Controls.Add(box);
			Show("ab", "cd");
			Assert.True(m_list.Focused);
			foreach (Keys k in new Keys[] { Keys.Down, Keys.Up, Keys.Right, Keys.Left, Keys.End, Keys.Home }) {
				// ProcessDialogKey must report these navigation keys as handled, so focus stays on
				// the list.
				Assert.True(m_list.Key(k), k.ToString());
				Assert.True(m_list.Focused, k.ToString());
			}
			// Tab is not kept by the list, so the form moves focus to the text box.
			m_list.Key(Keys.Tab);
			Assert.True(box.Focused);
		}
	}
}
