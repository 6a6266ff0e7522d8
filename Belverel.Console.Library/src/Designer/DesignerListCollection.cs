/*
 * A list of DesignerListItem entries with factories that build items whose text and value are the
 * same string, taken either from an enum's member names or from the given strings.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Designer
{
	public class DesignerListCollection : List<DesignerListItem>
	{
		public DesignerListCollection()
			: base()
		{

		}

		public DesignerListCollection(DesignerListItem[] items)
			: base()
		{
			this.AddRange(items);
		}

		public static DesignerListCollection FromEnum(Type enumeration)
		{
			DesignerListCollection retVal = new DesignerListCollection();

			// Enum.GetNames throws ArgumentException for a non-enum type. Each name becomes both
			// text and value, so a member Daily gives the item Daily/Daily.
			foreach (string name in Enum.GetNames(enumeration))
			{
				retVal.Add(new DesignerListItem(name, name));
			}

			return retVal;
		}

		public static DesignerListCollection FromString(params string[] values)
		{
			DesignerListCollection retVal = new DesignerListCollection();

			foreach (string s in values)
			{
				retVal.Add(new DesignerListItem(s, s));
			}

			return retVal;
		}
	}
}
