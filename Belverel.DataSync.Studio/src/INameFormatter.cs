/*
 * Turns a RuleDefinition into a string through one Format method.
 */
using System.Resources;

public interface INameFormatter
{
	string Format(RuleDefinition rule);
}
