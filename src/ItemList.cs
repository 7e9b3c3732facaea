/*
 * Shows the lines of a SubsetList as a scrolled, fixed-pitch text view on an inner panel and lets
 * the user move a cursor, select and edit text within one line at a time. Keyboard input arrives
 * through ProcessDialogKey (navigation, clipboard, deletion) and ItemList_KeyPress (typed
 * characters); mouse input arrives through panel_MouseDown and panel_MouseMove. Cursor and
 * selection state lives in m_cursorX, m_cursorY and m_selectionX, and SetPos clamps it and scrolls
 * it into view. Every text change goes through the CurItem setter, which takes one undo snapshot
 * per line edit, widens the horizontal range and repaints. UpdateItems supplies the list, and a
 * timer toggles the cursor blink.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace MiriLia {
	public partial class ItemList : Control {
		/// <summary>
		/// Number of whole text rows that fit in the panel, set in ItemList_Resize and also used as
		/// the vertical page size.
		/// </summary>
		private int m_lines;
		/// <summary>
		/// Length in characters of the longest line across the full list, not only the shown
		/// subset; it sets the horizontal scroll range and is only ever raised between calls to
		/// UpdateItems.
		/// </summary>
		private int m_maxCharWidth;
		private Font m_font;
		private int m_fontWidth;
		private int m_fontHeight;
		private SubsetList m_items = new SubsetList();
		private Undoable m_undo = null;
		/// <summary>
		/// Index of the line painted pink while focused, or -1 for none; editing that line clears
		/// it.
		/// </summary>
		private int m_errorLine = -1;
		/// <summary>
		/// Selection anchor column on the cursor line, or -1 when there is no anchor; a selection
		/// never spans lines.
		/// </summary>
		private int m_selectionX = -1;
		private int m_cursorX = 0;
		private int m_cursorY = 0;
		/// <summary>
		/// Line whose current run of edits has already stored an undo snapshot; -1 makes the next
		/// change store a new one.
		/// </summary>
		private int m_curEditLine = -1;
		private string m_invalidChars = String.Empty;
		private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
		private bool m_cursorBlink = true;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.VScrollBar vScrollBar;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.HScrollBar hScrollBar;

		/// <summary>
		/// UpdateFont runs before the child controls are added; its call to ItemList_Resize does
		/// nothing while the client size is still empty.
		/// </summary>
		public ItemList() {
			InitializeComponent();

			UpdateFont(new Font("Lucida Console", 8));

			Controls.Add(panel);
			Controls.Add(label);
			Controls.Add(vScrollBar);
			Controls.Add(hScrollBar);

			// The wheel handler is attached to the control itself, which receives the wheel events
			// while it has focus.
			MouseWheel += new MouseEventHandler(panel_MouseWheel);
			panel.Paint += new PaintEventHandler(panel_Paint);

			// Every 500 ms the tick flips m_cursorBlink and repaints the cursor area, which makes
			// the caret blink.
			m_timer.Interval = 500;
			m_timer.Tick += new EventHandler(m_timer_Tick);
			m_timer.Start();
		}

		public void UpdateFont(Font font) {
			m_font = font;
			// Subtracting the width of "M" from that of "MM" cancels the renderer's fixed padding:
			// if "M" measures 14 and "MM" 21, each character cell is 7 pixels wide.
			m_fontWidth = TextRenderer.MeasureText("MM", m_font).Width - TextRenderer.MeasureText("M", m_font).Width;
			m_fontHeight = m_font.Height + 1;
			// Row height and cell width have changed, so the row count and scroll ranges are
			// recomputed.
			ItemList_Resize(this, EventArgs.Empty);
		}

		private void m_timer_Tick(object sender, EventArgs e) {
			m_cursorBlink = !m_cursorBlink;
			InvalidateCursor();
		}

		/// <summary>
		/// Draws the rows from the vertical scroll value onward, each cut on the left by the
		/// horizontal scroll value in characters, then overdraws the selection and caret on the
		/// cursor row when focused.
		/// </summary>
		private void panel_Paint(object sender, PaintEventArgs e) {
			if (m_items.Count > 0) {
				int left = hScrollBar.Value;
				int top = vScrollBar.Value;

				int y;

				// Draw all the text.
				for (y = 0; y < m_lines; y++) {
					if (top + y >= m_items.Count) break;

					if (Focused && m_errorLine == (top + y)) {
						e.Graphics.FillRectangle(Brushes.Pink, 0, y * m_fontHeight, panel.Width, m_fontHeight);
					}

					if (m_items[top + y].Length > left) {
						TextRenderer.DrawText(e.Graphics, m_items[top + y].Substring(left), m_font, new Point(0, y * m_fontHeight), SystemColors.WindowText, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
					}
				}
				if (Focused && m_cursorY >= top && m_cursorY < (top + m_lines)) {
					// Selection bounds in visible columns; the start is clamped to 0, so a
					// selection scrolled wholly off the left gives an end below the start and
					// nothing is drawn.
					int horizSelectStart = Math.Max(0, SelectionStart - left);
					int horizSelectEnd = SelectionEnd - left;

					if (horizSelectEnd >= horizSelectStart) {
						// The caret is a one-pixel change to the highlight rectangle while the
						// blink is on: with no selection start equals end, so useFullWidth draws a
						// 1-pixel bar at the cursor; with the cursor at the selection's left end,
						// useExactWidth trims one pixel off that edge instead.
						bool useFullWidth = m_cursorBlink && (m_cursorX - left) == horizSelectEnd;
						bool useExactWidth = m_cursorBlink && (m_cursorX - left) == horizSelectStart && !useFullWidth;
						e.Graphics.FillRectangle(SystemBrushes.Highlight, horizSelectStart * m_fontWidth + (useExactWidth ? 1 : 0), (m_cursorY - top) * m_fontHeight, (horizSelectEnd - horizSelectStart) * m_fontWidth + (useExactWidth ? -1 : useFullWidth ? 1 : 0), m_fontHeight);
						if (horizSelectEnd > horizSelectStart)
							TextRenderer.DrawText(e.Graphics, m_items[m_cursorY].Substring(left + horizSelectStart, horizSelectEnd - horizSelectStart), m_font, new Point(horizSelectStart * m_fontWidth, (m_cursorY - top) * m_fontHeight), SystemColors.HighlightText, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
					}
				}
			}
		}

		/// <summary>
		/// Restarting the timer resets the blink countdown, so the caret stays in its current phase
		/// for a full interval after each move. The invalidated rectangle covers the cursor line
		/// from selection start to end plus one pixel for the caret.
		/// </summary>
		public void InvalidateCursor() {
			m_timer.Stop();
			m_timer.Start();
			if (m_items.Count > 0) {
				int y = m_cursorY - vScrollBar.Value;
				panel.Invalidate(new Rectangle((SelectionStart - hScrollBar.Value) * m_fontWidth, y * m_fontHeight, (SelectionEnd - SelectionStart) * m_fontWidth + 1, m_fontHeight));
			}
		}

		public void InvalidateLine() {
			if (m_items.Count > 0) {
				int y = m_cursorY - vScrollBar.Value;
				panel.Invalidate(new Rectangle(0, y * m_fontHeight, panel.ClientSize.Width, m_fontHeight));
			}
		}

		public	void	SetUndoable(Undoable undo) {
			m_undo = undo;
		}

		/// <summary>
		/// Clears the edit, error and selection state for the new list. With reset or an empty list
		/// the view returns to the top; otherwise the cursor is clamped into the new list, which is
		/// only safe because Count is above zero there.
		/// </summary>
		public void UpdateItems(SubsetList items, bool reset) {
			m_curEditLine = -1;
			m_errorLine = -1;
			m_selectionX = -1;
			m_items = items;
			m_maxCharWidth = 0;

			if (reset || items.Count == 0) {
				hScrollBar.Value = 0;
				vScrollBar.Value = 0;
				m_cursorX = 0;
				m_cursorY = 0;
			} else {
				if (m_cursorY > items.Count - 1) m_cursorY = items.Count - 1;
				if (m_cursorX > CurItem.Length) m_cursorX = CurItem.Length;
			}

			for (int i = 0; i < items.FullCount; i++) {
				m_maxCharWidth = Math.Max(m_maxCharWidth, items.GetFullListItem(i).Length);
			}
			panel.BackColor = m_items.Count == 0 ? SystemColors.Control : SystemColors.Window;
			panel.Invalidate();
			UpdateScroll();
		}

		/// <summary>
		/// Marshals itself onto the UI thread when called from another thread. Maximum is Count - 1
		/// with LargeChange equal to the visible rows, so the highest reachable value is Count -
		/// m_lines: 50 items and 20 rows give Maximum 49 and a top row of at most 30.
		/// </summary>
		private void UpdateScroll() {
			if (!InvokeRequired) {
				// Setup vertical scroll bar.
				vScrollBar.Enabled = m_items.Count > m_lines;
				if (vScrollBar.Enabled) {
					vScrollBar.Maximum = m_items.Count - 1; // -1 because of LargeChange semantics.
					if (vScrollBar.Value > m_items.Count - m_lines) {
						vScrollBar.Value = m_items.Count - m_lines;
					}
				} else {
					vScrollBar.Value = 0;
				}

				// Setup horizontal scroll bar.
				int itemsW = label.Width / m_fontWidth;
				hScrollBar.Enabled = m_maxCharWidth > itemsW;
				if (hScrollBar.Enabled) { 
					hScrollBar.Maximum = m_maxCharWidth - 1;// -1 because of LargeChange semantics.
					if (hScrollBar.Value > m_maxCharWidth - itemsW) {
						hScrollBar.Value = m_maxCharWidth - itemsW;
					}
				} else {
					hScrollBar.Value = 0;
				}
			} else {
				Invoke(new ThreadStart(this.UpdateScroll));
			}
		}

		/// <summary>
		/// Takes an object so it matches ParameterizedThreadStart for Invoke; the label is brought
		/// in front of the panel and the scroll bars are disabled while it shows.
		/// </summary>
		public void ShowLabel(object o) {
			if (!InvokeRequired) {
				hScrollBar.Enabled = vScrollBar.Enabled = false;
				label.Text = (string)o;
				label.Visible = true;
				label.BringToFront();
			} else {
				Invoke(new ParameterizedThreadStart(ShowLabel), new object[] { o });
			}
		}

		public void HideLabel() {
			if (!InvokeRequired) {
				label.Visible = false;
			} else {
				Invoke(new ThreadStart(this.HideLabel));
			}
		}

		/// <summary>
		/// Each wheel event scrolls a whole page, whatever the size of Delta. The upper clamp runs
		/// before the lower one, so a list shorter than the view ends at 0.
		/// </summary>
		private void panel_MouseWheel(object sender, MouseEventArgs e) {
			if (e.Delta != 0) { // Just in case...
				int amtScroll = vScrollBar.Value;
				amtScroll += (e.Delta < 0 ? 1 : -1) * m_lines;
				if (amtScroll > m_items.Count - m_lines ) amtScroll = m_items.Count - m_lines ;
				if (amtScroll < 0) amtScroll = 0;
				if (vScrollBar.Value != amtScroll) {
					vScrollBar.Value = amtScroll;
				}
			}
		}

		/// <summary>
		/// Rows are counted only in whole multiples of the row height: a 100-pixel panel interior
		/// with 12-pixel rows gives 96, so 8 rows.
		/// </summary>
		private void ItemList_Resize(object sender, EventArgs e) {
			if (!this.ClientSize.IsEmpty) {
				int panelWidth = panel.ClientSize.Width;
				int panelHeight = panel.ClientSize.Height;
				// Chop off leftovers.
				panelHeight -= (panelHeight % m_fontHeight);
				// Get how many lines we have.
				vScrollBar.LargeChange = m_lines = panelHeight / m_fontHeight;
				// Set width.
				hScrollBar.LargeChange = panelWidth / m_fontWidth - 1;

				UpdateScroll();
				panel.Invalidate();
			}
		}

		private void vScrollBar_ValueChanged(object sender, EventArgs e) {
			panel.Invalidate();
		}

		private void hScrollBar_ValueChanged(object sender, EventArgs e) {
			panel.Invalidate();
		}

		/// <summary>
		/// Marks the line, puts the cursor at its start and repaints that row so the pink
		/// background appears.
		/// </summary>
		public void SetError(int y) {
			m_errorLine = y;
			SetPos(0, y);
			InvalidateLine();
		}

		/// <summary>
		/// Changing line drops the selection and ends the current undo group. The row is clamped to
		/// 0..Count-1 before the column is clamped to that row's length. The cursor area is
		/// invalidated before and after the move so both old and new regions repaint. The scroll
		/// bars then follow: with top row 10, 20 rows and cursor row 35, the top becomes 16 so rows
		/// 16 to 35 show.
		/// </summary>
		public void SetPos(int x, int y) {
			m_cursorBlink = true;
			InvalidateCursor();
			if (y != m_cursorY) {
				m_selectionX = -1;
				m_curEditLine = -1;
			}
			m_cursorX = x;
			m_cursorY = y;
			if (m_cursorY > m_items.Count - 1) m_cursorY = m_items.Count - 1;
			if (m_cursorY < 0) m_cursorY = 0;
			if (m_items.Count > 0 && m_cursorX > CurItem.Length) m_cursorX = CurItem.Length;
			if (m_cursorX < 0) m_cursorX = 0;
			InvalidateCursor();

			if (m_cursorX < hScrollBar.Value) hScrollBar.Value = m_cursorX;
			if (m_cursorX >= (hScrollBar.Value + hScrollBar.LargeChange)) hScrollBar.Value = m_cursorX - hScrollBar.LargeChange;

			if (m_cursorY < vScrollBar.Value) vScrollBar.Value = m_cursorY;
			if (m_cursorY > (vScrollBar.Value + m_lines - 1)) vScrollBar.Value = m_cursorY - m_lines + 1;
		}

		/// <summary>
		/// Reads and writes the line under the cursor.
		/// </summary>
		private string CurItem {
			get { 
				return m_items[m_cursorY]; 
			}
			set {
				//	Is this value different from the old one?
				if ( m_items[m_cursorY] != value ) {
					//	Increment the modifiecation count.
					bool fUpdateModification = false;

					//	Is this line already being edited?
					if ( m_curEditLine != m_cursorY ) {
						// The first change on a line since the cursor arrived stores the undo
						// snapshot before the new text is written, so it holds the pre-edit line;
						// later changes on the same line share that snapshot. m_undo must have
						// been set with SetUndoable before any edit.
						fUpdateModification = true;
						m_undo.StoreUndo( );
						
						m_curEditLine = m_cursorY;
					}//	end if.

					m_items[m_cursorY] = value;
					// The width only grows here; a shortened line keeps the old maximum.
					m_maxCharWidth = Math.Max(m_maxCharWidth, value.Length);

					if ( m_cursorY == m_errorLine ) {
						m_errorLine = -1;
					}

					InvalidateLine();
					UpdateScroll();

					if ( fUpdateModification ) {
						m_undo.UpdateModificationCount();
					}
				}
			}
		}

		/// <summary>
		/// Every character is treated as input so typed keys reach ItemList_KeyPress.
		/// </summary>
		protected override bool IsInputChar(char charCode) {
			return true;
		}

		/// <summary>
		/// Column-only moves change x and are applied after the switch; moves that change line call
		/// SetPos directly. Returning true marks handled keys as consumed.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			if (m_items.Count > 0) {
				int x1 = m_cursorX;
				int x = x1;
				bool shiftPressed = false;
				// The Shift flag only decides whether the column change extends the selection;
				// Shift plus Left or Right at a line edge does not wrap.
				if ((keyData & Keys.Shift) != 0) shiftPressed = true;

				switch (keyData) {
					case Keys.Left:
					case Keys.Shift | Keys.Left:
						if (m_cursorX > 0) {
							x--;
						} else if (m_cursorY > 0 && !shiftPressed) {
							SetPos(m_items[m_cursorY - 1].Length, m_cursorY - 1);
						}
						break;
					case Keys.Right:
					case Keys.Shift | Keys.Right:
						if (m_cursorX < CurItem.Length) {
							x++;
						} else if (m_cursorY < m_items.Count - 1  && !shiftPressed) {
							SetPos(0, m_cursorY + 1);
						}
						break;
					case Keys.Control | Keys.Left:
					case Keys.Control | Keys.Shift | Keys.Left:
						if (m_cursorX > 0) {
							// Words end at spaces and backslashes: in "ab cd" Ctrl+Left from
							// column 5 stops at column 2, and Ctrl+Right from column 0 stops at
							// column 3.
							x--;
							while (x > 0 && CurItem[x] != ' ' && CurItem[x] != '\\') x--;
							while (x > 0 && CurItem[x - 1] == ' ') x--;
						} else if (m_cursorY > 0 && !shiftPressed) {
							SetPos(m_items[m_cursorY - 1].Length, m_cursorY - 1);
						}
						break;
					case Keys.Control | Keys.Right:
					case Keys.Control | Keys.Shift | Keys.Right:
						if (m_cursorX < CurItem.Length) {
							x++;
							while (x < CurItem.Length && CurItem[x - 1] != ' ' && CurItem[x - 1] != '\\') x++;
							while (x < CurItem.Length && CurItem[x] == ' ') x++;
						} else if (m_cursorY < m_items.Count - 1 && !shiftPressed) {
							SetPos(0, m_cursorY + 1);
						}
						break;
					case Keys.Up:
						if (m_cursorY > 0) {
							SetPos(m_cursorX, m_cursorY - 1);
						} else {
							SetPos(0, 0);
						}
						break;
					case Keys.Down:
						if (m_cursorY < m_items.Count - 1) {
							SetPos(m_cursorX, m_cursorY + 1);
						} else {
							SetPos(CurItem.Length, m_cursorY);
						}
						break;
					case Keys.PageUp:
						// Pages move by one row less than the view so one row overlaps, and the
						// cursor moves by the same amount.
						if (vScrollBar.Value >= m_lines - 1) {
							vScrollBar.Value -= m_lines - 1;
							SetPos(m_cursorX, m_cursorY - m_lines + 1);
						} else {
							SetPos(m_cursorX, vScrollBar.Value);
							vScrollBar.Value = 0;
						}
						break;
					case Keys.PageDown:
						// Near the end the view is pinned to the last page and the cursor goes to
						// the bottom visible row, which SetPos clamps to the last line.
						if (vScrollBar.Value + m_lines - 1 <= m_items.Count - m_lines) {
							vScrollBar.Value += m_lines - 1;
							SetPos(m_cursorX, m_cursorY + m_lines - 1);
						} else {
							SetPos(m_cursorX, vScrollBar.Value + m_lines - 1);
							vScrollBar.Value = Math.Max(0, m_items.Count - m_lines);
						}
						break;
					case Keys.Home:
					case Keys.Shift | Keys.Home:
						x = 0;
						break;
					case Keys.Control | Keys.Home:
						SetPos(0, 0);
						break;
					case Keys.End:
					case Keys.Shift | Keys.End:
						x = CurItem.Length;
						break;
					case Keys.Control | Keys.End:
						SetPos(m_items[m_items.Count - 1].Length, m_items.Count - 1);
						break;
					case Keys.Control | Keys.A:
						SelectAll();
						break;
					case Keys.Control | Keys.C:
						Copy();
						break;
					case Keys.Control | Keys.X:
					case Keys.Shift | Keys.Delete:
						Cut();
						break;
					case Keys.Control | Keys.V:
					case Keys.Shift | Keys.Insert:
						Paste();
						break;
					case Keys.Delete:
						if (IsSelected) Delete();
						else if (m_cursorX < CurItem.Length) {
							// Without a selection Delete removes the character after the cursor.
							CurItem = CurItem.Substring(0, m_cursorX) + CurItem.Substring(m_cursorX + 1);
						}
						break;
					case Keys.Back:
						if (IsSelected) Delete();
						else if (m_cursorX > 0) {
							InvalidateCursor();
							m_selectionX = -1;
							// Backspace removes the character before the cursor and then moves the
							// cursor one left.
							CurItem = CurItem.Substring(0, m_cursorX - 1) + CurItem.Substring(m_cursorX);
							SetPos(m_cursorX - 1, m_cursorY);
						}
						break;
					default:
						return base.ProcessDialogKey(keyData);
				}
				// When the column changed, Shift anchors the selection at the old column unless an
				// anchor already exists; without Shift the old selection is repainted and dropped.
				if (x != x1) {
					if (shiftPressed) {
						if (m_selectionX == -1) m_selectionX = x1;
					} else {
						InvalidateCursor();
						m_selectionX = -1;
					}
					SetPos(x, m_cursorY);
				}
				return true;
			}

			// Keys the switch does not handle, and all keys on an empty list, go to the base class.
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// A selection exists only when an anchor is set and differs from the cursor column.
		/// </summary>
		public bool IsSelected {
			get {
				return m_items.Count > 0 && m_selectionX != -1 && m_selectionX != m_cursorX;
			}
		}

		/// <summary>
		/// Orders anchor and cursor: anchor 7 and cursor 3 give the range 3 to 7; with no anchor
		/// both ends equal the cursor.
		/// </summary>
		private int SelectionStart {
			get {
				return m_selectionX == -1 || m_selectionX >= m_cursorX ? m_cursorX : m_selectionX;
			}
		}

		private int SelectionEnd {
			get {
				return m_selectionX == -1 || m_selectionX <= m_cursorX ? m_cursorX : m_selectionX;
			}
		}

		public void Copy() {
			if (IsSelected) {
				Clipboard.SetText(CurItem.Substring(SelectionStart, SelectionEnd - SelectionStart));
			}
		}

		public void CopyEvent(object sender, EventArgs e) {
			Copy();
		}

		public void Cut() {
			if (IsSelected) {
				Copy();
				Delete();
			}
		}

		public void CutEvent(object sender, EventArgs e) {
			Cut();
		}

		/// <summary>
		/// Removes any selection from the line first, inserts the clipboard text at the cursor and
		/// places the cursor after it before writing the line back.
		/// </summary>
		public void Paste() {
			if (m_items.Count == 0) return;
			string txt = CurItem;
			if (IsSelected) {
				txt = txt.Substring(0, SelectionStart) + txt.Substring(SelectionEnd);
				m_cursorX = SelectionStart;
				m_selectionX = -1;
			}
			string newTxt = Clipboard.GetText();
			txt = txt.Substring(0, m_cursorX) + newTxt + txt.Substring(m_cursorX);
			m_cursorX += newTxt.Length;
			CurItem = txt;
		}

		public void PasteEvent(object sender, EventArgs e) {
			Paste();
		}

		/// <summary>
		/// The line is written and the cursor placed while the anchor still defines SelectionStart,
		/// so the anchor is cleared last. Without a selection the range is empty and the setter
		/// sees no change.
		/// </summary>
		public void Delete() {
			CurItem = CurItem.Substring(0, SelectionStart) + CurItem.Substring(SelectionEnd);
			m_cursorX = SelectionStart;
			m_selectionX = -1;
		}

		public void DeleteEvent(object sender, EventArgs e) {
			Delete();
		}

		/// <summary>
		/// Selects only the cursor line, anchored at column 0 with the cursor at its end.
		/// </summary>
		public void SelectAll() {
			if (m_items.Count > 0) {
				m_selectionX = 0;
				m_cursorX = CurItem.Length;
				InvalidateLine();
			}
		}

		public void SelectAllEvent(object sender, EventArgs e) {
			SelectAll();
		}

		public void SetInvalidChars(string s) {
			m_invalidChars = s;
		}

		void ItemList_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Characters below space are skipped here; backspace and other control keys are
			// handled in ProcessDialogKey.
			if (m_items.Count > 0 && e.KeyChar >= ' ') {
				if (m_invalidChars.IndexOf(e.KeyChar) != -1) {
					MessageBox.Show(this, "Cannot use invalid characters: " + m_invalidChars, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				} else {
					string txt = CurItem;
					if (IsSelected) {
						txt = CurItem.Substring(0, SelectionStart) + CurItem.Substring(SelectionEnd);
						m_cursorX = SelectionStart;
					}
					m_selectionX = -1;
					// A typed character replaces the selection, if any, and SetPos then moves the
					// cursor past it and scrolls it into view.
					txt = txt.Substring(0, m_cursorX) + e.KeyChar + txt.Substring(m_cursorX);
					CurItem = txt;
					SetPos(m_cursorX + 1, m_cursorY);
				}
			}
		}

		/// <summary>
		/// Painting draws the caret only while focused, so gaining or losing focus repaints the
		/// cursor area.
		/// </summary>
		private void ItemList_Enter(object sender, EventArgs e) {
			InvalidateCursor();
		}

		void ItemList_Leave(object sender, System.EventArgs e) {
			InvalidateCursor();
		}

		/// <summary>
		/// Double-click selects a word at the cursor: a run of spaces if the clicked character is a
		/// space, otherwise up to the nearest space or backslash. A plain click sets the anchor at
		/// the new cursor so dragging selects; Shift-click moves the cursor and keeps an existing
		/// anchor on the same line. Right-click keeps a selection it lands inside and opens an edit
		/// menu.
		/// </summary>
		private void panel_MouseDown(object sender, MouseEventArgs e) {
			// cx rounds to the nearest character boundary while cxClick is the cell under the
			// pointer: with 7-pixel cells and X 18, cx is 3 and cxClick is 2.
			int cx = hScrollBar.Value + (e.X + m_fontWidth / 2) / m_fontWidth;
			int cxClick = hScrollBar.Value + e.X / m_fontWidth;
			int cy = vScrollBar.Value + e.Y / m_fontHeight;

			if (!Focused) Focus();

			if (e.Button == MouseButtons.Left) {
				if (e.Clicks == 2 && m_cursorX == cx && m_cursorY == cy && m_items.Count > 0 && cxClick + 1 <= CurItem.Length) {
					InvalidateCursor();
					m_selectionX = cxClick;
					m_cursorX = cxClick + 1;
					if (CurItem[m_selectionX] == ' ') {
						while (m_selectionX > 0 && CurItem[m_selectionX - 1] == ' ') m_selectionX--;
						while (m_cursorX < CurItem.Length && CurItem[m_cursorX] == ' ') m_cursorX++;
					} else {
						while (m_selectionX > 0 && CurItem[m_selectionX - 1] != ' ' && CurItem[m_selectionX - 1] != '\\') { 
							m_selectionX--; 
						}
						while (m_cursorX < CurItem.Length && CurItem[m_cursorX] != ' ' && CurItem[m_cursorX] != '\\') m_cursorX++;
					}
					InvalidateCursor();
				} else 	if ((Control.ModifierKeys & Keys.Shift) != 0) {
						SetPos(cx, cy);
					} else {
						InvalidateCursor();
						m_selectionX = -1;
						SetPos(cx, cy);
						m_selectionX = m_cursorX;
					}
			} else if (e.Button == MouseButtons.Right) {
				if (!(IsSelected && cx >= SelectionStart && cx <= SelectionEnd && cy == m_cursorY)) {
					InvalidateCursor();
					m_selectionX = -1;
					SetPos(cx, cy);
				}
				ContextMenu m = new ContextMenu();
				if (IsSelected) {
					m.MenuItems.Add(new MenuItem("Cu&t", new EventHandler(CutEvent), Shortcut.CtrlX));
					m.MenuItems.Add(new MenuItem("&Copy", new EventHandler(CopyEvent), Shortcut.CtrlC));
				}
				m.MenuItems.Add(new MenuItem("&Paste", new EventHandler(PasteEvent), Shortcut.CtrlV));
				if (IsSelected) {
					m.MenuItems.Add(new MenuItem("&Delete", new EventHandler(DeleteEvent), Shortcut.Del));
				}
				m.MenuItems.Add("-");
				m.MenuItems.Add(new MenuItem("&Select Entire Line", new EventHandler(SelectAllEvent), Shortcut.CtrlA));
				m.Show(this, e.Location);
			}
		}

		/// <summary>
		/// Dragging moves the cursor only along its current line, using the cell under the pointer.
		/// </summary>
		private void panel_MouseMove(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				SetPos(hScrollBar.Value + e.X / m_fontWidth, m_cursorY);
			}
		}

    /// <summary>
    /// Puts the panel at the top left, the scroll bars along its right and bottom edges, and the
    /// message label inside the panel's 3D border, trimmed to whole rows.
    /// </summary>
    private void ItemList_Layout(object sender, LayoutEventArgs e) {
      int panelWidth = this.Width - vScrollBar.Width;
      int panelHeight = this.Height - hScrollBar.Height;
      int labelWidth = panelWidth - SystemInformation.Border3DSize.Width * 2;
      int labelHeight = panelHeight - SystemInformation.Border3DSize.Height * 2;
      labelHeight -= (labelHeight % m_fontHeight);

      panel.Location = new Point(0, 0);
      panel.Size = new Size(panelWidth, panelHeight);

      hScrollBar.Location = new Point(0, panelHeight);
      hScrollBar.Width = panelWidth;

      vScrollBar.Location = new Point(panelWidth, 0);
      vScrollBar.Height = panelHeight;

      label.Location = new Point(SystemInformation.Border3DSize.Width, SystemInformation.Border3DSize.Height);
      label.Size = new Size(labelWidth, labelHeight);
    }
	}
}
