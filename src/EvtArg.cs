/// <summary>
/// Base for event arguments: Name routes dispatch, and AutoRelease lets EventSet release the
/// argument after firing.
/// </summary>
[System.Serializable]
public abstract class EvtArg
{
    protected static int sg_guid = 0;

    public abstract string Name { get; }
    public abstract int GID { get; }
    public abstract bool AutoRelease { get; }
    public abstract void Release();
}
