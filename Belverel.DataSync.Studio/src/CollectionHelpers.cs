/*
 * Helpers that answer "has items" and "first element or default" for arrays and lists. A null
 * collection throws ArgumentNullException with no parameter name. An empty one gives false or
 * default(T), so an empty collection and one whose first element is default(T) look alike.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
	internal static T FirstArrayElementOrDefault<T>(T[] arr)
	{
		if (arr == null)
		{
			throw new ArgumentNullException();
		}
		if (arr.Length == 0)
		{
			return default(T);
		}
		return arr[0];
	}

	internal static bool ArrayHasItems<T>(T[] arr)
	{
		if (arr == null)
		{
			throw new ArgumentNullException();
		}
		return arr.Length != 0;
	}

	internal static bool ListHasItems<T>(List<T> arr)
	{
		if (arr == null)
		{
			throw new ArgumentNullException();
		}
		return arr.Count != 0;
	}

	internal static T FirstListElementOrDefault<T>(List<T> arr)
	{
		if (arr == null)
		{
			throw new ArgumentNullException();
		}
		if (arr.Count > 0)
		{
			return arr[0];
		}
		return default(T);
	}
}
