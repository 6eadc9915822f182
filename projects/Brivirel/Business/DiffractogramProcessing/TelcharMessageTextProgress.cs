/*
 * Adapts a string progress sink so it can receive TelcharMessage reports, forwarding each
 * message's ToString text.
 */
using System;
using Pelrenia.Telchar;

namespace Brivirel.Business.DiffractogramProcessing;

internal sealed class TelcharMessageTextProgress : IProgress<TelcharMessage>
{
    private readonly IProgress<string> inner;

    private TelcharMessageTextProgress(IProgress<string> inner) => this.inner = inner;

    public void Report(TelcharMessage value) => inner.Report(value.ToString());

    /// <summary>
    /// A null sink yields null rather than a wrapper, and the private constructor makes this method
    /// the only way to build one.
    /// </summary>
    public static IProgress<TelcharMessage>? For(IProgress<string>? inner)
        => inner is null ? null : new TelcharMessageTextProgress(inner);
}
