// Stand-in of Unity's UniLinq (its copy of LINQ), not the library: each call hands on to System.Linq.
// Each method has a last optional parameter, so that where a file also has `using System.Linq;` the
// compiler takes System.Linq's method instead of finding the call ambiguous.
using System;
using System.Collections.Generic;

namespace UniLinq
{
    public static class Enumerable
    {
        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector, bool uniLinq = true) { return System.Linq.Enumerable.Select(source, selector); }

        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source, bool uniLinq = true) { return System.Linq.Enumerable.ToArray(source); }

        public static bool Any<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, bool uniLinq = true) { return System.Linq.Enumerable.Any(source, predicate); }
    }
}
