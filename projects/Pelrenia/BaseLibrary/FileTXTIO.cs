/*
 * Wraps one text file chosen by SetPathFile, which must be called before reading or writing: it
 * reads the file, keeps the text and flags NUL characters. Reads and writes report success as a
 * bool and store any exception in eRead or eWrite instead of throwing. Writes go through a .tmp
 * file and a .bak copy, the backup being kept only when stayBak is set; Closing forgets the path
 * and the text.
 */
using System.Text;

namespace BaseLibrary;

public class FileTXTIO : IFileTXTIO
{
    private string path = string.Empty;
    private bool stayBak;

    public string? TextFile { get; private set; }
    public string? ViolatedRule { get; private set; }
    public string? TextResult { get; private set; }
    public System.Exception? eRead { get; private set; }
    public System.Exception? eWrite { get; private set; }

    public void SetPathFile(string path)
    {
        this.path = path;
        ViolatedRule = null;
        // A failed read leaves TextFile null with the exception in eRead, and ViolatedRule then
        // stays null.
        TextFile = ReadTXT() ? TextResult : null;
        // A write cut short leaves NUL characters in the file.
        if (TextFile is not null && TextFile.Contains('\0'))
            ViolatedRule = "The file " + Path.GetFileName(path) + " holds NUL characters.";
    }

    public string GetPathFile() => path;

    public bool ReadTXT()
    {
        eRead = null;
        TextResult = null;
        try
        {
            TextResult = System.IO.File.ReadAllText(path);
            return true;
        }
        catch (System.Exception ex)
        {
            eRead = ex;
            return false;
        }
    }

    public bool WriteTXT(string text)
    {
        eWrite = null;
        string bak = path + ".bak";
        try
        {
            if (System.IO.File.Exists(path))
                System.IO.File.Copy(path, bak, true);
            string temp = path + ".tmp";
            System.IO.File.WriteAllText(temp, text, new UTF8Encoding(false));
            // The file is replaced only once the .tmp file is fully written; if any step throws,
            // the .bak copy of the previous content stays on disk.
            System.IO.File.Move(temp, path, true);
            if (!stayBak && System.IO.File.Exists(bak))
                System.IO.File.Delete(bak);
            return true;
        }
        catch (System.Exception ex)
        {
            eWrite = ex;
            return false;
        }
    }

    public void SetStayBak(bool stayBak) => this.stayBak = stayBak;

    public (bool HasError, string? Error) CreateEmptyFile(bool stayBak)
    {
        // stayBak is overridden only for this write and then restored.
        bool before = this.stayBak;
        this.stayBak = stayBak;
        bool written = WriteTXT(string.Empty);
        this.stayBak = before;
        return (!written, eWrite?.Message);
    }

    public void Closing()
    {
        path = string.Empty;
        TextFile = TextResult = ViolatedRule = null;
    }
}
