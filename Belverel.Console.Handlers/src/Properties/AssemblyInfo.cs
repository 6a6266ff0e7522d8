using Belverel.Console.Library;

[assembly: StepHandlerAssembly]
