namespace BaseLibrary;

/// <summary>
/// A failure of one item of a longer operation; <see cref="CanContinue"/> tells whether the
/// operation may go on with the other items.
/// </summary>
public class GOSException(string message, bool canContinue, System.Exception? innerException = null) : System.Exception(message, innerException)
{
    public bool CanContinue { get; } = canContinue;
}
