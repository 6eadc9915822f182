using Brivirel.Models.Basic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Brivirel.Business.Crystals
{
    /// <summary>
    /// Recognises the "environment" failures &#8212; the database folder unreachable, a cloud file
    /// that is only a placeholder while its sync app is not running, a disk-full or no-write-permission
    /// condition &#8212; anywhere in an exception chain, so the caller can answer with that cause and
    /// its remedy. The cause rarely arrives directly: EF Core wraps it several levels down. A nested
    /// <see cref="DbEnvironmentException"/> supplies its <see cref="DbEnvironmentException.UserMessage"/>,
    /// which carries a how-to-recover action.
    /// </summary>
    public sealed class EnvironmentFailureAdvisor : IEnvironmentFailureAdvisor
    {
        public const string CloudFileUnavailableMessage =
            "A file could not be read because it is only in the cloud and its sync app (Dropbox, OneDrive, Google Drive) is not running. Open the sync app, wait for the file to download, and try again.";

        public bool TryGetUserMessage(Exception exception, [NotNullWhen(true)] out string? userMessage)
        {
            userMessage = Find(exception, 0);
            return userMessage is not null;
        }

        /// <summary>
        /// The depth limit of 10 bounds recursion on long or cyclic inner-exception chains; past it
        /// no message is found.
        /// </summary>
        private static string? Find(Exception? ex, int depth)
        {
            if (ex is null || depth > 10)
            {
                return null;
            }

            // The outermost environment exception in the chain wins over any nested ones.
            if (ex is DbEnvironmentException dbe)
            {
                return dbe.UserMessage;
            }

            // A cloud placeholder the sync app has not downloaded throws a plain IOException,
            // so it is recognised directly.
            if (ex is IOException io && CloudStorageHelper.IsCloudUnavailable(io))
            {
                return $"{CloudFileUnavailableMessage}{Environment.NewLine}{io.Message}";
            }

            if (ex is AggregateException aggregate)
            {
                // Inner exceptions are searched in order and the first match is returned; the
                // aggregate's own InnerException is not followed separately.
                foreach (var inner in aggregate.InnerExceptions)
                {
                    var found = Find(inner, depth + 1);
                    if (found is not null)
                    {
                        return found;
                    }
                }

                return null;
            }

            return Find(ex.InnerException, depth + 1);
        }
    }
}
