namespace GALVATRA.ShotAnalyzer.BE.Convexhull
{
    /// <summary>
    /// Circular doubly linked list node for the hull chains of Convexhull. A node on its own is a
    /// ring of one; a deleted node has no neighbours (Next and Prev are null).
    /// </summary>
    public class CDLL<T>
    {
        public T val;

        public CDLL(T val)
        {
            this.val = val;
            this.Next = this;
            this.Prev = this;
        }

        public CDLL<T> Next { get; private set; }
        public CDLL<T> Prev { get; private set; }

        /// <summary>
        /// Links elt in after this node and returns elt.
        /// </summary>
        public CDLL<T> Append(CDLL<T> elt)
        {
            elt.Prev = this;
            elt.Next = this.Next;
            this.Next.Prev = elt;
            this.Next = elt;
            return elt;
        }

        /// <summary>
        /// Links elt in before this node and returns elt.
        /// </summary>
        public CDLL<T> Prepend(CDLL<T> elt)
        {
            elt.Next = this;
            elt.Prev = this.Prev;
            this.Prev.Next = elt;
            this.Prev = elt;
            return elt;
        }

        public void Delete()
        {
            this.Next.Prev = this.Prev;
            this.Prev.Next = this.Next;
            this.Next = null;
            this.Prev = null;
        }

        public int Size()
        {
            int count = 1;
            for (var node = this.Next; node != null && node != this; node = node.Next)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Copies the values from this node on, following Next, into vals from index i; returns the
        /// index after the last one written.
        /// </summary>
        public int CopyInto(T[] vals, int i)
        {
            var node = this;
            do
            {
                vals[i++] = node.val;
                node = node.Next;
            } while (node != null && node != this);
            return i;
        }
    }
}
