namespace System.Runtime.CompilerServices;

/// <summary>Indicate use of a nullability attribute.</summary>
[AttributeUsage(
	AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
	AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false,
	Inherited = false)]
internal sealed class NullableAttribute : System.Attribute
{
	/// <summary>
	/// One byte per type position, in the order the nullability flags apply.
	/// </summary>
	public readonly byte[] NullableFlags;

	/// <summary>
	/// Initializes the attribute for a single flag or a set of flags.
	/// </summary>
	public NullableAttribute(byte flag)
	{
		// A single flag applies to every position.
		NullableFlags = new[] { flag };
	}

	/// <summary>Initializes the attribute for a single flag or a set of flags.</summary>
	public NullableAttribute(byte[] flags)
	{
		NullableFlags = flags;
	}
}
