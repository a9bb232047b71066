/*
 * Base type for items Polysort sorts, compared only through Less.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE.Convexhull
{
        [Serializable]
        public abstract class Ordered<T>
        {
            public abstract bool Less(Ordered<T> that);

        }
}
