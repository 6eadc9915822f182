using System.IO.Compression;
using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.COD;
using Brivirel.Models.COD;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Library;

namespace Brivirel.Tests.Library;

/// <summary>Jobs 11 and 12: Library > COD through LibraryCodViewModel; the download server hands out a cod.db the test makes.</summary>
public sealed class CodPageTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-codpage-").FullName;
    readonly ViewModelServices services = new();
    public void Dispose() { Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); Directory.Delete(folder, true); }

    /// <summary>The COD download server: a manifest and the gzipped database.</summary>
    sealed class Server(byte[] gz) : ICodDatabaseSource
    {
        public Task<CodVersion?> FetchManifestAsync(CancellationToken ct) => Task.FromResult<CodVersion?>(new CodVersion { Version = "2026.02", Entries = 2 });
        public Task<CodDatabaseStream?> OpenDatabaseAsync(CancellationToken ct) => Task.FromResult<CodDatabaseStream?>(new CodDatabaseStream(new MemoryStream(gz), gz.Length));
    }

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
        using (GZipStream zip = new(gz, CompressionMode.Compress, true)) using (FileStream file = File.OpenRead(staged)) file.CopyTo(zip);
        return gz.ToArray();
    }

    // The schema EF creates holds the text and blob columns NOT NULL: the rows fill them empty.
    static CodEntry Entry(int file, string mineral, string formula)
    {
        CodEntry e = new() { File = file, Mineral = mineral, FormulaCanonical = formula };
        foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && p.GetValue(e) == null && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[]))))
            p.SetValue(e, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
        return e;
    }

    [Fact]
    public async Task The_database_is_downloaded_installed_and_searched()
    {
        CodDbAccess access = new();
        CodVersionChecker versions = new();
        CodDatabaseService service = new(access, versions, new Server(GzippedDatabase()), busyWait: TimeSpan.FromSeconds(5));
        LibraryCodViewModel vm = new(access, Locator.ConstantContainer.Resolve<IUIThreadServices>(), versions, codDatabase: service);
        string db = Path.Combine(folder, "cod.db"), version = Path.Combine(folder, "cod-version.json");
        vm.SetDbFilePath(db, version, folder);
        Assert.False(vm.IsDatabaseAvailable);

        await vm.DownloadDbCommand.Execute();
        await service.DownloadTask!;
        for (int i = 0; i < 200 && vm.ResultCount != 2; i++) await Task.Delay(25);

        Assert.True(vm.IsDatabaseAvailable);
        Assert.Equal(2, vm.ResultCount);
        Assert.Equal("2026.02", versions.GetLocalVersion(version)!.Version);
        Assert.False(File.Exists(db + ".download") || File.Exists(db + ".bak"));

        vm.Searcher.FilterMineral = "quartz";
        await vm.SearchCommand.Execute();
        Assert.Equal(1, vm.ResultCount);
    }
}
