namespace ShotAnalyzer.Utilities
{
        /// <summary>
        /// Base type for Polysort; Less must be a strict ordering, or the quicksort scans can run
        /// past the array ends.
        /// </summary>
        public abstract class Ordered<T>
        {
            public abstract bool Less(Ordered<T> that);

        }
}
