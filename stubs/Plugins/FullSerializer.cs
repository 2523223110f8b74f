// Stand-in for FullSerializer: the fsProperty attribute that marks serialized members; nothing reads it here.
using System;

namespace FullSerializer
{
	/// <summary>
	/// This stub takes no name argument and holds no Name, unlike FullSerializer's fsProperty.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute
	{
	}
}
