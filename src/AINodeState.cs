/// <summary>
/// Three outcomes an AI node can report; no other value exists.
/// </summary>
public enum AINodeState
{
    Running,
    Success,
    Failure,
}
