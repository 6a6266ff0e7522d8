/*
 * Declares a two-way conversion between string messages and a typed T.
 */
namespace Belverel.Console.Library.Interfaces
{
  public interface ITriggerData<T>
  {
    T TransformMessage(string message);
    string TransformMessage(T message);
  }
}
