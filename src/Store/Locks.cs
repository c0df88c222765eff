/*
 * Wraps Monitor locking. One pair of static calls takes and releases a single object's lock, and a
 * disposable holder takes two objects' locks when constructed and releases both when disposed.
 */
using System;
using System.Threading;

namespace b
{
    static class S
    {
        public static void A(object obj)
        {
            Monitor.Enter(obj);
        }

        public static void a(object obj)
        {
            Monitor.Exit(obj);
        }
    }
}

namespace b
{
    /// <summary>
    /// Holds the locks of two objects until disposed.
    /// </summary>
    class s : IDisposable
    {
        object _x;
        object _y;

        internal s(object x, object y)
        {
            _x = x;
            _y = y;
            Monitor.Enter(_x);
            Monitor.Enter(_y);
        }

        public void Dispose()
        {
            // Exits in the reverse of entry order. Monitor locks are reentrant, so passing the
            // same object twice enters it twice and exits it twice.
            Monitor.Exit(_y);
            Monitor.Exit(_x);
        }
    }
}
