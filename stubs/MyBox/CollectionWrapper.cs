// Stand-in for MyBox's CollectionWrapper<T>: a serializable wrapper around an array, read through its Value field.
using System;

namespace MyBox
{
    [Serializable]
    public class CollectionWrapper<T>
    {
        public T[] Value = new T[0];
    }
}
