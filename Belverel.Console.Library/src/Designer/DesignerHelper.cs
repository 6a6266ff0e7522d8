/*
 * Reads DesignerAttribute metadata from types and members by reflection. When several attributes
 * apply, it takes the first match. It returns empty results when none is present. One method
 * instead makes a late-bound call to a public instance method named TransformMessage on a given
 * object, passing a configuration string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Library.Designer
{
	public static class DesignerHelper
	{
		public static Dictionary<string, DesignerAttribute> GetDesignerFields(Type targetType)
		{
			Dictionary<string, DesignerAttribute> retVal = new Dictionary<string, DesignerAttribute>();

			Array.ForEach(targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public), delegate(PropertyInfo pInfo)
			{
				DesignerAttribute[] atts = (DesignerAttribute[])pInfo.GetCustomAttributes(typeof(DesignerAttribute), true);

				if ((atts != null) && (atts.Length > 0))
				{
					// Entries are keyed by property name, and only the first attribute found is
					// kept. Dictionary.Add throws if the same name is already present.
					retVal.Add(pInfo.Name, atts[0]);
				}
			});

			return retVal;
		}

		public static string GetDescription(MemberInfo targetType)
		{
			if (targetType != null)
			{
				DesignerAttribute[] atts = (DesignerAttribute[])targetType.GetCustomAttributes(typeof(DesignerAttribute), true);

				if (atts != null && atts.Length > 0)
				{
					return atts[0].Description;
				}
			}

			// Returns an empty string, not null, when the member is null or has no attribute. A
			// present attribute whose Description is unset still yields null.
			return string.Empty;
		}

		public static string GetDisplayName(MemberInfo targetType)
		{
			if (targetType != null)
			{
				DesignerAttribute[] atts = (DesignerAttribute[])targetType.GetCustomAttributes(typeof(DesignerAttribute), true);

				if (atts != null && atts.Length > 0)
				{
					return atts[0].DisplayName;
				}
			}
			return string.Empty;
		}

		public static object GetDataTypeInstance(Type targetType, object instance, string configurationXml)
		{
			if (configurationXml == null)
				configurationXml = string.Empty;

			// A late-bound call that throws MissingMethodException if no public instance
			// TransformMessage accepts one string argument. Exceptions raised inside the target
			// arrive wrapped in TargetInvocationException.
			return targetType.InvokeMember("TransformMessage",
				BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
				null,
				instance,
				new object[] { configurationXml },
				CultureInfo.InvariantCulture
				);
		}
	}
}
