namespace VoIP
{
    /// <summary>The SIP message helpers that part 055 imports with `using static VoIP.MessageSIP;` (members as its callers need them).</summary>
    public static partial class MessageSIP
    {
    }
}
