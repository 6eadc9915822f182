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
            TextResult = File.ReadAllText(path);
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
            if (File.Exists(path))
                File.Copy(path, bak, true);
            string temp = path + ".tmp";
            File.WriteAllText(temp, text, new UTF8Encoding(false));
            File.Move(temp, path, true);
            if (!stayBak && File.Exists(bak))
                File.Delete(bak);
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
