using System.Linq;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
	/// <summary>
	/// Queue of palette changes. Entries of zero or more are texture indices, and negative entries
	/// are skipped when remapping.
	/// </summary>
	internal class PaletteDiffQueue
	{
		private ksLinkedList<int> m_diffs = new ksLinkedList<int>();
		
		public int Count { get { return m_diffs.Count; } }
		
		/// <summary>
		/// Each negative entry counts +1 and each other entry counts -1, so {-1, 3, 5} gives -1.
		/// </summary>
		public int Delta()
		{
			int delta = 0;
			foreach (int value in m_diffs)
			{
				if (value < 0)
					delta++;
				else
					delta--;
			}
			return delta;
		}
		
		public void Enqueue(int diff) { m_diffs.Add(diff); }
		
		public int Dequeue()
		{
			int diff = m_diffs.First;
			if (m_diffs.Count > 0)
				m_diffs.RemoveAt(0);
			return diff;
		}

		/// <summary>
		/// Maps a stream index to the current palette. Each entry below the index lowers it by one,
		/// and a matching entry yields -1. With entries {2}, 3 maps to 2 and 2 maps to -1.
		/// </summary>
		public int AdjustIndex(int index, bool removed = false)
		{
			foreach (int diff in m_diffs)
			{
				if (diff < 0) continue;
				if (diff == index)
				{
					if (removed) m_diffs.RemoveCurrent();
					return -1;    // there is an entry for the value trying to be added, ignore it
				}
				else if (index > diff)
				{
					index--;        // values above the added index are shifted down by 1
				}
				else if (removed)
				{
					m_diffs.Current--;     // missing values above the removed index are shifted down
				}
			}
			return index;
		}
		
		public void AppendTo(PaletteDiffQueue queue)
		{
			foreach (int value in m_diffs)
				queue.Enqueue(value);
		}
		
		public int[] ToArray()
		{
			return m_diffs.ToArray();
		}
	}
}
