using System;
using Pelrenia.Telchar;

namespace Pelrenia.SearchMatch
{
    /// <summary>Forwards Telchar messages as their text to a string progress sink.</summary>
    public sealed class TelcharMessageTextProgress : IProgress<TelcharMessage>
    {
        private readonly IProgress<string> inner;

        private TelcharMessageTextProgress(IProgress<string> inner)
        {
            this.inner = inner;
        }

        public void Report(TelcharMessage value)
        {
            // Only the message's ToString text reaches the sink, so any other message data is
            // lost.
            inner.Report(value.ToString());
        }

        /// <summary>Wraps the given sink; <c>null</c> when there is none.</summary>
        public static IProgress<TelcharMessage> For(IProgress<string> inner)
        {
            // Returning null instead of a wrapper keeps "no progress sink" as null for callers
            // that test for it.
            return inner != null ? new TelcharMessageTextProgress(inner) : null;
        }
    }
}
