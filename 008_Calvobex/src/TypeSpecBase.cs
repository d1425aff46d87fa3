/// <summary>
/// Base of the type descriptions (IndexedTypeSpec): the type's context and its display names.
/// </summary>
internal abstract class TypeSpecBase
{
    protected TypeSpecBase(TypeContext context)
    {
        this.eyo = context;
    }

    protected TypeContext eyo { get; }

    public abstract OrientationOption TypeKind { get; }

    public virtual string DisplayName => eyo.Name;

    public virtual string QualifiedDisplayName => DisplayName + "," + eyo.exo;
}

/// <summary>
/// Context of a type description: its name and the name of the assembly that holds it.
/// </summary>
internal class TypeContext
{
    internal TypeContext(string name, string assemblyName)
    {
        Name = name;
        exo = assemblyName;
    }

    internal string Name { get; }

    internal string exo { get; }
}
