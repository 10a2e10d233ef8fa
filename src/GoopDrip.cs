/// <summary>
/// A LinkedChain that adds and overrides nothing.
/// </summary>
public class GoopDrip : LinkedChain
{
}
