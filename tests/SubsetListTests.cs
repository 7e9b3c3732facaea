/*
 * Builds a four-entry SubsetList for each test and checks its views. These are a subset of chosen
 * positions, a preview layer that takes edits, Clone and Clear, and Clear running against a writer
 * thread.
 */
using System.Threading;
using Xunit;

namespace MiriLia {
	public class SubsetListTests {
		private SubsetList m_list = new SubsetList();

		public SubsetListTests() {
			foreach (string s in new string[] { "a", "b", "c", "d" }) {
				m_list.Add(s);
			}
		}

		[Fact]
		public void SubsetShowsItsPositionsAndWritesThrough() {
			m_list.UseSubset(true);
			Assert.Equal(0, m_list.Count);
			// Subset order follows the order of adds, so index 0 is "d" and writing index 1 lands
			// on full-list position 1.
			m_list.AddSubsetItem(3);
			m_list.AddSubsetItem(1);
			Assert.Equal(2, m_list.Count);
			Assert.Equal(4, m_list.FullCount);
			Assert.Equal("d", m_list[0]);
			m_list[1] = "B";
			Assert.Equal("B", m_list.GetFullListItem(1));
			m_list.UseSubset(false);
			Assert.Equal(4, m_list.Count);
			Assert.Equal("c", m_list[2]);
		}

		[Fact]
		public void PreviewTakesEditsAndFullListKeepsItsEntries() {
			m_list.UsePreview(true);
			// With preview on, the edit stays in the preview while the full list keeps "a";
			// turning preview off shows "a" again.
			m_list[0] = "x";
			m_list.UseSubset(true);
			m_list.AddSubsetItem(0);
			Assert.Equal("x", m_list[0]);
			Assert.Equal("a", m_list.GetFullListItem(0));
			m_list.UsePreview(false);
			Assert.Equal("a", m_list[0]);
		}

		[Fact]
		public void CloneCopiesEntriesOnlyAndClearEmpties() {
			m_list.UsePreview(true);
			m_list[0] = "x";
			m_list.UseSubset(true);
			// Although subset and preview are on, the clone has all 4 entries with "a" first, and
			// writing to the clone leaves the original unchanged.
			SubsetList clone = m_list.Clone();
			Assert.Equal(4, clone.Count);
			Assert.Equal("a", clone[0]);
			clone[3] = "y";
			Assert.Equal("d", m_list.GetFullListItem(3));
			m_list.Clear();
			Assert.Equal(0, m_list.Count);
			Assert.Equal(0, m_list.FullCount);
			m_list.Add("e");
			Assert.Equal("e", m_list[0]);

			Thread worker = new Thread(delegate () {
				for (int i = 0; i < 200000; i++) {
					m_list.Add("f" + i);
				}
			});
			worker.Start();
			while (worker.IsAlive) {
				m_list.Clear();
				// Clear runs against Add on another thread; Count is checked again on each pass,
				// and no entry read may be null.
				for (int i = 0; i < m_list.Count; i++) {
					Assert.NotNull(m_list[i]);
				}
			}
		}
	}
}
