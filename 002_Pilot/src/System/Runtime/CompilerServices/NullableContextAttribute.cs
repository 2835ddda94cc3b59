namespace System.Runtime.CompilerServices;

/// <summary>Indicate use of a nullability attribute.</summary>
[AttributeUsage(
	AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method |
	AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
internal sealed class NullableContextAttribute : System.Attribute
{
	/// <summary>
	/// Default nullability for members inside the marked scope that carry no NullableAttribute of
	/// their own.
	/// </summary>
	public readonly byte Flag;

	/// <summary>
	/// Initializes the attribute for a single flag
	/// </summary>
	public NullableContextAttribute(byte flag)
	{
		Flag = flag;
	}
}
