namespace Pelrenia.Interpreter;

public sealed partial class Interpreter
{
    /// <summary>
    /// The text after an edit of its numbers, with the member atoms of its rigid bodies written from the
    /// bodies' parameters. This interpreter reads no RigidBody blocks (their atoms are read as written),
    /// so there are no members to write and the edited text is what it reads.
    /// </summary>
    public string RewriteRigidMembersForEditedText(string text) => text;
}
