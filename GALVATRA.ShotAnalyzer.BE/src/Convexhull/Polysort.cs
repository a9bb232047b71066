/*
 * Sorts an array of Ordered items in place with a recursive quicksort that compares only through
 * Less.
 */
namespace GALVATRA.ShotAnalyzer.BE.Convexhull
{
    public class Polysort
    {
        private static void swap<T>(T[] arr, int s, int t)
        {
            T temp;
            temp = arr[s];
            arr[s] = arr[t];
            arr[t] = temp;
        }
        private static void qsort<T>(Ordered<T>[] arr, int a, int b)
        {
            if (a < b)
            {
                int l = a, r = b;
                // The middle element is the pivot; [3,1,2] with pivot 1 swaps 3 and 1, leaving l=1
                // and r=0, then recurses on ranges 0..0 and 1..2.
                Ordered<T> p = arr[(l + r) / 2];

                do
                {
                    while (arr[l].Less(p)) l++;
                    while (p.Less(arr[r])) r--;

                    if (l <= r)
                    {
                        swap(arr, l, r);
                        l++; r--;
                    }
                } while (l <= r);
                qsort(arr, a, r);
                qsort(arr, l, b);
            }
        }
        public static void Quicksort<T>(Ordered<T>[] arr)
        {
            // An empty array gives b = -1, so qsort does nothing.
            Polysort.qsort(arr, 0, arr.Length - 1);
        }
    }
}
