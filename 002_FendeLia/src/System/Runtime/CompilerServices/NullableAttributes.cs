/*
 * Declares the two attributes that the C# compiler uses in metadata to record nullable
 * annotations. They are internal, CompilerGenerated and marked Embedded, and they do nothing
 * beyond storing the bytes they are constructed with.
 */
#nullable enable annotations

namespace System.Runtime.CompilerServices;

/// <summary>Specifies the nullability of ref-typed variables.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.ReturnValue | global::System.AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::Microsoft.CodeAnalysis.Embedded]
internal sealed partial class NullableAttribute : global::System.Attribute
{
    /// <summary>
    /// One byte per type position, using the compiler's encoding: 0 oblivious, 1 not annotated, 2
    /// annotated.
    /// </summary>
    public readonly byte[] NullableFlags;

    /// <summary>
    /// A single byte applies the same nullability to every position of the type.
    /// </summary>
    public NullableAttribute(byte flag) => NullableFlags = new byte[]{flag};
    public NullableAttribute(byte[] flags) => NullableFlags = flags;
}

/// <summary>Specifies the default nullability of a scope.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Method | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::Microsoft.CodeAnalysis.Embedded]
internal sealed partial class NullableContextAttribute : global::System.Attribute
{
    /// <summary>
    /// The default nullability byte for members within this scope, on the same 0/1/2 scale.
    /// </summary>
    public readonly byte Flag;

    public NullableContextAttribute(byte flag) => Flag = flag;
}
