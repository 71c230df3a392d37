/*
 * Wraps a validator so each distinct string is looked up in a dictionary through GetValueOrNew,
 * with the validator call as the factory. Clear empties the stored results.
 */
using VelriRen.Common.Extensions;
using System;
using System.Collections.Generic;

namespace VelriRen.Common.Text.RegularExpressions
{
  public class ValidationCache
  {
    readonly Func<string, bool> validator;
    readonly Dictionary<string, bool> results;

    public ValidationCache(Func<string, bool> validator)
    {
      this.validator = validator;
      results = new Dictionary<string, bool>();
    }

    public bool Validate(string value) =>
      results.GetValueOrNew(value, () => validator(value));

    public void Clear() =>
      results.Clear();
  }
}
