/*
 * Reads and writes crystal records, their chemical elements, reflections and crystallographic data
 * in a SQLite database through Entity Framework Core, opening a new DbCrystalContext for each
 * WithDb call. SetDBFilePath must be called first. It stores the path and starts a background task
 * that validates the environment and opens a context once, and every later operation waits on that
 * task through EnsureInitialized. Reads and writes run through WithDb, which passes the work to
 * SqliteResilience.Execute and converts environment-class SQLite errors with ToEnvironmentFailure.
 * Writes match chemical elements to stored rows by symbol, ignoring case, so all crystals share
 * one element row per symbol.
 */
using Microsoft.EntityFrameworkCore;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brivirel.Business.Crystals
{
    public partial class CrystalsDBAccess : ICrystalsDBAccess, ICrystalsDBReader, ICrystalsDBWriter
    {
        /// <summary>
        /// Null until SetDBFilePath runs; EnsureInitialized uses this to reject calls made too
        /// early.
        /// </summary>
        private string _dbFilePath;
        /// <summary>
        /// If this task faults, every later call that waits on it sees the failure again, not just
        /// the first one.
        /// </summary>
        private Task _initializeContextTask;

        public CrystalsDBAccess()
        {
        }

        /// <summary>
        /// Returns without waiting, because the validation and the first context open run on the
        /// thread pool. Calling it again replaces both the path and the task.
        /// </summary>
        public void SetDBFilePath(string dbFilePath)
        {
            if (string.IsNullOrWhiteSpace(dbFilePath))
            {
                throw new ArgumentException("dbFilePath is null or empty", nameof(dbFilePath));
            }

            _dbFilePath = dbFilePath;

            _initializeContextTask = Task.Run(() =>
            {
                // Validation runs inside the task, so its exceptions reach the caller at the first
                // database operation, not here.
                DbEnvironmentValidator.Validate(dbFilePath);
                try
                {
                    SqliteResilience.Execute(
                        () =>
                        {
                            // No query is made. The context is only constructed and disposed, so
                            // whatever its constructor does with the file happens once, before any
                            // real work.
                            using (new DbCrystalContext(dbFilePath))
                            {
                            }
                        },
                        dbFilePath, 5, 50);
                }
                catch (Microsoft.Data.Sqlite.SqliteException exception) when (SqliteResilience.IsEnvironmentFailure(exception))
                {
                    // Only SqliteExceptions that IsEnvironmentFailure accepts are converted; any
                    // other exception propagates unchanged.
                    throw SqliteResilience.ToEnvironmentFailure(exception, dbFilePath);
                }
            });
        }

        /// <summary>
        /// Returns the database path once initialization has finished. It throws if SetDBFilePath
        /// was never called.
        /// </summary>
        private string EnsureInitialized()
        {
            if (_dbFilePath == null || _initializeContextTask == null)
            {
                throw new InvalidOperationException(
                    "SetDBFilePath must be called before any database operation.");
            }

            try
            {
                // Blocks the caller until initialization completes. After the task has succeeded,
                // this returns at once.
                _initializeContextTask.Wait();
            }
            catch (AggregateException aggregateException) when (aggregateException.InnerException != null)
            {
                // Unwraps the task's AggregateException so callers see the exception thrown during
                // initialization itself.
                throw aggregateException.InnerException;
            }
            return _dbFilePath;
        }

        /// <summary>
        /// Each call opens its own context and disposes it when the lambda returns. The work must
        /// therefore materialize its result, for example with ToArray, because a deferred query
        /// returned from here would run against a disposed context.
        /// </summary>
        private T WithDb<T>(Func<DbContext, T> work)
        {
            var dbPath = EnsureInitialized();
            try
            {
                return SqliteResilience.Execute(
                    () =>
                    {
                        using var db = new DbCrystalContext(dbPath);
                        return work(db);
                    },
                    dbPath, 5, 50);
            }
            catch (Microsoft.Data.Sqlite.SqliteException exception) when (SqliteResilience.IsEnvironmentFailure(exception))
            {
                throw SqliteResilience.ToEnvironmentFailure(exception, dbPath);
            }
        }

        /// <summary>
        /// Adapts an Action to the generic form by returning null, so void work gets the same
        /// initialization wait and error conversion.
        /// </summary>
        private void WithDb(Action<DbContext> work)
        {
            WithDb<object>(db =>
            {
                work(db);
                return null;
            });
        }

        public DBCrystal[] GetCrystals()
        {
            // The returned crystals are detached, and none of their navigation properties are
            // loaded.
            return WithDb(db => db.Set<DBCrystal>().AsNoTracking().ToArray());
        }

        public DBCrystal GetDBCrystal(int id)
        {
            // Returns null when no crystal has this id.
            return WithDb(db => db.Set<DBCrystal>().AsNoTracking().SingleOrDefault(x => x.DBCrystalId == id));
        }

        public DBCrystal GetIncludingCrystallographic(int idCystal)
        {
            return WithDb(db =>
            {
                // This query is tracked, unlike the other readers, because explicit loading
                // through db.Entry needs a tracked entity. The graph is detached once WithDb
                // disposes the context.
                var dbCrystal = db.Set<DBCrystal>().SingleOrDefault(x => x.DBCrystalId == idCystal);
                if (dbCrystal == null)
                {
                    return null;
                }

                db.Entry(dbCrystal).Reference(x => x.DBCrystallographic).Load();
                // Atoms are loaded only when a crystallographic record exists; otherwise the
                // crystal comes back with that navigation null.
                if (dbCrystal.DBCrystallographic != null)
                {
                    db.Entry(dbCrystal.DBCrystallographic).Collection(x => x.DBAtoms).Load();
                }

                return dbCrystal;
            });
        }

        public DBCrystal GetDBCystalComplete(int idCrystal)
        {
            // Delegates to the overload, with the context owned and disposed by WithDb.
            return WithDb(db => GetDBCystalComplete(idCrystal, db));
        }

        /// <inheritdoc />
        public DBCrystal GetDBCystalComplete(int idCystal, DbContext db)
        {
            // The caller owns the context, and the returned crystal stays tracked in it, which
            // lets UpdateToDbCrystal change it and save.
            if (db == null) throw new ArgumentNullException(nameof(db));
            var dbCrystal = db.Set<DBCrystal>().SingleOrDefault(x => x.DBCrystalId == idCystal);
            if (dbCrystal == null)
            {
                return null;
            }

            // Each navigation is loaded only while it is still null or empty. On a context that
            // already tracks the full graph, no extra queries are issued; an empty collection is
            // simply queried again.
            if (dbCrystal.Reference == null)
            {
                db.Entry(dbCrystal).Reference(x => x.Reference).Load();
            }

            if (dbCrystal.DBElements == null || dbCrystal.DBElements.Count == 0)
            {
                db.Entry(dbCrystal).Collection(x => x.DBElements).Load();
            }

            if (dbCrystal.DBReflections == null || dbCrystal.DBReflections.Count == 0)
            {
                db.Entry(dbCrystal).Collection(x => x.DBReflections).Load();
            }

            if (dbCrystal.DBCrystallographic == null)
            {
                db.Entry(dbCrystal).Reference(x => x.DBCrystallographic).Load();
            }

            if (dbCrystal.DBCrystallographic != null)
            {
                if (dbCrystal.DBCrystallographic.DBAtoms == null || dbCrystal.DBCrystallographic.DBAtoms.Count == 0)
                {
                    db.Entry(dbCrystal.DBCrystallographic).Collection(x => x.DBAtoms).Load();
                }
            }

            return dbCrystal;
        }

        public DBCrystallographic GetCrystallographicOfCrystal(int idCystal)
        {
            // Single throws when no crystallographic row has this crystal id, unlike the
            // SingleOrDefault readers, which return null.
            return WithDb(db =>
                db.Set<DBCrystallographic>()
                    .AsNoTracking()
                    .Single(x => x.DBCrystalId == idCystal));
        }

        public string[] GetDatabase()
        {
            // Gives each distinct Database value once, in no specified order.
            return WithDb(db => db.Set<DBCrystal>().AsNoTracking().Select(x => x.Database).Distinct().ToArray());
        }

        public DBElement[] GetElements()
        {
            return WithDb(db => db.Set<DBElement>().AsNoTracking().ToArray());
        }

        public DBElement GetElement(int index)
        {
            return WithDb(db => db.Set<DBElement>().AsNoTracking().SingleOrDefault(x => x.DBElementId == index));
        }

        public DBCrystalToShowInList[] GetCrystalsToShow()
        {
            // The projection runs inside the query, so only the listed columns are read. A crystal
            // without a crystallographic record gets -1 as its space-group and lattice index.
            return WithDb(db => db.Set<DBCrystal>().AsNoTracking().Select(x => new DBCrystalToShowInList
            (
                x.DBCrystalId,
                x.Database,
                x.DataBaseCode,
                x.DBIncluded,
                x.DBCrystallographic != null ? x.DBCrystallographic.SpaceGroupIndex : -1,
                x.DBCrystallographic != null ? x.DBCrystallographic.LatticeIndex : -1,
                x.ChemicalFormula,
                x.ChemicalName,
                x.MineralName
            )).ToArray());
        }

        /// <inheritdoc />
        public long SearchCrystalsToShowCount(CodQuery query)
        {
            // Counts with the same BuildQueryable filter that SearchCrystalsToShowPage uses, so
            // the total matches the rows that paging can reach.
            return WithDb(db => BuildQueryable(db.Set<DBCrystal>().AsNoTracking(), query).LongCount());
        }

        /// <inheritdoc />
        public DBCrystalToShowInList[] SearchCrystalsToShowPage(
            CodQuery query, int offset, int pageSize, CrystalSortColumn sort, bool descending)
        {
            // Sorting comes before Skip and Take, so offset counts rows in sorted order. For
            // example, offset 40 with pageSize 20 returns rows 41 to 60 of the sorted result.
            return WithDb(db => ApplyOrder(BuildQueryable(db.Set<DBCrystal>().AsNoTracking(), query), sort, descending)
                .Skip(offset).Take(pageSize)
                .Select(x => new DBCrystalToShowInList(
                    x.DBCrystalId,
                    x.Database,
                    x.DataBaseCode,
                    x.DBIncluded,
                    x.DBCrystallographic != null ? x.DBCrystallographic.SpaceGroupIndex : -1,
                    x.DBCrystallographic != null ? x.DBCrystallographic.LatticeIndex : -1,
                    x.ChemicalFormula,
                    x.ChemicalName,
                    x.MineralName))
                .ToArray());
        }

        /// <inheritdoc />
        public DBCrystal[] SearchMatchCandidates(CodQuery query, int maxCandidates)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            // A limit of zero or less returns an empty array without waiting for initialization or
            // touching the database.
            if (maxCandidates <= 0) return Array.Empty<DBCrystal>();

            // Reflections and the crystallographic record are loaded in the same query. No sort is
            // applied, so which rows fall within maxCandidates is left to the database.
            return WithDb(db =>
                BuildQueryable(db.Set<DBCrystal>().AsNoTracking(), query)
                    .Include(x => x.DBReflections)
                    .Include(x => x.DBCrystallographic)
                    .Take(maxCandidates)
                    .ToArray());
        }

        /// <summary>Applies the requested server-side sort on the given column.</summary>
        private static IQueryable<DBCrystal> ApplyOrder(IQueryable<DBCrystal> q, CrystalSortColumn sort, bool descending)
        {
            // Chooses between ascending and descending, so each case below names its key only
            // once.
            static IOrderedQueryable<DBCrystal> Order<TKey>(IQueryable<DBCrystal> source, System.Linq.Expressions.Expression<Func<DBCrystal, TKey>> key, bool desc)
                => desc ? source.OrderByDescending(key) : source.OrderBy(key);

            return sort switch
            {
                CrystalSortColumn.Database => Order(q, x => x.Database, descending),
                CrystalSortColumn.Code => Order(q, x => x.DataBaseCode, descending),
                CrystalSortColumn.Name => Order(q, x => x.MineralName ?? x.ChemicalName, descending),
                CrystalSortColumn.Composition => Order(q, x => x.ChemicalFormula, descending),
                CrystalSortColumn.Lattice => Order(q, x => x.DBCrystallographic != null ? x.DBCrystallographic.LatticeIndex : -1, descending),
                CrystalSortColumn.SpaceGroup => Order(q, x => x.DBCrystallographic != null ? x.DBCrystallographic.SpaceGroupIndex : -1, descending),
                _ => Order(q, x => x.DBCrystalId, descending)
            };
        }

        /// <summary>Resolves every space-group symbol that contains the given spelling as a
        /// normalized substring; empty when nothing matches.</summary>
        private static int[] ComputeSpaceGroupIndices(string text)
        {
            // Spaces are removed and letters upper-cased on both sides. For example, "p 21/c"
            // becomes "P21/C" and matches every symbol whose compacted form contains that text.
            var normalized = text.Replace(" ", string.Empty).ToUpperInvariant();
            // Input made only of spaces yields no indices instead of matching every symbol.
            if (normalized.Length == 0) return Array.Empty<int>();

            var result = new List<int>();
            foreach (var info in Pelrenia.Crystallography.Symbols.SpaceGroups)
            {
                var symbol = info.HermannMauguin;
                if (symbol != null && symbol.Replace(" ", string.Empty).ToUpperInvariant().Contains(normalized))
                {
                    result.Add(info.Index);
                }
            }
            return result.ToArray();
        }

        public void AddOrUpdateToDbCrystal(DBCrystal crystalInfo)
        {
            if (crystalInfo == null) throw new ArgumentNullException(nameof(crystalInfo));
            // An id of 0 marks a crystal that was never saved.
            if (crystalInfo.DBCrystalId == 0)
            {
                AddToDbCrystal(new[] { crystalInfo });
            }
            else
            {
                UpdateToDbCrystal(crystalInfo);
            }
        }

        public void AddToDbCrystal(IEnumerable<DBCrystal> crystalsInfo)
        {
            if (crystalsInfo == null) throw new ArgumentNullException(nameof(crystalsInfo));
            // Null entries are dropped. If nothing remains, the method returns before any database
            // work.
            var crystalsArr = crystalsInfo.Where(c => c != null).ToArray();
            if (crystalsArr.Length == 0)
            {
                return;
            }

            // Every crystal in one call gets the same local date, overwriting any DBIncluded value
            // the caller set.
            var includedDay = DateOnly.FromDateTime(DateTime.Now);
            foreach (var c in crystalsArr)
            {
                c.DBIncluded = includedDay;
            }

            WithDb(db =>
            {
                // One element row per symbol, reusing the row already stored in the database when there is one.
                var chemBySymbol = new Dictionary<string, DBElement>(StringComparer.OrdinalIgnoreCase);
                foreach (var dbCrystal in crystalsArr)
                {
                    if (dbCrystal.DBElements == null || dbCrystal.DBElements.Count == 0) continue;
                    foreach (var el in dbCrystal.DBElements)
                    {
                        if (el?.Element == null) continue;
                        var key = el.Element;
                        // The first occurrence of a symbol decides its row; later occurrences in
                        // any crystal of the batch reuse it.
                        if (chemBySymbol.ContainsKey(key)) continue;
                        // One query per new symbol, comparing upper-cased text, so "fe" and "Fe"
                        // resolve to the same stored row.
                        var existing = db.Set<DBElement>()
                            .SingleOrDefault(x => x.Element != null && x.Element!.ToUpper() == key.ToUpper());
                        if (existing == null)
                        {
                            // With no stored row, this incoming object itself is inserted and
                            // becomes the shared row for that symbol across the whole batch.
                            db.Add(el);
                            chemBySymbol[key] = el;
                        }
                        else
                        {
                            chemBySymbol[key] = existing;
                        }
                    }

                    // Swaps each entry for the shared instance, so the context sees one object per
                    // symbol. Entries with a null Element stay as they are.
                    for (int i = 0; i < dbCrystal.DBElements.Count; i++)
                    {
                        var idElement = dbCrystal.DBElements[i]?.Element;
                        if (idElement != null && chemBySymbol.TryGetValue(idElement, out var chem))
                        {
                            dbCrystal.DBElements[i] = chem;
                        }
                    }
                }

                db.AddRange(crystalsArr);
                // A single SaveChanges writes all crystals and new element rows of the batch
                // together.
                db.SaveChanges();
            });
        }

        public void UpdateToDbCrystal(DBCrystal crystalInfo)
        {
            if (crystalInfo == null) throw new ArgumentNullException(nameof(crystalInfo));
            // An id of 0 is rejected because it marks a crystal not yet in the database.
            if (crystalInfo.DBCrystalId == 0)
            {
                throw new ArgumentException("crystalInfo.DBCrystalId == 0. Impossible to update the database", nameof(crystalInfo));
            }

            WithDb(db =>
            {
                // The stored crystal is loaded with its elements and the values are set on it: the
                // incoming crystal's elements are new objects (rebuilt from the cell), and attaching
                // them would insert element links that exist already.
                var stored = GetDBCystalComplete(crystalInfo.DBCrystalId, db);
                DBCrystalsMethods.CopyFromWithoutElements(stored, crystalInfo);

                // The element set: the stored element row of each symbol, as AddToDbCrystal links them.
                var elements = new List<DBElement>();
                foreach (var el in crystalInfo.DBElements ?? [])
                {
                    if (el?.Element == null) continue;
                    // Looks for a row in three places, in order: an element already linked to the
                    // stored crystal, then any stored element with the same symbol ignoring case,
                    // then the incoming object as a new row.
                    var row = stored.DBElements.FirstOrDefault(x => string.Equals(x.Element, el.Element, StringComparison.OrdinalIgnoreCase))
                        ?? db.Set<DBElement>().SingleOrDefault(x => x.Element != null && x.Element!.ToUpper() == el.Element.ToUpper())
                        ?? el;
                    // Incoming entries that resolve to the same row are kept only once.
                    if (!elements.Contains(row)) elements.Add(row);
                }

                // Removes links to elements outside the new set and adds only the missing ones.
                // Links that already exist are left alone, so none are inserted twice.
                stored.DBElements.RemoveAll(x => !elements.Contains(x));
                stored.DBElements.AddRange(elements.Where(x => !stored.DBElements.Contains(x)));
                db.SaveChanges();
            });
        }

        public void DeleteDBCrystal(DBCrystal crystalInfo)
        {
            if (crystalInfo == null) throw new ArgumentNullException(nameof(crystalInfo));
            WithDb(db =>
            {
                // If no crystal has this id, the method returns without saving anything.
                var dbCrystal = db.Set<DBCrystal>().Find(crystalInfo.DBCrystalId);
                if (dbCrystal == null)
                {
                    return;
                }

                db.Remove(dbCrystal);
                db.SaveChanges();
            });
        }

        public void DeleteDBCrystal(int[] crystalsInfo)
        {
            if (crystalsInfo == null) throw new ArgumentNullException(nameof(crystalsInfo));
            if (crystalsInfo.Length == 0)
            {
                return;
            }

            WithDb(db =>
            {
                for (int i = 0; i < crystalsInfo.Length; i++)
                {
                    // Ids below 1 are skipped, since they cannot match a saved crystal.
                    if (crystalsInfo[i] < 1)
                        continue;
                    var dbCrystal = db.Set<DBCrystal>().Find(crystalsInfo[i]);
                    if (dbCrystal != null)
                    {
                        db.Remove(dbCrystal);
                    }
                }

                // All removals are saved in one call; ids that Find does not locate are ignored.
                db.SaveChanges();
            });
        }
    }
}
