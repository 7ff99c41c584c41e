namespace System.Runtime.CompilerServices;

/// <summary>
/// This attribute directs the compiler to allow `internal` and `protected internal`
/// access from types in the annotated assembly to types in the specified assembly.
/// This is usually used with extension containers or .NET code gen development.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
	/// <summary>
	/// Constructs the attribute.
	/// </summary>
	/// <param name="assemblyName">
	/// The name of the assembly to which internal/protected-internal access from the 
	/// annotated assembly is allowed. This is the Name property in the target assembly's 
	/// .AssemblyName, or the part of path to the .dll preceding ".dll".
	/// </param>
	public IgnoresAccessChecksToAttribute(string assemblyName)
	{
	}
}
