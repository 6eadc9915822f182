/*
 * Keeps a user-folder copy of a PDF manual current, first from the copy in the app folder and then
 * from an online copy. SetFolders must run before VerifyManualOnline or VerifyExistManualFile,
 * which throw when the user or app folder is blank. VerifyManualOnline checks connectivity and a
 * two-day throttle stamp. It then calls VerifyExistManualFile for the local refresh and compares
 * the online version number with the user folder's version file. When the online number is higher,
 * it downloads the PDF to a side file and swaps it in. Versions are integers read from text files,
 * where -1 means missing or unreadable, and only 200000 to 999999 is accepted.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using System.IO;
using System.Net.Http;

namespace Brivirel.Business.Main;

public class PelreniaManualFromAzureBlobBusiness : IPelreniaManualBusiness
{
    /// <summary>
    /// Windows sharing and lock violation HRESULTs; the unchecked cast turns these values above
    /// int.MaxValue into the negative ints that Exception.HResult reports.
    /// </summary>
    private const int SharingViolation = unchecked((int)0x80070020);
    private const int LockViolation = unchecked((int)0x80070021);

    private static readonly string manualVersionOnline = HostAddress.Resolve(
        "https://files.example/pelrenia/pelrenia_manual_version.txt");
    private static readonly string manualOnline = HostAddress.Resolve(
        "https://files.example/pelrenia/Pelrenia%20manual.pdf");
    private static readonly string manualFileName = 
        "Pelrenia manual.pdf";
    private static readonly string lastTimeFileName = 
        "manualLastVerification.txt";
    private static readonly string manualVersionFileName = 
        "pelrenia_manual_version.txt";

    private IHTTPServices HTTPServices;
    private IFileServices fileServices;

    /// <summary>
    /// Null until SetFolders runs; the user and app folders are checked before use, folderAppData
    /// is not.
    /// </summary>
    private string folderUser;
    private string folderApp;
    private string folderAppData;

    /// <summary>
    /// Each dependency falls back to the container, and an ArgumentNullException is thrown only
    /// when both the argument and the container give null.
    /// </summary>
    public PelreniaManualFromAzureBlobBusiness(IHTTPServices httpServices = null,
        IFileServices fileServices = null)
    {
        HTTPServices = httpServices ?? Locator.ConstantContainer.Resolve<IHTTPServices>()
            ?? throw new ArgumentNullException(nameof(httpServices));
        this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>()
            ?? throw new ArgumentNullException(nameof(fileServices));
    }

    /// <summary>
    /// Stores the paths as given, with no validation.
    /// </summary>
    public void SetFolders(string foldUser, string foldApp, string foldAppData)
    {
        folderUser = foldUser;
        folderApp = foldApp;
        folderAppData = foldAppData;
    }

    /// <summary>
    /// Success is true only when the PDF was replaced; up-to-date, throttled and offline outcomes
    /// are all false, told apart by the GOSResultType byte.
    /// </summary>
    public async Task<GOSResult> VerifyManualOnline()
    {
        if (string.IsNullOrWhiteSpace(folderUser))
            throw new Exception("SettingFolder not set");
        if (string.IsNullOrWhiteSpace(folderApp))
            throw new Exception("SettingFolder not set");

        // Counts as offline only when both connectivity checks fail.
        if (!HTTPServices.IsConnectedToInternet() &&
            !HTTPServices.IsConnectedToInternetPing())
            return new GOSResult(false, (byte)GOSResultType.NoConnToInternet);

        string lastTimePath = Path.Combine(folderUser, lastTimeFileName);
        // An unreadable or unparseable stamp lets the check go ahead; a stamp 1.5 days old returns
        // RequestNotNeeded, one 2 or more days old does not.
        if (File.Exists(lastTimePath))
        {
            string lastTimeStr = CloudStorageHelper.TryReadAllText(lastTimePath, out var readEx);
            if (readEx == null && lastTimeStr != null &&
                DateTime.TryParse(lastTimeStr, out var lastTime))
            {
                if (DateTime.Now.Subtract(lastTime).TotalDays < 2)
                    return new GOSResult(false, (byte)GOSResultType.RequestNotNeeded);
            }
        }

        GOSResult verResult = VerifyExistManualFile();
        // Only failures that carry an exception stop the online check; a false result without one,
        // such as an already current user copy, continues.
        if (!verResult.Success && verResult.Exception != null)
            return new GOSResult(false, verResult.Exception, verResult.Message,
                (byte)GOSResultType.ErrorRetrievingFromSite);

        int versionOnlineInt = await GetVersionOnline();

        // The stamp is written before the version is judged, so a failed fetch also postpones the
        // next check by two days; a write failure is not acted on.
        CloudStorageHelper.TryWriteAllText(lastTimePath, DateTime.Now.ToString(), out var writeEx);
        if (versionOnlineInt != -1)
        {
            // Example: 199999 returns ErrorManualWrongVersion, 250000 passes; -1 skips this check.
            if (versionOnlineInt < 200000 || versionOnlineInt > 999999)
                return new GOSResult(false, null,
                    $"Manual version online is wrong: {versionOnlineInt}",
                    (byte)GOSResultType.ErrorManualWrongVersion);
        }

        string filePathManualVersion = Path.Combine(folderUser, manualVersionFileName);
        int versionCurrentInt = GetVersionFromTextFile(filePathManualVersion);
        // An online -1 ends here as ManualUpToDate, unless the local file holds an integer below
        // -1.
        if (versionOnlineInt <= versionCurrentInt)
            return new GOSResult(false, (byte)GOSResultType.ManualUpToDate);

        string manualOnlineCopy = manualOnline;
        if (string.IsNullOrWhiteSpace(manualOnlineCopy))
            return new GOSResult(false, (byte)GOSResultType.ErrorParsingSite);

        string filePathManual = Path.Combine(folderUser, manualFileName);
        // The PDF is downloaded beside the manual first, so a failed or cut-off download leaves the
        // old manual in place; the version file is only written afterwards, so the next run
        // downloads again.
        string filePathDownload = filePathManual + ".download";

        try
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(manualOnlineCopy);
            response.EnsureSuccessStatusCode();
            // FileMode.Create truncates a .download file left by an earlier failed attempt.
            using var fs = new FileStream(filePathDownload, FileMode.Create);
            await response.Content.CopyToAsync(fs);
        }
        catch (Exception ex)
        {
            return new GOSResult(false, ex, null, (byte)GOSResultType.ErrorDownloadingFile);
        }

        // The old PDF is removed only then; if it is open elsewhere the update is postponed instead
        // of failing half-way.
        GOSResult delResult = TryDeleteOldManual(filePathManual);
        // When the old PDF cannot be removed, the downloaded side file stays and is overwritten on
        // the next attempt.
        if (!delResult.Success)
            return delResult;

        try
        {
            // File.Move without overwrite needs the target gone, which TryDeleteOldManual just
            // ensured.
            File.Move(filePathDownload, filePathManual);
            File.WriteAllText(filePathManualVersion, versionOnlineInt.ToString());
        }
        catch (Exception ex)
        {
            return new GOSResult(false, ex);
        }
        return new GOSResult(true, null, "The Pelrenia manual was updated from online version");
    }

    /// <summary>
    /// A missing manual counts as deleted; a file locked by another program gives a failure with a
    /// message but no exception.
    /// </summary>
    public static GOSResult TryDeleteOldManual(string filePathManual)
    {
        if (File.Exists(filePathManual))
        {
            try
            {
                File.Delete(filePathManual);
            }
            catch (IOException ex) when (ex.HResult is SharingViolation or LockViolation)
            {
                return new GOSResult(false,
                    $"'{manualFileName}' is open in another program; the manual update was postponed.");
            }
            catch (Exception ex)
            {
                return new GOSResult(false, ex);
            }
        }
        return new GOSResult(true);
    }

    /// <summary>
    /// Returns -1 when the request fails or the text is not an integer; only HttpRequestException
    /// is caught, so other errors, such as a timeout's TaskCanceledException, leave
    /// VerifyManualOnline as exceptions.
    /// </summary>
    private async Task<int> GetVersionOnline()
    {
        string filePathManual = Path.Combine(folderAppData, manualFileName);
        string versionStr = null;
        using (var client = new HttpClient())
        {
            try
            {
                versionStr = await client.GetStringAsync(manualVersionOnline);
            }
            catch (HttpRequestException)
            {
            }
        }
        if (versionStr.IsNullOrWhiteSpace())
            return -1;

        if (!int.TryParse(versionStr?.Trim(), out int versionInt))
            return -1;

        return versionInt;
    }

    /// <summary>
    /// Copies the app-folder manual and its version file into the user folder when the user copy is
    /// missing or older. Example: user 250000 and app 251000 copy both; equal versions return false
    /// with no exception.
    /// </summary>
    public GOSResult VerifyExistManualFile()
    {
        if (string.IsNullOrWhiteSpace(folderUser))
            throw new Exception("SettingFolder not set");
        if (string.IsNullOrWhiteSpace(folderApp))
            throw new Exception("SettingFolder not set");

        string filePathManualUser = Path.Combine(folderUser, manualFileName);
        string filePathManualVersionUser = Path.Combine(folderUser, manualVersionFileName);
        string filePathManualApp = Path.Combine(folderApp, manualFileName);
        string filePathManualVersionApp = Path.Combine(folderApp, manualVersionFileName);

        // Without a user manual the version checks are skipped and the copy runs unconditionally.
        if (File.Exists(filePathManualUser))
        {
            int manualVersionUser = GetVersionFromTextFile(filePathManualVersionUser);
            int manualVersionApp = GetVersionFromTextFile(filePathManualVersionApp);
            // A missing or non-numeric version file reads as -1 and fails here, giving a failure
            // without an exception, so nothing is copied.
            if (manualVersionUser < 200000 || manualVersionUser > 999999)
                return new GOSResult(false, $"Manual version in user folder is wrong: {manualVersionUser}");
            if (manualVersionApp < 200000 || manualVersionApp > 999999)
                return new GOSResult(false, $"Manual version in app folder is wrong: {manualVersionApp}");
            if (manualVersionUser >= manualVersionApp)
                return new GOSResult(false);
        }

        try
        {
            fileServices.File.CopyFileCarefulEncription(filePathManualApp, filePathManualUser, folderAppData);
        }
        catch (UnauthorizedAccessException ex)
        {
            return CreateManualCopyAccessDeniedResult(ex, filePathManualUser, manualFileName);
        }
        catch (IOException ex)
        {
            // A busy destination is deleted and the copy retried once; any other IOException is
            // returned as a failure, so the version file is not copied.
            if (ex.HResult is SharingViolation or LockViolation ||
                ex.Message.Contains("The process cannot access the file"))
            {
                try
                {
                    // Failures here return false without an exception, which VerifyManualOnline
                    // treats as non-fatal.
                    File.Delete(filePathManualUser);
                }
                catch
                {
                    return new GOSResult(false);
                }

                try
                {
                    fileServices.File.CopyFileCarefulEncription(filePathManualApp, filePathManualUser, folderAppData);
                }
                catch (UnauthorizedAccessException aex)
                {
                    return CreateManualCopyAccessDeniedResult(aex, filePathManualUser, manualFileName);
                }
                catch
                {
                    return new GOSResult(false);
                }
            }
            else
            {
                return new GOSResult(false, ex);
            }
        }
        catch (Exception ex)
        {
            return new GOSResult(false, ex);
        }

        try
        {
            // The version file is copied only after the manual itself was copied, so it never
            // names a manual the user folder lacks.
            fileServices.File.CopyFileCarefulEncription(filePathManualVersionApp, filePathManualVersionUser, folderAppData);
        }
        catch (UnauthorizedAccessException ex)
        {
            return CreateManualCopyAccessDeniedResult(ex, filePathManualVersionUser, manualVersionFileName);
        }
        catch (Exception ex)
        {
            string message = null;
            message = $"Error copying manual version file from app folder to user folder: {ex.Message}";
            return new GOSResult(false, ex, message);
        }
        return new GOSResult(true);
    }

    private static GOSResult CreateManualCopyAccessDeniedResult(
        UnauthorizedAccessException ex, string filePath, string fileName)
    {
        string message =
            $"Access denied while copying '{fileName}' to user folder: {filePath}";
        // Carries the exception, so VerifyManualOnline stops on it.
        return new GOSResult(false, ex, message, (byte)GOSResultType.ErrorRetrievingFromSite);
    }

    private int GetVersionFromTextFile(string textFile)
    {
        if (!File.Exists(textFile))
            return -1;

        string text = CloudStorageHelper.TryReadAllText(textFile, out var readEx);
        if (readEx != null) return -1;
        // int.TryParse with its default style accepts surrounding whitespace, so "250000\r\n"
        // reads as 250000.
        if (text == null || !int.TryParse(text, out int version))
            return -1;
        return version;
    }
}
