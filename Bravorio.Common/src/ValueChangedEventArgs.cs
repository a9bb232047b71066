/*
 * Event data that carries one value of type T, set in the constructor and read-only after that.
 */
using System;

namespace Bravorio.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        private T mValue;

        public ValueChangedEventArgs(T propertyValue)
        {
            mValue = propertyValue;
        }

        public T Value
        {
            get { return mValue; }
        }
    }
}
