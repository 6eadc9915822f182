using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Avalonia.Platform.Storage;

namespace ElmeVex {
    /// <summary>
    /// Chooses a sensible start folder and retries with the managed .NET picker
    /// if the native OS picker throws a COMException against an initial folder
    /// it has never enumerated.
    ///
    /// Dependencies are injected as function delegates (testability seams) so
    /// the pure decision logic can be unit tested without a live filesystem.
    /// </summary>
    public sealed class FilePickerFallback {
        private readonly Func<string, bool> directoryExists;
        private readonly Func<string> userDocumentsFolder;

        /// <param name="directoryExists">
        /// Tests whether a directory currently exists. Defaults to
        /// System.IO.Directory.Exists.
        /// </param>
        /// <param name="userDocumentsFolder">
        /// Resolves the per-user Documents folder. Defaults to
        /// Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).
        /// </param>
        public FilePickerFallback(
            Func<string, bool> directoryExists = null,
            Func<string> userDocumentsFolder = null) {
            // Omitted delegates fall back to the live filesystem and the real Documents folder.
            // Tests can pass stubs instead.
            this.directoryExists = directoryExists ?? Directory.Exists;
            this.userDocumentsFolder = userDocumentsFolder
                ?? (() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        /// <summary>
        /// Resolves the start folder path to hand to the picker.
        ///
        /// The requested folder is only honoured when it already exists. When
        /// it does not exist the picker falls back to the per-user Documents
        /// folder, and finally to the picker's default (null) so no folder is
        /// forced.
        /// </summary>
        public string ResolveStartFolder(string initialFolder) {
            // The blank check runs first, so directoryExists never sees null, empty or whitespace
            // paths. For example, "  " goes straight to the Documents fallback.
            if (!string.IsNullOrWhiteSpace(initialFolder)
                && directoryExists(initialFolder)) {
                return initialFolder;
            }

            // GetFolderPath returns an empty string when the folder is not available, so the same
            // blank check applies here.
            string documents = userDocumentsFolder();
            if (!string.IsNullOrWhiteSpace(documents) && directoryExists(documents)) {
                return documents;
            }

            // Null suggests no folder, which leaves the picker on its own default.
            return null;
        }

        /// <summary>
        /// Convenience wrapper that pairs <see cref="ResolveStartFolder"/> with
        /// Avalonia's storage provider to produce the IStorageFolder the
        /// FilePickerOpenOptions.SuggestedStartLocation property expects.
        /// Returns null when no valid local folder could be resolved.
        /// </summary>
        public async Task<IStorageFolder> ResolveStartLocationAsync(
            IStorageProvider storage,
            string initialFolder) {
            string path = ResolveStartFolder(initialFolder);
            // This skips the provider call when nothing resolved. TryGetFolderFromPathAsync may
            // still return null, so callers handle null either way.
            if (path == null) {
                return null;
            }

            return await storage.TryGetFolderFromPathAsync(path);
        }

        /// <summary>
        /// Tries the native OS folder/file dialog first, automatically falling
        /// back to the managed .NET picker if the native one throws a
        /// COMException.
        /// </summary>
        /// <param name="nativePicker">
        /// Delegate that runs the native OS picker (e.g. IStorageProvider dialog).
        /// </param>
        /// <param name="managedPicker">
        /// Delegate that runs the cross-platform managed picker using the same
        /// start-folder options.
        /// </param>
        public async Task<string[]> OpenAsync(
            Func<Task<string[]>> nativePicker,
            Func<Task<string[]>> managedPicker) {
            try {
                // The await sits inside the try so a COMException raised by the returned task is
                // caught here. Other exceptions, and any failure from managedPicker, propagate.
                return await nativePicker();
            } catch (COMException) {
                // The native picker failed; retry with the managed picker.
                return await managedPicker();
            }
        }
    }
}
