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
