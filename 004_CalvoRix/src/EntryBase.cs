/// <summary>
/// An entry whose kind is told by EntryKind (0 text, 1 setting).
/// </summary>
internal abstract class EntryBase
{
    public abstract byte EntryKind();
}
