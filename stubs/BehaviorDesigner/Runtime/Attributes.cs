// Stand-in for Behavior Designer's task attributes (BehaviorDesigner.Runtime.Tasks): editor hints, kept as plain markers.
using System;

namespace BehaviorDesigner.Runtime.Tasks {
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class TaskCategoryAttribute : Attribute {
		public TaskCategoryAttribute(string category) { Category = category; }
		internal string Category { get; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class TaskDescriptionAttribute : Attribute {
		public TaskDescriptionAttribute(string description) { Description = description; }
		internal string Description { get; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TooltipAttribute : Attribute {
		public TooltipAttribute(string tooltip) { Tooltip = tooltip; }
		internal string Tooltip { get; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SharedRequiredAttribute : Attribute { }
}
