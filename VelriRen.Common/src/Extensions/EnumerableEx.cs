using System;
using System.Collections.Generic;
using System.Linq;

namespace VelriRen.Common.Extensions
{
  public static class EnumerableEx
  {
    /// <summary>
    /// Determine whether an item in the sequence has a string equal to value by a specified comparison type.
    /// </summary>
    /// <param name="value">The string to compare to each item in the sequence.</param>
    /// <param name="comparisonType">One of the enumeration values that determines how the strings will be compared.</param>
    /// <returns>true if a value equal to value by parameter comparisonType occurs in the sequence; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">source is null.</exception>
    public static bool Contains<TSource>(this IEnumerable<TSource> source, string value, StringComparison comparisonType)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));

      // A value-type item cannot be null, so for value types a null value matches items equal to
      // default, such as 0 for int. For reference types a null item gives a null string, which
      // string.Compare treats as equal to a null value.
      return (typeof(TSource).IsValueType)
        ? (value == null) ? source.Any(isDefault) : source.Any(item => string.Compare(item.ToString(), value, comparisonType) == 0)
        : source.Any(item => string.Compare(item?.ToString(), value, comparisonType) == 0);
    }

    /// <summary>
    /// Is the value of the specified generic type its default value.
    /// </summary>
    /// <param name="value">The value to test.</param>
    /// <returns>true if value is its default value, false if value is not its default value.</returns>
    private static bool isDefault<T>(T value)
    {
      return EqualityComparer<T>.Default.Equals(value, default(T));
    }

    /// <summary>
    /// Merges an IEnumerable that is defined by a selector function like a Linq SelectMany function,
    /// but returns the full list rather than only the sub-items returned by selector.
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <param name="source">A sequence of values to invoke a transform function on</param>
    /// <param name="selector">A transform function to apply to each element.</param>
    /// <exception cref="ArgumentNullException">source is null.</exception>
    /// <exception cref="ArgumentNullException">selector is null.</exception>
    /// <returns>This function merges IEnumerables together as opposed to SelectMany which only returns the items
    /// of the IEnumerable selected.  This is helpful when building object trees.  If the TSource has a sub-object
    /// of TSource and you want the list generally.  For example:
    ///
    /// IEnumerable&lt;Skill&gt; children = (IEnumerable&lt;Skill&gt;)skill.children;
    /// var allSkills = skills.MergeMany(s =&gt; children);
    /// </returns>
    public static IEnumerable<TSource> MergeMany<TSource>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TSource>> selector)
    {
      // In an iterator these checks run on the first MoveNext, not when MergeMany is called.
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (selector == null) throw new ArgumentNullException(nameof(selector));

      // Only one level deep: each element is followed by its selected children, with no recursion.
      // [A, B] with A giving [A1] yields A, A1, B.
      foreach (var element in source)
      {
        yield return element;

        // A null sequence from selector throws here during enumeration.
        foreach (var subElement in selector(element))
          yield return subElement;
      }
    }
  }
}
