/*
 * Declares a layout provider that takes a data service and options, plus a step-data contract that
 * converts string messages to T and back.
 */
using Belverel.Console.Library.Designer;
using System;

namespace Belverel.Console.Library.Interfaces
{
  public interface IStepDataLayout
  {
    DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options);
  }

  public interface IStepData<T>
  {
    Type DataType { get; }

    T TransformMessage(string message);

    string TransformMessage(T message);
  }
}
