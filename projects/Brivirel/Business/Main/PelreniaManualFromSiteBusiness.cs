/*
 * Keeps the user-folder copy of the manual current by scraping a download page for a version
 * number and a PDF link. SetFolders must run first, because both public methods throw when the
 * user or app folder is blank. VerifyManualOnline checks connectivity and a two-day timestamp,
 * seeds the user copy through VerifyExistManualFile, then parses the page's paragraphs. It
 * compares the online version with the user version file read by GetVersionFromTextFile, downloads
 * the PDF to a side file, swaps it in and records the new version.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using HtmlAgilityPack;
using System.Net.Http;

namespace Brivirel.Business.Main;

/// <summary>
/// Same update flow as the blob variant, but the version and the PDF link are scraped from
/// paragraphs of a download page.
/// </summary>
public class PelreniaManualFromSiteBusiness : IPelreniaManualBusiness
{
    /// <summary>
    /// An expression-bodied property that returns the same fixed URL on every call; it is requested
    /// at most twice per run.
    /// </summary>
    private string manualsite => @"https://site.example/donwload-pelrenia-manual";

    /// <summary>
    /// These names are joined to folderUser, and the manual and version names also to folderApp;
    /// the user and app copies share a file name.
    /// </summary>
    private static readonly string manualFileName = "Pelrenia manual.pdf";
    private static readonly string lastTimeFileName = "last_verification.txt";
    private static readonly string manualVersionFileName = "pelrenia_manual_version.txt";

    private IHTTPServices HTTPServices;
    private IFileServices fileServices;

    /// <summary>
    /// Null until SetFolders runs; folderAppData is only passed through as the third argument of
    /// CopyFileCarefulEncription.
    /// </summary>
    private string folderUser;
    private string folderApp;
    private string folderAppData;

    /// <summary>
    /// An injected service wins; otherwise one is resolved from the locator, and if that is also
    /// null an ArgumentNullException is thrown.
    /// </summary>
    public PelreniaManualFromSiteBusiness(IHTTPServices httpServices = null, 
        IFileServices fileServices = null)
    {
        HTTPServices = httpServices ?? Locator.ConstantContainer.Resolve<IHTTPServices>()
             ?? throw new ArgumentNullException(nameof(httpServices));
        this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>()
            ?? throw new ArgumentNullException(nameof(fileServices));
    }
    /// <summary>
    /// Stores the folders without checking them; blank values surface later as exceptions from the
    /// public methods.
    /// </summary>
    public void SetFolders(string foldUser, string foldApp, string foldAppData)
    {
        folderUser = foldUser;
        folderApp = foldApp;
        folderAppData = foldAppData;
    }
    /// <summary>
    /// Success is true only after a new PDF has been moved into place; every other outcome is
    /// Success false with a result-type code or an exception.
    /// </summary>
    public async Task<GOSResult> VerifyManualOnline()
    {
        if (string.IsNullOrWhiteSpace(folderUser))
            throw new Exception("SettingFolder not set");
        if (string.IsNullOrWhiteSpace(folderApp))
            throw new Exception("SettingFolder not set");

        // Both the plain check and the ping must fail before the run is abandoned.
        if (!HTTPServices.IsConnectedToInternet() && !HTTPServices.IsConnectedToInternetPing())
            return new GOSResult(false, (byte)GOSResultType.NoConnToInternet);

        // A stamp that parses and is under two days old stops the run: 1.5 days returns
        // RequestNotNeeded, 2.0 days goes on. Text that does not parse falls through, but a read
        // failure throws to the caller.
        if (File.Exists(Path.Combine(folderUser, lastTimeFileName)))
        {
            string lastTimeStr = File.ReadAllText(Path.Combine(folderUser, lastTimeFileName));
            if (DateTime.TryParse(lastTimeStr, out DateTime lastTime))
            {
                DateTime dateHour = DateTime.Now;
                TimeSpan difference = dateHour.Subtract(lastTime);
                if (difference.TotalDays < 2)
                    return new GOSResult(false, (byte)GOSResultType.RequestNotNeeded);
            }
        }

        // Seeding runs before the comparison so the user version file reflects the app copy. Only
        // failures that carry an exception stop here.
        GOSResult verResult = VerifyExistManualFile();
        if (!verResult.Success && verResult.Exception != null)
            return new GOSResult(false, verResult.Exception, verResult.Message, (byte)GOSResultType.ErrorRetrievingFromSite);

        var handler = new HttpClientHandler();
        var httpClient = new HttpClient(handler);

        HtmlDocument htmlDoc = new();
        // A failed page fetch is retried once on the same client before reporting
        // ErrorParsingSite.
        try
        {
            HttpResponseMessage response = await httpClient.GetAsync(manualsite);
            response.EnsureSuccessStatusCode();
            string html = await response.Content.ReadAsStringAsync();
            htmlDoc.LoadHtml(html);
        }
        catch (Exception)
        {
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(manualsite);
                response.EnsureSuccessStatusCode();
                string html = await response.Content.ReadAsStringAsync();
                htmlDoc.LoadHtml(html);
            }
            catch (Exception ex)
            {
                return new GOSResult(false, ex, null, (byte)GOSResultType.ErrorParsingSite);
            }
        }

        // A page mentioning both "error" and "occurred" is treated as an error page, not a manual
        // listing.
        if (string.IsNullOrWhiteSpace(htmlDoc.Text) || 
            (htmlDoc.Text.Contains("error") && htmlDoc.Text.Contains("occurred")))
            return new GOSResult(false, (byte)GOSResultType.ErrorParsingSite);

        // SelectNodes returns null when no paragraph matches, which is reported as a wrong version
        // rather than a parse error.
        HtmlNodeCollection nodes = htmlDoc.DocumentNode.SelectNodes("//p");
        if (nodes == null)
            return new GOSResult(false, (byte)GOSResultType.ErrorManualWrongVersion);
        string version = null;
        foreach (var node in nodes)
        {
            // The first paragraph containing "version_" holds the version; e.g. "version_ 250301"
            // parses to 250301.
            if (node.InnerText.Contains("version_"))
            {
                version = node.InnerText;
                break;
            }
        }

        if (string.IsNullOrWhiteSpace(version))
            return new GOSResult(false, (byte)GOSResultType.ErrorManualWrongVersion);
        // Removes every occurrence of the prefix, so " version_ 250301 " becomes "250301". Any
        // other text left in the paragraph makes the parse below fail.
        version = version.Replace("version_", "").Trim();
        if (!int.TryParse(version, out int versionInt))
            return new GOSResult(false, (byte)GOSResultType.ErrorManualWrongVersion);
        // int.TryParse has already succeeded, so only a literal -1 skips the range check.
        if (versionInt != -1)
        {
            if (versionInt < 200000 || versionInt > 999999)
                return new GOSResult(false, null, 
                    $"Manual version online is wrong: {versionInt}", (byte)GOSResultType.ErrorManualWrongVersion);
        }

        string filePathManualVersion = Path.Combine(folderUser, manualVersionFileName);

        // A missing or non-integer local version file reads as -1, so any in-range online version
        // exceeds it and triggers a download.
        int versionCurrentInt = GetVersionFromTextFile(filePathManualVersion);

        // For example, online 250301 against local 250301 returns ManualUpToDate, while local
        // 240101 goes on to download.
        if (versionInt <= versionCurrentInt)
            return new GOSResult(false, (byte)GOSResultType.ManualUpToDate);

        string manualOnline = null;
        // Scans the same paragraph collection a second time, independently of where the version
        // paragraph was found.
        foreach (var node in nodes)
        {
            // The first paragraph starting with "http" is taken as the PDF link.
            if (node.InnerText.StartsWith("http"))
            {
                // The paragraph text is used as the URL as it stands; a malformed value makes
                // GetAsync throw inside the try below, giving ErrorDownloadingFile.
                manualOnline = node.InnerText;
                break;
            }
        }
        if (string.IsNullOrWhiteSpace(manualOnline))
            return new GOSResult(false, (byte)GOSResultType.ErrorParsingSite);

        string filePathManual = Path.Combine(folderUser, manualFileName);
        // The PDF is downloaded beside the manual first, so a failed or cut-off download leaves the old manual.
        string filePathDownload = filePathManual + ".download";

        try
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(manualOnline);
                response.EnsureSuccessStatusCode();
                // FileMode.Create overwrites a leftover side file from an earlier failed run.
                using (var fs = new FileStream(filePathDownload, FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);
                }
            }
        }
        catch (Exception ex)
        {
            return new GOSResult(false, ex, null, (byte)GOSResultType.ErrorDownloadingFile);
        }
        // Any delete failure returns the exception and leaves the new PDF in the side file.
        // Because the version file is not yet written, the next run downloads again.
        if (File.Exists(filePathManual))
        {
            try
            {
                File.Delete(filePathManual);
            }
            catch (Exception ex)
            {
                return new GOSResult(false, ex);
            }
        }
        try
        {
            // File.Move throws when the destination exists, which is why the old manual is deleted
            // first.
            File.Move(filePathDownload, filePathManual);
            // Writes the trimmed text with "version_" removed, not a reformatted number.
            File.WriteAllText(filePathManualVersion, version);
        }
        catch (Exception ex)
        {
            return new GOSResult(false, ex);
        }
        return new GOSResult(true, null, $"The Pelrenia manual was updated from online version");
    }

    /// <summary>
    /// Seeds the user folder from the app folder. A Success false without an exception (user copy
    /// already as new, or a version out of range) lets VerifyManualOnline continue.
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

        // Versions are compared only when a user PDF exists; without one the app copy is copied
        // unconditionally.
        if (File.Exists(filePathManualUser))
        {
            int manualVersionUser = GetVersionFromTextFile(filePathManualVersionUser);
            int manualVersionApp = GetVersionFromTextFile(filePathManualVersionApp);

            if (manualVersionUser < 200000 || manualVersionUser > 999999)
                return new GOSResult(false, 
                    $"Manual version in user folder is wrong: {manualVersionUser}");
            if (manualVersionApp < 200000 || manualVersionApp > 999999)
                return new GOSResult(false,
                    $"Manual version in app folder is wrong: {manualVersionApp}");

            // For example, user 250301 and app 250301 return without copying, while user 240101
            // and app 250301 copy both files.
            if (manualVersionUser >= manualVersionApp)
                return new GOSResult(false);
        }

        try
        {
            fileServices.File.CopyFileCarefulEncription(filePathManualApp, filePathManualUser, folderAppData);
        }
        catch (IOException ex)
        {
            // Unlike the blob variant, UnauthorizedAccessException is not special-cased and lands
            // in the general catch.
            if (ex.Message.Contains("The process cannot access the file"))
            {
                // A busy destination is recognised only by message text; it is deleted and the
                // copy retried once. A failure of either step returns false without an exception,
                // so the caller carries on.
                try
                {
                    File.Delete(filePathManualUser);
                }
                catch (Exception)
                {
                    return new GOSResult(false);
                }

                try
                {
                    fileServices.File.CopyFileCarefulEncription(filePathManualApp, filePathManualUser, folderAppData);
                }
                catch (Exception)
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
            // Runs only after the manual copy succeeded, so the user version file never describes
            // a PDF that was not copied.
            fileServices.File.CopyFileCarefulEncription(filePathManualVersionApp, filePathManualVersionUser, folderAppData);
        }
        catch (Exception ex)
        {
            string message = null;
            message = $"Error copying manual version file from app folder to user folder: {ex.Message}";
            return new GOSResult(false, ex, message);
        }
        return new GOSResult(true);
    }

    private int GetVersionFromTextFile(string textFile)
    {
        if (!File.Exists(textFile))
            return -1;

        // Unlike the blob variant, a read failure throws instead of returning -1.
        string text = File.ReadAllText(textFile);
        // int.TryParse allows leading and trailing white space, so a file holding "250301"
        // followed by a newline reads as 250301.
        if (!int.TryParse(text, out int version))
            return -1;
        return version;
    }
}
