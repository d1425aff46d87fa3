/// <summary>
/// Removal contract: remove one entry by int index, or remove all entries.
/// </summary>
internal interface IIndexedCollection
{
    void Remove(int index);
    void RemoveAll();
}
