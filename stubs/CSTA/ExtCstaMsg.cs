// Stand-in for the message struct of the native CSTA client library: one reply or one call event
// read from a link. Module1 allocates it and Module1.ExtCstaMsg__Free frees it with its strings.

public unsafe struct ExtCstaMsg
{
    // Type
    public const int Reply = 1;
    public const int Event = 2;

    // EventType
    public const int Delivered = 1;
    public const int Established = 2;
    public const int ConnectionCleared = 3;

    public int Type;
    public int InvokeId;
    public int EventType;
    public sbyte* Device;
    public sbyte* Calling;
    public sbyte* Called;
}
