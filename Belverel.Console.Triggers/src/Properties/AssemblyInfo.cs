using Belverel.Console.Library;

[assembly: TriggerHandlerAssembly]
