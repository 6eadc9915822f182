/*
 * Wraps operating-system and process queries, such as special folders, environment variables and
 * the OS code, behind an interface that UserPathsService reads instead of calling Environment
 * directly.
 */
using System;
using static BaseLibrary.SystemUtility;

namespace Brivirel.Models.Basic;

public interface IEnvironmentService
{
    Version AppVersion { get; }

    sbyte OS { get; }

    bool Is64BitOperatingSystem { get; }

    WindowsVersion WindowsVersion { get; }

    string OSVersionDescription { get; }

    bool IsSnap { get; }


    string GetFolderPath(Environment.SpecialFolder folder);

    string GetEnvironmentVariable(string name);

    string UserName { get; }

    string BaseDirectory { get; }
}
