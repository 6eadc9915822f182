/*
 * Drives the COD library page through LibraryCodViewModel, with test implementations of its
 * sources. An in-memory server hands out a gzipped cod.db built through EF from two entries, and a
 * CIF source always returns corundum. For the import test, an HttpListener on a loopback port
 * serves a CIF through the hosts setting. The tests cover downloading and installing the database,
 * searching by mineral, copying an entry as Pelrenia text, showing a one-hit search in a grid, and
 * importing into My Crystals. Dispose clears the SQLite pools before deleting the folder, so no
 * pooled connection keeps the database files open.
 */
using System.IO.Compression;
using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.COD;
using Brivirel.Models.COD;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Library;
using EvroMex;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Library;

/// <summary>Library > COD through LibraryCodViewModel; the download server hands out a cod.db the test makes.</summary>
public sealed class CodPageTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-codpage-").FullName;
    readonly ViewModelServices services = new();
    public void Dispose() { Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); Directory.Delete(folder, true); }

    /// <summary>The COD download server: a manifest and the gzipped database.</summary>
    sealed class Server(byte[] gz) : ICodDatabaseSource
    {
        /// <summary>
        /// Entries = 2 matches the two rows that GzippedDatabase writes.
        /// </summary>
        public Task<CodVersion?> FetchManifestAsync(CancellationToken ct) => Task.FromResult<CodVersion?>(new CodVersion { Version = "2026.02", Entries = 2 });
        /// <summary>
        /// Every call wraps the same bytes in a new stream with their length. Tests that install
        /// the file by hand give the server an empty array.
        /// </summary>
        public Task<CodDatabaseStream?> OpenDatabaseAsync(CancellationToken ct) => Task.FromResult<CodDatabaseStream?>(new CodDatabaseStream(new MemoryStream(gz), gz.Length));
    }

    /// <summary>
    /// Builds the database through the app's own EF context in a staging file, so its schema
    /// matches what the page reads. The file is then gzipped into memory.
    /// </summary>
    byte[] GzippedDatabase()
    {
        string staged = Path.Combine(folder, "server.db");
        using (CodDbContext db = new(staged))
        {
            db.Data.AddRange(Entry(9008536, "Quartz", "O2Si"), Entry(1011021, "Halite", "ClNa"));
            db.SaveChanges();
        }
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); // closes the file and folds its WAL in
        using MemoryStream gz = new();
        // leaveOpen true keeps gz usable after the GZipStream is disposed. Disposing the
        // GZipStream first writes its last block, so ToArray returns a complete archive.
        using (GZipStream zip = new(gz, CompressionMode.Compress, true)) using (FileStream file = File.OpenRead(staged)) file.CopyTo(zip);
        return gz.ToArray();
    }

    // The schema EF creates holds the text and blob columns NOT NULL: the rows fill them empty.
    static CodEntry Entry(int file, string mineral, string formula)
    {
        CodEntry e = new() { File = file, Mineral = mineral, FormulaCanonical = formula };
        // Reflection finds every writable string or byte[] property still null after the
        // initializer and fills it with "" or an empty array. File, Mineral and FormulaCanonical
        // are already set and are left alone, and properties added to CodEntry later are covered
        // without editing this method.
        foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && p.GetValue(e) == null && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[]))))
            p.SetValue(e, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
        return e;
    }

    [Fact]
    public async Task The_database_is_downloaded_installed_and_searched()
    {
        CodDbAccess access = new();
        CodVersionChecker versions = new();
        // This service gets the server with the real gzipped bytes and a 5-second busyWait.
        CodDatabaseService service = new(access, versions, new Server(GzippedDatabase()), busyWait: TimeSpan.FromSeconds(5));
        LibraryCodViewModel vm = new(access, Locator.ConstantContainer.Resolve<IUIThreadServices>(), versions, codDatabase: service);
        string db = Path.Combine(folder, "cod.db"), version = Path.Combine(folder, "cod-version.json");
        // Neither cod.db nor the version file exists yet, so the page must start without a
        // database.
        vm.SetDbFilePath(db, version, folder);
        Assert.False(vm.IsDatabaseAvailable);

        // The command only starts the download, and awaiting DownloadTask waits for the install.
        // The loop then polls up to 200 × 25 ms = 5 s for the reloaded results to reach 2.
        await vm.DownloadDbCommand.Execute();
        await service.DownloadTask!;
        for (int i = 0; i < 200 && vm.ResultCount != 2; i++) await Task.Delay(25);

        Assert.True(vm.IsDatabaseAvailable);
        Assert.Equal(2, vm.ResultCount);
        // The installed version file must hold the manifest's version.
        Assert.Equal("2026.02", versions.GetLocalVersion(version)!.Version);
        // After the install, neither the .download file nor the .bak copy may remain beside
        // cod.db.
        Assert.False(File.Exists(db + ".download") || File.Exists(db + ".bak"));

        // Lowercase "quartz" must still find the Quartz entry, leaving 1 of the 2.
        vm.Searcher.FilterMineral = "quartz";
        await vm.SearchCommand.Execute();
        Assert.Equal(1, vm.ResultCount);
    }

    /// <summary>The COD CIF server: every entry is corundum.</summary>
    sealed class CifServer : ICodCifSource
    {
        /// <summary>
        /// The id is ignored: any entry yields the same CIF text.
        /// </summary>
        public Task<CodCifResult> TryGetAsync(int codId, CancellationToken cancellationToken = default) => Task.FromResult(new CodCifResult(MyCrystalsTests.Corundum, CodCifOutcome.Fetched));
    }

    /// <summary>
    /// Reports a connection at all times. The event accessors do nothing, because connectivity
    /// never changes here.
    /// </summary>
    sealed class Online : IConnectivityService { public bool IsConnected => true; public event EventHandler ConnectivityChanged { add { } remove { } } }

    sealed class Clipboard : ICopyTextClipboard
    {
        /// <summary>
        /// Keeps the last copied text; IsTextInClipBoard turns true once anything non-empty has
        /// been copied.
        /// </summary>
        public string Text = "";
        public void SetTopLevel(object topLevel) { }
        public Task CopyToClipBoard(string message) { Text = message; return Task.CompletedTask; }
        public Task<string> CopyFromClipBoard() => Task.FromResult(Text);
        public Task<bool> IsTextInClipBoard() => Task.FromResult(Text.Length > 0);
    }

    // A selected entry's CIF comes from the COD server and is copied as a Pelrenia phase.
    [Fact]
    public async Task A_selected_entry_is_copied_as_pelrenia_text()
    {
        string db = Path.Combine(folder, "cod.db");
        File.WriteAllBytes(db + ".gz", GzippedDatabase());
        // The database is unpacked straight to cod.db instead of being downloaded, so the service
        // below gets an empty server.
        using (var gz = new GZipStream(File.OpenRead(db + ".gz"), CompressionMode.Decompress)) using (var file = File.Create(db)) gz.CopyTo(file);
        CodDbAccess access = new();
        Clipboard clipboard = new();
        LibraryCodViewModel vm = new(access, Locator.ConstantContainer.Resolve<IUIThreadServices>(), new CodVersionChecker(), new Online(),
            codDatabase: new CodDatabaseService(access, new CodVersionChecker(), new Server([])), textClipboard: clipboard, cifSource: new CifServer());
        vm.SetDbFilePath(db);
        // 9008536 is the Quartz row, yet the copied text must name Corundum. The phase text
        // therefore comes from the CIF source, not from the database row.
        vm.SetSelectedEntries([await access.GetByIdAsync(9008536)]);

        await vm.CopyPelreniaTextCommand.Execute();

        Assert.Contains("Phase \"Corundum\"", clipboard.Text);
        Assert.Contains("Al1", clipboard.Text);
    }

    // A one-hit search lists its entry in the first row of the COD page's grid (the TreeDataGrid source over the
    // results, as LibraryCodView builds it), not the placeholder of a row still loading.
    [Fact]
    public async Task A_one_hit_search_lists_its_entry_in_the_first_row()
    {
        string db = Path.Combine(folder, "cod.db");
        // Unpacks in memory this time, with no .gz file left on disk.
        using (var gz = new GZipStream(new MemoryStream(GzippedDatabase()), CompressionMode.Decompress)) using (var file = File.Create(db)) gz.CopyTo(file);
        CodDbAccess access = new();
        LibraryCodViewModel vm = new(access, Locator.ConstantContainer.Resolve<IUIThreadServices>(), new CodVersionChecker(),
            codDatabase: new CodDatabaseService(access, new CodVersionChecker(), new Server([])));
        vm.SetDbFilePath(db);
        // Waits up to 5 s for the page's first load to list both entries before the filter is
        // applied.
        for (int i = 0; i < 200 && vm.Results?.Count != 2; i++) await Task.Delay(25);
        vm.Searcher.FilterMineral = "halite";
        await vm.SearchCommand.Execute();

        // The grid is built the way the view builds it, with a single column bound to File.
        var column = new Avalonia.Controls.Models.TreeDataGrid.TextColumn<CodEntry, int>("COD", x => x.File);
        var grid = new Avalonia.Controls.FlatTreeDataGridSource<CodEntry>([]) { Columns = { column } };
        // Items is assigned after the columns exist. RealizeCell(column, 0, 0) then reads the
        // first row, which must carry 1011021, the Halite entry, and not a loading placeholder.
        grid.Items = vm.Results!;
        Assert.Equal(1, grid.Rows.Count);
        Assert.Equal(1011021, grid.Rows.RealizeCell(column, 0, 0).Value);
    }

    /// <summary>My Crystals taking the downloaded CIF files.</summary>
    sealed class MyCrystals : ICrystalCifBatchImporter
    {
        public readonly List<string> Texts = [];
        /// <summary>
        /// Reads each path as soon as it is given, so the downloaded files must still exist when
        /// the import calls in.
        /// </summary>
        public Task ImportFromCifFilesAsync(IReadOnlyList<string> cifPaths) { Texts.AddRange(cifPaths.Select(File.ReadAllText)); return Task.CompletedTask; }
    }

    // "Import to My Crystals" downloads the selected entry's CIF from the COD server, which the Brivirel.Hosts
    // setting points at this machine (a server here hands out cod/<id>.cif), and hands it to My Crystals.
    [Fact]
    public async Task A_selected_entry_is_downloaded_through_the_hosts_setting_and_imported_to_my_crystals()
    {
        string db = Path.Combine(folder, "cod.db");
        using (var gz = new GZipStream(new MemoryStream(GzippedDatabase()), CompressionMode.Decompress)) using (var file = File.Create(db)) gz.CopyTo(file);
        // The listener is disposed when the test ends, and hosts receives its base address.
        using var server = StartLocalHosts(out string hosts);
        // Answers a single request: status 200 for /cod/9008536.cif and 404 otherwise, with the
        // corundum CIF as the body in both cases.
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            context.Response.StatusCode = context.Request.Url!.AbsolutePath == "/cod/9008536.cif" ? 200 : 404;
            await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(MyCrystalsTests.Corundum));
            context.Response.Close();
        });
        // The hosts setting is process-wide AppContext data. Its previous value is kept here and
        // restored in finally so other tests see it unchanged.
        object? setting = AppContext.GetData(HostAddress.Setting);
        AppContext.SetData(HostAddress.Setting, hosts);
        try
        {
            CodDbAccess access = new();
            MyCrystals crystals = new();
            LibraryCodViewModel vm = new(access, Locator.ConstantContainer.Resolve<IUIThreadServices>(), new CodVersionChecker(), new Online(),
                codDatabase: new CodDatabaseService(access, new CodVersionChecker(), new Server([])), cifSource: new CodCifSource(() => Path.Combine(folder, "cif")));
            vm.SetDbFilePath(db, Path.Combine(folder, "cod-version.json"), folder);
            vm.SetImportTarget(crystals);
            vm.SetSelectedEntries([await access.GetByIdAsync(9008536)]);

            await vm.ImportToCrystalsCommand.Execute();

            // Exactly one crystal must be reported, and My Crystals must receive exactly one text,
            // holding the corundum data block.
            Assert.Equal("1 crystal imported.", vm.ImportStatus);
            Assert.Contains("data_corundum", Assert.Single(crystals.Texts));
        }
        finally
        {
            AppContext.SetData(HostAddress.Setting, setting);
        }
    }

    // A server on a free port of this machine, for the Brivirel.Hosts setting to point at.
    internal static System.Net.HttpListener StartLocalHosts(out string hosts)
    {
        // Port 0 lets the system choose a free port. The TcpListener is stopped only to release
        // that port for the HttpListener, whose prefix needs the trailing slash.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        hosts = $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}/";
        free.Stop();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(hosts);
        server.Start();
        return server;
    }
}
