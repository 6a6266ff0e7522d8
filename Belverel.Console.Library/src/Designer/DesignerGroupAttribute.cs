using System;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// This Attribute will be used to represent a module as a gui object in a dynamic layout
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DesignerGroupAttribute : Attribute
	{
		/// <summary>
		/// Prefix under which items are assigned to this group.
		/// </summary>
		public string Key { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		/// <param name="key">Prefix to assign all items to.</param>
		/// <param name="title">Group title</param>
		/// <param name="description">Description of group</param>
		public DesignerGroupAttribute(string key, string title, string description)
		{
			// Applies only to classes, one group per class.
			Key = key;
			Title = title;
			Description = description;
		}
	}
}
