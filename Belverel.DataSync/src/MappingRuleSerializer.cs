/*
 * Turns mapping rules into XML and back. The XML nests Rules, then RuleList, then one Rule per
 * rule; each Rule holds Conditions, Actions and a Map container of Map items. FromXml scans the
 * caller's reader for Rule elements and passes each one's outer XML as a string to ReadRule.
 * ReadRule opens its own reader on that string and passes each Condition, Action and Map item,
 * again as a string, to the matching Read method. Every reader these methods use is closed in a
 * finally block, the caller's included. ToXml writes the same layout, so attribute names must be
 * kept in step on both sides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;

namespace Belverel.DataSync
{
	public static class MappingRuleSerializer
	{
		/// <summary>
		/// Collects rules in document order, and input with no Rule element gives an empty
		/// collection. The reader passed in is closed when this returns or throws, so it cannot be
		/// reused afterward.
		/// </summary>
		public static ICollection<MappingRule> FromXml(XmlReader reader)
		{
			ICollection<MappingRule> rules = new Collection<MappingRule>();

			try
			{
				while (reader.Read())
				{
					while (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Rule"))
					{
						// ReadOuterXml moves the reader past the whole Rule element onto the next
						// node, so a Rule that follows at once is read here before the loop's Read.
						rules.Add(ReadRule(reader.ReadOuterXml()));
					}
				}
			}
			finally
			{
				reader.Close();
			}

			return rules;
		}

		/// <summary>
		/// Builds one rule from a single Rule element's outer XML. Name and Description stay null
		/// when their attributes are absent, because GetAttribute returns null for a missing
		/// attribute. The Conditions and Actions container elements match none of the names tested
		/// below, so Read simply steps into them and reaches their children.
		/// </summary>
		private static MappingRule ReadRule(string xml)
		{
			MappingRule rule = new MappingRule();

			XmlReader r = new XmlTextReader(new StringReader(xml));
			try
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element)
					{
						if (r.Name.Equals("Rule"))
						{
							rule.Name = r.GetAttribute("Name");
							rule.Description = r.GetAttribute("Description");
						}

						// Condition, Action and Map elements are each read whole with
						// ReadOuterXml, which moves this reader onto the next node, so one that
						// follows at once is read by the same loop.
						while (r.Name.Equals("Condition"))
						{
							rule.Conditions.Add(ReadRuleCondition(r.ReadOuterXml()));
						}

						while (r.Name.Equals("Action"))
						{
							rule.Actions.Add(ReadRuleAction(r.ReadOuterXml()));
						}

						// The container element written by ToXml is also named Map but has no
						// ColumnName; it is stepped into, and each nested Map item is read whole.
						while (r.Name.Equals("Map") && r.GetAttribute("ColumnName") != null)
						{
							rule.DataSourceMap.Map.Add(ReadRuleSchemaMapItem(r.ReadOuterXml()));
						}
					}
				}
			}
			finally
			{
				r.Close();
			}

			return rule;
		}

		private static MappingCondition ReadRuleCondition(string xml)
		{
			MappingCondition condition = new MappingCondition();

			XmlReader r = new XmlTextReader(new StringReader(xml));
			try
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element && r.Name.Equals("Condition"))
					{
						// Enum.Parse ignores case here, so 'equals' and 'Equals' both match. A
						// missing Target or Operator attribute reaches Enum.Parse as null and
						// throws, as does a name that is not a member.
						condition.Target = (MappingTarget)Enum.Parse(typeof(MappingTarget), r.GetAttribute("Target"), true);
						condition.Operation = (MappingOperator)Enum.Parse(typeof(MappingOperator), r.GetAttribute("Operator"), true);
						condition.Property = r.GetAttribute("Property");
						// Reads the element's text as Value and moves past its end tag; an empty
						// Condition element gives an empty string.
						condition.Value = r.ReadElementContentAsString();
					}
				}
			}
			finally
			{
				r.Close();
			}

			return condition;
		}

		/// <summary>
		/// Some attribute names differ from the property names: DisplayNameA and DisplayNameB fill
		/// the ColumnDisplayName properties, and MaxLength fills Length, matching what ToXml
		/// writes.
		/// </summary>
		private static DataSchemaItem ReadRuleSchemaMapItem(string xml)
		{
			DataSchemaItem mapItem = new DataSchemaItem();

			XmlReader r = new XmlTextReader(new StringReader(xml));
			try
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element && r.Name.Equals("Map"))
					{
						mapItem.ColumnName = r.GetAttribute("ColumnName");
						mapItem.ColumnNameA = r.GetAttribute("ColumnNameA");
						mapItem.ColumnNameB = r.GetAttribute("ColumnNameB");
						mapItem.ColumnDisplayNameA = r.GetAttribute("DisplayNameA");
						mapItem.ColumnDisplayNameB = r.GetAttribute("DisplayNameB");
						// Convert.ToBoolean turns a missing (null) attribute into false and
						// accepts True or False in any case, which covers the invariant text ToXml
						// writes; any other text throws FormatException.
						mapItem.AllowNull = Convert.ToBoolean(r.GetAttribute("AllowNull"));
						// The DataType attribute holds the text ToXml got from
						// DataType.ToString(), and it is passed to DataTypeConverter.GetType to
						// set DataType again.
						mapItem.DataType = DataTypeConverter.GetType(r.GetAttribute("DataType"));
						mapItem.Ignore = Convert.ToBoolean(r.GetAttribute("Ignore"));
						mapItem.Unique = Convert.ToBoolean(r.GetAttribute("Unique"));
						// A missing MaxLength attribute becomes 0.
						mapItem.Length = Convert.ToInt32(r.GetAttribute("MaxLength"));
						mapItem.ReadOnly = Convert.ToBoolean(r.GetAttribute("ReadOnly"));
						mapItem.Dynamic = Convert.ToBoolean(r.GetAttribute("Dynamic"));
						mapItem.Lookup = Convert.ToBoolean(r.GetAttribute("Lookup"));
						mapItem.LookupName = r.GetAttribute("LookupName");
						mapItem.LookupColumnName = r.GetAttribute("LookupColumnName");
					}
				}
			}
			finally
			{
				r.Close();
			}

			return mapItem;
		}

		private static MappingAction ReadRuleAction(string xml)
		{
			MappingAction action = new MappingAction();

			XmlReader r = new XmlTextReader(new StringReader(xml));
			try
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element && r.Name.Equals("Action"))
					{
						action.Target = (MappingTarget)Enum.Parse(typeof(MappingTarget), r.GetAttribute("Target"), true);
						action.Operation = (MappingActionOperator)Enum.Parse(typeof(MappingActionOperator), r.GetAttribute("Operator"), true);
						// DataType is kept as text. ToXml writes an empty string for a null
						// DataType, so a null comes back as empty after a round trip.
						action.DataType = r.GetAttribute("DataType");
						action.Property = r.GetAttribute("Property");
						action.Value = r.ReadElementContentAsString();
					}
				}
			}
			finally
			{
				r.Close();
			}

			return action;
		}

		/// <summary>
		/// Writes a full document to the writer passed in but neither flushes nor closes it; that
		/// is left to the caller. Every rule gets Conditions, Actions and Map container elements,
		/// even when they are empty.
		/// </summary>
		public static void ToXml(ICollection<MappingRule> rules, XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("Rules");

			writer.WriteStartElement("RuleList");

			foreach (MappingRule rule in rules)
			{
				writer.WriteStartElement("Rule");
				writer.WriteAttributeString("Name", rule.Name);
				writer.WriteAttributeString("Description", rule.Description);
				writer.WriteStartElement("Conditions");
				foreach (MappingCondition condition in rule.Conditions)
				{
					writer.WriteStartElement("Condition");
					writer.WriteAttributeString("Target", condition.Target.ToString());
					writer.WriteAttributeString("Operator", condition.Operation.ToString());
					writer.WriteAttributeString("Property", condition.Property);
					writer.WriteValue(condition.Value);
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteStartElement("Actions");

				foreach (MappingAction action in rule.Actions)
				{
					writer.WriteStartElement("Action");
					writer.WriteAttributeString("DataType", action.DataType ?? String.Empty);
					writer.WriteAttributeString("Target", action.Target.ToString());
					writer.WriteAttributeString("Operator", action.Operation.ToString());
					writer.WriteAttributeString("Property", action.Property);
					writer.WriteValue(action.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("Map");

				foreach (DataSchemaItem item in rule.DataSourceMap.Map)
				{
					writer.WriteStartElement("Map");
					writer.WriteAttributeString("ColumnName", item.ColumnName);
					writer.WriteAttributeString("ColumnNameA", item.ColumnNameA);
					writer.WriteAttributeString("ColumnNameB", item.ColumnNameB);
					writer.WriteAttributeString("DisplayNameA", item.ColumnDisplayNameA);
					writer.WriteAttributeString("DisplayNameB", item.ColumnDisplayNameB);
					writer.WriteAttributeString("AllowNull", item.AllowNull.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("DataType", item.DataType.ToString());
					writer.WriteAttributeString("Ignore", item.Ignore.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Unique", item.Unique.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("MaxLength", item.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("ReadOnly", item.ReadOnly.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Dynamic", item.Dynamic.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Lookup", item.Lookup.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("LookupName", item.LookupName);
					writer.WriteAttributeString("LookupColumnName", item.LookupColumnName);
					writer.WriteEndElement();
				}

				// Closes the Map container and then the Rule; the two calls after the loop close
				// RuleList and Rules.
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}
	}
}
