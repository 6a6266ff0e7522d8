/*
 * Option callback delegate, and whether an option's value is none, optional or required.
 */
using System.Security.Permissions;

namespace Mono.Options
{
	public delegate void OptionAction<TKey, TValue> (TKey key, TValue value);

	public enum OptionValueType {
		None,
		Optional,
		Required,
	}
}
