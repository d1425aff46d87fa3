/// <summary>
/// InvokeMember takes an object and an argument array, and returns an object.
/// </summary>
internal interface IDynamicInvoker
{
    // Methods
    object InvokeMember(object p0, object[] p1);
}
