namespace MeoMotion
{
    /// <summary>
    /// A plain stack whose items and count are open, because undo code reads the top entry in
    /// place and empties a stack by setting count to 0.
    /// </summary>
    public class UndoStack<T>
    {
        public T[] items = new T[64];
        public int count;

        public void Push(T item)
        {
            if (count == items.Length)
            {
                System.Array.Resize(ref items, items.Length * 2);
            }
            items[count] = item;
            count++;
        }

        public T Pop()
        {
            count--;
            return items[count];
        }
    }
}
