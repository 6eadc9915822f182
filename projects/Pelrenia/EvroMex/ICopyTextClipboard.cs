namespace EvroMex;

/// <summary>
/// 儲存文字至剪貼簿
/// </summary>
public interface ICopyTextClipboard
{
    /// <summary>
    /// Takes object so the contract stays free of any UI library type; call this before using the
    /// clipboard methods.
    /// </summary>
    void SetTopLevel(object topLevel);
    /// <summary>
    /// 複製到剪貼簿
    /// </summary>
    Task CopyToClipBoard(string message);
    /// <summary>
    /// 複製剪貼簿文字
    /// </summary>
    Task<string> CopyFromClipBoard();
    /// <summary>
    /// 剪貼簿是否有文字
    /// </summary>
    Task<bool> IsTextInClipBoard();
}
