// Stand-in replacement for the KS.Reactor networking library's linked list, written from its callers in src/.
// Current and RemoveCurrent act on the element that the running foreach has reached.
using System.Collections;
using System.Collections.Generic;

namespace KS.Reactor
{
    public class ksLinkedList<T> : IEnumerable<T>
    {
        private class Node
        {
            public T Value;
            public Node Next;
            public Node Previous;
        }

        private Node m_head;
        private Node m_tail;
        private Node m_current;
        private int m_count;

        public int Count { get { return m_count; } }

        public T First { get { return m_head == null ? default(T) : m_head.Value; } }

        public T Current
        {
            get { return m_current.Value; }
            set { m_current.Value = value; }
        }

        public void Add(T value)
        {
            Node node = new Node { Value = value, Previous = m_tail };
            if (m_tail == null) m_head = node;
            else m_tail.Next = node;
            m_tail = node;
            m_count++;
        }

        public bool Contains(T value)
        {
            return Find(value) != null;
        }

        public bool Remove(T value)
        {
            Node node = Find(value);
            if (node == null) return false;
            Unlink(node);
            return true;
        }

        public void RemoveAt(int index)
        {
            Node node = m_head;
            for (int i = 0; i < index && node != null; i++) node = node.Next;
            if (node == null) throw new System.ArgumentOutOfRangeException("index");
            Unlink(node);
        }

        public void RemoveCurrent()
        {
            Unlink(m_current);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (Node node = m_head; node != null; node = node.Next)
            {
                m_current = node;
                yield return node.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private Node Find(T value)
        {
            for (Node node = m_head; node != null; node = node.Next)
            {
                if (EqualityComparer<T>.Default.Equals(node.Value, value)) return node;
            }
            return null;
        }

        // The node keeps its Next, so a foreach standing on it goes on to the node after it.
        private void Unlink(Node node)
        {
            if (node.Previous == null) m_head = node.Next;
            else node.Previous.Next = node.Next;
            if (node.Next == null) m_tail = node.Previous;
            else node.Next.Previous = node.Previous;
            m_count--;
        }
    }
}
