/*
 * Records changes to a list of children as operations, each a from and a to index, where -1 marks
 * the missing side: an insertion is (-1, i) and a removal is (i, -1). An operation done elsewhere
 * goes through AdjustIndexes, which rebases it past every stored operation. At the same time it
 * shifts each stored operation to account for the incoming one. GetOldIndex maps a current index
 * back through the inverse of the history. Undo drops a child's operations and rebases what
 * follows, and GetNextIndex with Advance consume the list oldest first.
 */
using System.Collections;
using System.Collections.Generic;

namespace VALSANO.SceneFusion
{
    // Used to keep track of changes to a Unity object's children
    // This allows us to convert indexes from previous versions of
    // the client-side hierarhcy to the current version.
    internal class ChildHistory : IEnumerable<object>
    {
        /// <summary>
        /// Oldest operation first. A list passed to the second constructor is kept by reference, so
        /// every adjust and undo call changes the caller's list too.
        /// </summary>
        private List<Operation> m_operations;
        public int Count { get { return m_operations.Count; } }

        public ChildHistory()
        {
            m_operations = new List<Operation>();
        }
        
        public ChildHistory(List<Operation> operations)
        {
            m_operations = operations;
        }
        
        /// <summary>
        /// The child is optional. It is only consulted by Undo, which matches it by reference, and
        /// returned by the enumerator.
        /// </summary>
        public void AddMove(int from, int to, object child = null)
        {
            m_operations.Add(new Operation(from, to, child));
        }
        
        public void AddInsertion(int index, object child = null)
        {
            m_operations.Add(new Operation(-1, index, child));
        }
        
        public void AddRemoval(int index, object child = null)
        {
            m_operations.Add(new Operation(index, -1, child));
        }
        
        /// <summary>
        /// Returns the To of the oldest operation, or -1 when the history is empty. Advance then
        /// drops that operation.
        /// </summary>
        public int GetNextIndex()
        {
            if(m_operations.Count > 0) return m_operations[0].To;
            return -1;
        }

        public void Advance()
        {
            if(m_operations.Count > 0) m_operations.RemoveAt(0);
        }
        
        public void Clear()
        {
            m_operations.Clear();
        }

        /// <summary>
        /// Scans newest to oldest and compares each Child by reference. Each match is removed, and
        /// its inverse (To becomes From) is rebased through the operations that came after it,
        /// which are shifted in turn. Returns the rebased original From of the last match handled:
        /// the oldest match, or the newest when lastOnly is set. Returns -1 when nothing matches or
        /// the match was an insertion. Example: the history holds only "move c from 1 to 4", so
        /// Undo(c) returns 1.
        /// </summary>
        public int Undo(object child, bool lastOnly = false)
        {
            // Undo all past child operations
            int from = -1;
            int to = -1;
            for(int i = m_operations.Count - 1; i >= 0; i--)
            {
                if(m_operations[i].Child == child)
                {
                    from = m_operations[i].To;
                    to = m_operations[i].From;
                    m_operations.RemoveAt(i);
                    // After RemoveAt(i), the elements from i onward are exactly the operations
                    // recorded after the undone one. Starting at i rebases the inverse through
                    // those alone.
                    AdjustIndexes(ref from, ref to, false, i);
                    if(lastOnly) break;
                }
            }
            return to;
        }
        
        /// <summary>
        /// Read-only, unlike the adjust methods. Example: the history holds "insert at 2".
        /// GetOldIndex(5) applies the inverse removal at 2 and gives 4. GetOldIndex(2) gives -1,
        /// since that child did not exist earlier, and the loop stops there.
        /// </summary>
        public int GetOldIndex(int index)
        {
            for(int i = m_operations.Count - 1; i >= 0; i--)
            {
                Operation op = new Operation();
                op.From = m_operations[i].To;
                op.To = m_operations[i].From;
                index = AdjustRemovalIndex(index, op);
                if(index < 0) break;
            }   
            return index;
        }
        
        public void AdjustMove(ref int from, ref int to)
        {
            AdjustIndexes(ref from, ref to);
        }
        
        /// <summary>
        /// Like AdjustMove and AdjustRemoval, this also rewrites the stored operations. winTies
        /// decides a clash of two insertions at the same index. When true, the incoming index stays
        /// put and the stored insertion shifts up by one. When false, the incoming index shifts
        /// instead.
        /// </summary>
        public int AdjustInsertion(int index, bool winTies)
        {
            int dummy = -1;
            AdjustIndexes(ref dummy, ref index, winTies);
            return index;
        }
        
        public int AdjustRemoval(int index)
        {
            int dummy = -1;
            AdjustIndexes(ref index, ref dummy);
            return index;
        }
        
        /// <summary>
        /// Yields the Child of every operation, oldest first, including null for operations
        /// recorded without one.
        /// </summary>
        public IEnumerator<object> GetEnumerator()
        {
            for(int i = 0; i < m_operations.Count; i++)
            {
                yield return m_operations[i].Child;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Operation
        {
            public int From;
            public int To;
            public object Child;

            public Operation(int from, int to, object child = null)
            {
                From = from;
                To = to;
                Child = child;
            }

            public override string ToString ()
            {
                return "("+From+" -> "+To+", child: "+Child+")";
            }
        }

        // Takes a "from" and "to" index which was executed elsewhere
        // and update it so that it is adjusted for future changes in
        // the history
        private void AdjustIndexes(ref int from, ref int to, bool winTies = false, int index = 0)
        {
            // Update the adjuster from the first operation
            Operation adjuster = new Operation(from, to);
            // index is 0 for the public adjust calls. Undo passes the position of the removed
            // operation so older history is left untouched.
            for(int i = index; i < m_operations.Count; i++)
            {
                // Flip winTies flag when adjusting operation
                Operation operation = m_operations[i];
                // The stored operation gets the opposite tie rule from the adjuster, so exactly
                // one side of a same-index insertion clash moves.
                AdjustOperation(ref operation, adjuster, !winTies);
                // The adjuster is transformed against m_operations[i] while that slot still holds
                // its old value. Both transforms use the pre-step state, which is why the
                // write-back comes only after this line.
                AdjustOperation(ref adjuster, m_operations[i], winTies);
                m_operations[i] = operation;
                // Once the incoming operation becomes (-1, -1), later stored operations need no
                // shifting. An example is a move whose child a stored operation removed.
                if(adjuster.From < 0 && adjuster.To < 0)
                {
                    break;
                }
            }

            from = adjuster.From;
            to = adjuster.To;
        }

        /// <summary>
        /// Chooses the transform by shape. A negative From means an insertion; a negative To with a
        /// real From means a removal. Otherwise it is a move. An operation that is (-1, -1) is left
        /// as is.
        /// </summary>
        private void AdjustOperation(ref Operation operation, Operation adjuster, bool winTies)
        {
            if(operation.From < 0)
            {
                if(operation.To >= 0)
                {
                    operation.To = AdjustInsertionIndex(operation.To, adjuster, winTies);
                }
            }
            else if(operation.To < 0)
            {
                operation.From = AdjustRemovalIndex(operation.From, adjuster);
            }
            else
            {
                AdjustMoveIndexes(ref operation.From, ref operation.To, adjuster);
            }
        }

        /// <summary>
        /// Examples for a move from 2 to 5. An insertion at 0 makes it 3 to 6. A removal at 0 makes
        /// it 1 to 4. A removal at 2, the moved child itself, discards it as (-1, -1).
        /// </summary>
        private void AdjustMoveIndexes(ref int from, ref int to, Operation op)
        {
            int newFrom = from;
            int newTo = to;
            if(op.To >= 0)
            {
                if(op.To < to || (op.To == to && ((op.From > from) || (op.From < 0 && from < to))))
                {
                    newTo++;
                }
                if(op.To < from || (op.To == from && ((op.From > from) || (op.From < 0))))
                {
                    newFrom++;
                }
            }
            if(op.From >= 0)
            {
                if(op.From < from)
                {
                    newFrom--;
                }
                else if(op.From == from)
                {
                    if(op.To == -1)
                    {
                        // Object was removed, we can discard this move operation
                        from = -1;
                        to = -1;
                        return;
                    }
                    else
                    {
                        // A stored move of the same child makes the source follow that child to
                        // op.To. The destination is still corrected below.
                        newFrom = op.To;
                    }
                }
                if(op.From < to || (op.From == to && to > from))
                {
                    newTo--;
                }
            }

            from = newFrom;
            to = newTo;
        }

        /// <summary>
        /// Examples for an insertion at 3. A move from 5 to 1 lands at or before 3 and leaves from
        /// at or after 3, so the insertion shifts to 4. A removal at 1 shifts it to 2. An insertion
        /// at 3 is a tie, settled by winTies.
        /// </summary>
        private int AdjustInsertionIndex(int index, Operation op, bool winTies)
        {
            if(op.To >= 0)
            {
                if(op.From >= 0)
                {
                    if(op.To <= index && op.From >= index)
                        index++;
                    else if(op.From < index && op.To >= index)
                        index--;
                }
                else
                {
                    if(op.To < index || (op.To == index && !winTies))
                        index++;
                }
            }
            else
            {
                if(op.From >= 0 && op.From < index)
                    index--;
            }
            return index;
        }

        /// <summary>
        /// Follows one existing child through op. A child that is itself moved goes to op.To, a
        /// removed child yields -1, and any other child shifts. Example: index 4 after a move from
        /// 1 to 6 becomes 3, because the moved child left from before it and landed after it.
        /// </summary>
        private int AdjustRemovalIndex(int index, Operation op)
        {
            if(op.To >= 0)
            {
                if(op.From >= 0)
                {
                    if(op.From == index)
                    {
                        index = op.To;
                    }
                    else if(op.To <= index && op.From > index)
                        index++;
                    else if(op.From < index && op.To >= index)
                        index--;
                }
                else
                {
                    if(op.To <= index)
                        index++;
                }
            }
            else
            {
                if(op.From >= 0)
                {
                    if(op.From == index)
                        return -1; // Child was removed
                    else if(op.From < index)
                        index--;

                }
            }
            return index;
        }
    }
}
