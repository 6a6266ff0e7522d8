// DatabaseDifference and DependsHelper are shared with the NAnt tasks and stand in their namespace.
global using Belverel.SQLTools.Tasks;
// SqlServerDiscovery is the BDC Studio helper, compiled in here too.
global using Belverel.BDC.Studio;
