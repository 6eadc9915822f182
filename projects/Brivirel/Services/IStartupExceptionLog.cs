/*
 * Declares writing an exception with a source label, which returns a string, plus two path
 * properties.
 */
using System;

namespace Brivirel.Services;

public interface IStartupExceptionLog
{
    string OutputFolder { get; }

    string LogFilePath { get; }

    string Write(Exception exception, string source);
}
