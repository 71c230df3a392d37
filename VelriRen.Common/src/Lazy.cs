/*
 * Creates its value on the first read of Value and returns that same value afterwards. A lock
 * makes concurrent first reads run the factory once.
 */
using System;

namespace VelriRen.Common
{
  public class Lazy<T>
  {
    private readonly object padlock = new object();
    private readonly Func<T> valueFactory;
    T value;
    bool isValueCreated;

    public Lazy()
    {
      // T needs a public parameterless constructor, or the first Value read fails.
      valueFactory = () => Activator.CreateInstance<T>();
    }

    public Lazy(Func<T> valueFactory)
    {
      if (valueFactory == null)
        throw new ArgumentNullException("valueFactory");

      this.valueFactory = valueFactory;
    }

    public T Value
    {
      get
      {
        if (!isValueCreated)
        {
          lock (padlock)
          {
            // Checked again inside the lock so that a thread that waited doesn't run the factory a
            // second time; the property takes the same lock again, which Monitor allows.
            if (!IsValueCreated)
            {
              value = valueFactory.Invoke();
              isValueCreated = true;
            }
          }
        }

        return value;
      }
    }

    public bool IsValueCreated
    {
      get
      {
        lock (padlock)
        {
          return isValueCreated;
        }
      }
    }

    public override string ToString()
    {
      return Value.ToString();
    }
  }
}
