namespace Microsoft.CodeAnalysis;

// Used to "embed" the source code of helpers within our assembly, rather than adding a reference to a library
// containing these polyfill helpers.  This attribute tells the compiler that this type is meant to just be
// exposed for use within our assembly, and that developers are not to create or use these types themselves.
internal sealed class EmbeddedAttribute : global::System.Attribute
{
}
