using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Turns step data objects into the configuration XML kept with a step and back: a Command element with
    /// one attribute per property; a list property becomes a child element of the same name holding one
    /// Item element per entry, again with one attribute per property. Properties shown as password fields
    /// are stored encrypted with the security service.
    /// </summary>
    public static class TransformHelper
    {
        private static readonly DesignerControlType[] PasswordTypes =
        {
            DesignerControlType.Password, DesignerControlType.PasswordEntry, DesignerControlType.PasswordMasked,
            DesignerControlType.PasswordTextBox, DesignerControlType.TextBoxPassword, DesignerControlType.Textbox_Password,
            DesignerControlType.T_Password
        };

        private static PropertyInfo[] GetProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static Type GetListItemType(Type type)
        {
            if (type == typeof(string) || !typeof(IList).IsAssignableFrom(type))
                return null;
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault();
        }

        private static bool IsPassword(PropertyInfo property)
        {
            return property.PropertyType == typeof(string) &&
                   property.GetCustomAttributes(typeof(DesignerAttribute), true).Cast<DesignerAttribute>().Any(a => PasswordTypes.Contains(a.ControlType));
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case DateTime d:
                    return d.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object FromText(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
                return text;
            if (string.IsNullOrEmpty(text))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsEnum)
                return Enum.Parse(target, text, true);
            if (target == typeof(bool))
                return BooleanHelper.GetBoolValue(text);
            if (target == typeof(Guid))
                return new Guid(text);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        private static void WriteAttributes(XmlWriter writer, object value, ISecurityService securityService)
        {
            foreach (var property in GetProperties(value.GetType()).Where(p => IsSimple(p.PropertyType)))
            {
                var text = ToText(property.GetValue(value, null));
                if (text == null)
                    continue;
                if (IsPassword(property) && text.Length > 0 && securityService != null)
                    text = securityService.EncryptString(text);
                writer.WriteAttributeString(property.Name, text);
            }
        }

        private static void ReadAttributes(XmlElement element, object value, ISecurityService securityService)
        {
            foreach (var property in GetProperties(value.GetType()).Where(p => p.CanWrite && IsSimple(p.PropertyType)))
            {
                var attribute = element.Attributes[property.Name];
                if (attribute == null)
                    continue;

                var text = attribute.Value;
                if (IsPassword(property) && text.Length > 0 && securityService != null)
                {
                    try
                    {
                        text = securityService.GetEncryptedString(text);
                    }
                    catch (FormatException)
                    {
                        // a value that was never encrypted is read as written
                    }
                    catch (CryptographicException)
                    {
                    }
                }
                property.SetValue(value, FromText(text, property.PropertyType), null);
            }
        }

        public static string ToXmlString<T>(T message, ISecurityService securityService)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                writer.WriteStartElement("Command");
                if (message != null)
                {
                    WriteAttributes(writer, message, securityService);

                    foreach (var property in GetProperties(message.GetType()).Where(p => GetListItemType(p.PropertyType) != null))
                    {
                        if (!(property.GetValue(message, null) is IList list))
                            continue;

                        writer.WriteStartElement(property.Name);
                        foreach (var item in list)
                        {
                            writer.WriteStartElement("Item");
                            if (item != null && IsSimple(item.GetType()))
                                writer.WriteAttributeString("Value", ToText(item));
                            else if (item != null)
                                WriteAttributes(writer, item, securityService);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty configuration gives a new object with its defaults; attributes not in the message keep the
        /// default of the property, and lists in the message replace the default entries.
        /// </summary>
        public static T FromXmlString<T>(string message, ISecurityService securityService)
        {
            var result = Activator.CreateInstance<T>();
            if (string.IsNullOrWhiteSpace(message))
                return result;

            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(message);
            var root = doc.DocumentElement;
            if (root == null)
                return result;

            ReadAttributes(root, result, securityService);

            foreach (var property in GetProperties(typeof(T)).Where(p => GetListItemType(p.PropertyType) != null))
            {
                var listElement = root.SelectSingleNode(property.Name) as XmlElement;
                if (listElement == null)
                    continue;

                var itemType = GetListItemType(property.PropertyType);
                var list = property.GetValue(result, null) as IList;
                if (list == null || list.IsFixedSize)
                {
                    if (!property.CanWrite)
                        continue;
                    list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                }
                list.Clear();

                foreach (var itemElement in listElement.ChildNodes.OfType<XmlElement>())
                {
                    if (IsSimple(itemType))
                    {
                        list.Add(FromText(itemElement.GetAttribute("Value"), itemType));
                    }
                    else
                    {
                        var item = Activator.CreateInstance(itemType);
                        ReadAttributes(itemElement, item, securityService);
                        list.Add(item);
                    }
                }

                if (property.CanWrite)
                {
                    if (property.PropertyType.IsArray)
                    {
                        var array = Array.CreateInstance(itemType, list.Count);
                        list.CopyTo(array, 0);
                        property.SetValue(result, array, null);
                    }
                    else if (property.PropertyType.IsInstanceOfType(list))
                    {
                        property.SetValue(result, list, null);
                    }
                }
            }

            return result;
        }
    }
}
