/*
 * Holds send tasks in order and gives them a shared per-call byte budget, serving the front task
 * until it reports Finished.
 */
using System.Collections.Generic;

namespace VALSANO.SceneFusion
{
	internal class SendTaskQueue : IEnumerable<ISendTask>
	{
		private int m_maxSegmentSize;
		
		private Queue<ISendTask> m_queue = new Queue<ISendTask>();
		
		public int Count { get { return m_queue.Count; } }
		
		public SendTaskQueue(int maxSegmentSize)
		{
			m_maxSegmentSize = maxSegmentSize;
		}
		
		public void Add(ISendTask task)
		{
			m_queue.Enqueue(task);
		}
		
		public void Clear()
		{
			m_queue.Clear();
		}
		
		public void ProcessTasks()
		{
			int maxBytes = m_maxSegmentSize;
			// Stops when the budget is used up, or when an unfinished task sends nothing, which
			// would otherwise loop forever; a task that overshoots leaves the budget negative.
			while (maxBytes > 0 && m_queue.Count > 0)
			{
				ISendTask task = m_queue.Peek();
				int sentBytes = task.SendSegment(maxBytes);
				maxBytes -= sentBytes;
				if (task.Finished) m_queue.Dequeue();
				else if (sentBytes <= 0) break;
			}
		}
		
		public IEnumerator<ISendTask> GetEnumerator()
		{
			return m_queue.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
