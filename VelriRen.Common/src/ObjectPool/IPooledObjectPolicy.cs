/*
 * Declares creating a T and taking one back, answered with a bool.
 */
namespace VelriRen.Common.ObjectPool
{
  public interface IPooledObjectPolicy<T>
  {
    T Create();
    bool Return(T obj);
  }
}
