/*
 * Carries one detected disk change: full path, unnormalized text, UTC time.
 */
using System;

namespace Brivirel.Business.Files;

public sealed record ExternalInscriptionChange(string FilePath, string Text, DateTime WhenUtc, bool FromEditorWrite = false);
