/*
 * Forwards both ICloudFolderService calls unchanged to static helpers: detection of online-only
 * content goes to CloudStorageHelper, and pinning with the wait for hydration goes to
 * CloudFolderPinService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.Basic;

namespace Brivirel.Business.Main;

/// <summary>The platform cloud-placeholder implementation of <see cref="ICloudFolderService"/>,
/// wrapping the cloud storage helpers.</summary>
public sealed class CloudFolderService : ICloudFolderService
{
	public bool HasOnlineOnlyContent(string folder) => CloudStorageHelper.HasOnlineOnlyContent(folder);

	/// <summary>
	/// Null progress and timeout are passed on as given, so any defaults for them come from
	/// CloudFolderPinService.
	/// </summary>
	public Task PinAndWaitForHydrationAsync(string folderPath, IProgress<CloudSyncProgress>? progress = null, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
		=> CloudFolderPinService.PinAndWaitForHydrationAsync(folderPath, progress, timeout, cancellationToken);
}
