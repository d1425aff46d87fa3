internal class ReadOnlyLabel
{
    readonly SynchronizedBox<string> name;
    internal ReadOnlyLabel(string a)
    {
        this.name = new SynchronizedBox<string>(a);
    }
    internal string Value
    {
        get{
            return name.Value;
        }
    }
}
