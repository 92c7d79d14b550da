namespace MagComm
{
    /// <summary>
    /// Generic message handler - passes a single text message
    /// </summary>
    /// <param name="msg">The message text</param>
    public delegate void MessageHandler(string msg);
}
