// Stand-in for the ElreVia IDE: a small working replacement of its Utilities library (called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>A pair of values; the fields are named as the host library names them.</summary>
    public struct Pair<A, B>
    {
        public A first;
        public B second;

        public Pair(A a, B b)
        {
            first = a;
            second = b;
        }
    }

    /// <summary>Sequence helpers in functional style; the sequences are evaluated lazily where they can be.</summary>
    public static class Fun
    {
        public static IEnumerable<B> Map<A, B>(Func<A, B> f, IEnumerable<A> seq) => seq.Select(f);

        public static IEnumerable<T> Filter<T>(Func<T, bool> pred, IEnumerable<T> seq) => seq.Where(pred);

        public static Func<T, bool> And<T>(Func<T, bool> p1, Func<T, bool> p2) => x => p1(x) && p2(x);

        public static IEnumerable<T> Join<T>(IEnumerable<T> seq1, IEnumerable<T> seq2) => seq1.Concat(seq2);

        public static IEnumerable<T> Join<T>(IEnumerable<IEnumerable<T>> seqs) => seqs.SelectMany(s => s);

        /// <summary>A sequence of the given elements.</summary>
        public static IEnumerable<T> Tuple<T>(params T[] elements) => elements;

        public static IList<T> Sorted<T>(IEnumerable<T> seq) => Sorted(Comparer<T>.Default.Compare, seq);

        /// <summary>A sorted copy; elements that compare equal keep their order.</summary>
        public static IList<T> Sorted<T>(Comparison<T> cmp, IEnumerable<T> seq)
        {
            return seq.OrderBy(x => x, Comparer<T>.Create(cmp)).ToList();
        }

        /// <summary>Drops repeated elements, keeping the first of each in order.</summary>
        public static IEnumerable<T> Unique<T>(IEnumerable<T> seq) => seq.Distinct();

        public static bool IsEmpty<T>(IEnumerable<T> seq) => !seq.Any();

        public static T First<T>(IEnumerable<T> seq) => seq.First();

        /// <summary>The first element that matches, or the default value.</summary>
        public static T Find<T>(Func<T, bool> pred, IEnumerable<T> seq) => seq.FirstOrDefault(pred);

        public static bool Exists<T>(IEnumerable<T> seq, Func<T, bool> pred) => seq.Any(pred);

        public static Pair<A, B> Pair<A, B>(A a, B b) => new Pair<A, B>(a, b);
    }

    /// <summary>Read-only typed view of an untyped collection.</summary>
    public class CollectionROAdaptor<T> : IEnumerable<T>
    {
        private readonly ICollection m_collection;

        public CollectionROAdaptor(ICollection collection)
        {
            m_collection = collection;
        }

        public IEnumerator<T> GetEnumerator() => m_collection.Cast<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A message position packs a text offset into its upper 16 bits and the position into the
    /// lower 48 bits.
    /// </summary>
    public static class PositionHelper
    {
        public static void SplitPosition(long lPackedPosition, out long lPosition, out short sOffset)
        {
            lPosition = lPackedPosition & 0xFFFFFFFFFFFFL;
            sOffset = (short)(lPackedPosition >> 48);
        }
    }

    /// <summary>A memory stream; its content stays readable by ToArray after Close.</summary>
    public class ChunkedMemoryStream : MemoryStream { }
}
