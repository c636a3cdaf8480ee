// Replacement for the outside library Pathways.Annotations (assembly PathwaysViewer): only the
// members the project calls, written from the callers.
using System;

namespace Pathways.Annotations
{
	/// <summary>
	/// Marks a value that must not be null (documentation only).
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
