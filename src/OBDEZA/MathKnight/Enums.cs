namespace OBDEZA.MathKnight
{
    /// <summary>
    /// The player's shapes; the order matches its shape renderers.
    /// </summary>
    public enum ESymbol
    {
        Plus,
        Subtract,
        Multiply,
        Divide,
    }

    public enum ECmd
    {
        Move,
        ExtraForce,
        Evade,
        Attack,
        Transform,
    }

    public enum EPlayerState
    {
        Normal,
        Attack,
        Evade,
        BeHit,
        Dead,
    }
}
