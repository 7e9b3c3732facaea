/*
 * Holds a list of strings that can be viewed through an optional subset of indices and an optional
 * preview snapshot. The indexer reads the preview copy when one exists, else the live items, then
 * maps the index through the subset if one is active. Call UseSubset(true) before AddSubsetItem.
 */
using System.Collections.Generic;

namespace MiriLia {
    public class SubsetList {
        private object m_lock = new object();
        private List<string> m_items = new List<string>();
        private List<string> m_preview = null;
        private List<int> m_subset = null;


        public SubsetList() {
        }

        /// <summary>
        /// The clone gets only the full item list and starts with no subset and no preview.
        /// </summary>
        public SubsetList Clone() {
            SubsetList list = new SubsetList();
            list.m_items.AddRange(m_items);
            return list;
        }

        public void Clear() {
            lock (m_lock) {
                m_items.Clear();
                m_subset = null;
                m_preview = null;
            }
        }

        public int Count {
            get {
                int ret_val = 0;
                lock (m_lock) {
                    if (m_subset == null) {
                        ret_val = m_items.Count;
                    }
                    else {
                        ret_val = m_subset.Count;
                    }
                }
                return ret_val;
            }
        }

        public int FullCount {
            get { return m_items.Count; }
        }

        public void Add(string s) {
            lock (m_lock) {
                m_items.Add(s);
            }
        }

        /// <summary>
        /// Turning the subset on starts it empty, so Count is zero until indices are added; turning
        /// it off discards them.
        /// </summary>
        public void UseSubset(bool use) {
            if (use) {
                m_subset = new List<int>();
            }
            else {
                m_subset = null;
            }
        }

        /// <summary>
        /// Items added after this call go only to the live list, not to the preview copy.
        /// </summary>
        public void UsePreview(bool use) {
            if (use) {
                m_preview = new List<string>(m_items);
            }
            else {
                m_preview = null;
            }
        }

        public void AddSubsetItem(int i) {
            lock (m_lock) {
                m_subset.Add(i);
            }
        }

        public string GetFullListItem(int index) {
            return m_items[index];
        }

        /// <summary>
        /// With subset [4, 7], this[1] reads position 7 of the preview or live list; without a
        /// subset the index is used directly.
        /// </summary>
        public string this[int index] {
            get {
                lock (m_lock) {
                    List<string> p = m_preview != null ? m_preview : m_items;

                    if (m_subset == null) {
                        return p[index];
                    }
                    else {
                        return p[m_subset[index]];
                    }
                }
            }
            // While a preview is active, writes change the preview copy and leave the live items
            // untouched.
            set {
                lock (m_lock) {
                    List<string> p = m_preview != null ? m_preview : m_items;

                    if (m_subset == null) {
                        p[index] = value;
                    }
                    else {
                        p[m_subset[index]] = value;
                    }
                }
            }
        }
    }
}
