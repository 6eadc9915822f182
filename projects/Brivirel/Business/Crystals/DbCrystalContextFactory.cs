using Microsoft.EntityFrameworkCore.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Brivirel.Business.Crystals
{
    /// <summary>
    /// Lets Entity Framework <em>commands</em> &#8212; <c>dotnet ef migrations add</c> and the other
    /// design-time tools &#8212; work out how to construct <see cref="DbCrystalContext"/>, which it
    /// otherwise could not do: the context requires a <c>dbFilePath</c> and reads it in its
    /// constructor, and a bare context without one fails outright
    /// (<c>ArgumentNullException: dbFilePath</c>).
    /// <para>
    /// <b>Design-time only</b>: the factory is discovered by reflection when an EF command runs.
    /// <see cref="IDesignTimeDbContextFactory{TContext}"/> is EF's documented contract for exactly
    /// this problem.
    /// </para>
    /// <para>
    /// It only supplies a <em>placeholder</em> file path in the temp folder: migrations model the
    /// schema, not a file. The application never uses this factory; it constructs
    /// <see cref="DbCrystalContext"/> directly.
    /// </para>
    /// </summary>
    [SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
        Justification = "EF Core discovers design-time factories by reflecting over PUBLIC types in this assembly.")]
    public class DbCrystalContextFactory : IDesignTimeDbContextFactory<DbCrystalContext>
    {
        /// <summary>
        /// Any args passed by the EF tools are ignored; the same temp path is used every run.
        /// </summary>
        public DbCrystalContext CreateDbContext(string[] args)
        {
            // A scratch file for the design-time tools; the application builds DbCrystalContext
            // itself with the real catalogue path.
            string scratch = Path.Combine(Path.GetTempPath(), "brivirel_designtime.db");
            // The constructor still hydrates, creates the schema and enables WAL on this scratch
            // file, so running the tools writes to the temp folder.
            return new DbCrystalContext(scratch);
        }
    }
}
