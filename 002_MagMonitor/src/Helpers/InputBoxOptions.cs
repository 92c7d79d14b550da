using System;

namespace Helpers
{
    /// <summary>
    /// Options for InputBox.ShowDialog; each is a bit of its own, so they combine.
    /// </summary>
    [Flags]
    public enum InputBoxOptions
    {
        None = 0,
        Cancelable = 1,
        EmptyStringAllowed = 2,
        MultiLine = 4,
    }

    /// <summary>
    /// Validates the answer text: returns null to accept it, or the error message.
    /// </summary>
    public delegate string ValidatingExHandler(string text);

    /// <summary>
    /// Validates an integer answer: returns null to accept it, or the error message.
    /// </summary>
    public delegate string ValidatingIntExHandler(int value);
}
