using System;

namespace Brivirel.Models.Files {
    /// <summary>
    /// Represents an immutable and unique state of a <see cref="DataFileServiceTypeModel"/> instance.
    /// </summary>
    /// <param name="LastModification">Last date of modification.</param>
    /// <param name="Size">Size of the file.</param>
    public readonly record struct DataFileStamp(DateTime LastModification, long Size) {
    }
}
