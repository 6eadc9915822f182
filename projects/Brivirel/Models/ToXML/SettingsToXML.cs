/*
 * Holds application-wide settings as reactive properties generated from the private fields. They
 * cover appearance, the update mode, the Telchar options, telemetry and preview behaviour.
 * AfterReadXML resets the two transparency values to fixed values.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;

namespace Brivirel.Models.ToXML
{
	public partial class SettingsToXML : ToXMLBase
	{
		[Reactive]
		private bool isTransparent = true;

		[Reactive]
		private int themeIndex;

		[Reactive]
		private bool isAllTransparent;

		[Reactive]
		private double transparencyLevel = 75;

		/// <summary>
		/// The string and byte array fields have no initializer, so they stay null until something
		/// sets them.
		/// </summary>
		[Reactive]
		private string paneMenuModel;

		[Reactive]
		private bool isCustomAccent;

		[Reactive]
		private byte[] customAccent;

		[Reactive]
		private bool isTitlePage;

		[Reactive]
		private string lastFolderOpened;

		[Reactive]
		private int appUpdateModeIndex;

		[Reactive]
		private bool reduceMotion;

		[Reactive]
		private bool isTelcharAllowEditModel = true;

		[Reactive]
		private bool isTelcharProcessPreferredOrientation = true;

		[Reactive]
		private bool isTelcharRunFinalMarathon = true;

		[Reactive]
		private bool isTelcharEnforcePhysicalDisplacement = true;

		[Reactive]
		private bool isTelcharConvertUisoToUanis = true;

		[Reactive]
		private bool telemetryEnabled = true;

		[Reactive]
		private bool codDownloadOffered;

		[Reactive]
		private bool previewUseInModel = true;

		[Reactive]
		private bool previewAddPhaseToModel = true;

		[Reactive]
		private bool previewApplyToModel = true;

		[Reactive]
		private bool followAssistant;

		public SettingsToXML() : base(null!)
		{
		}

		/// <summary>
		/// Assigning through the generated properties replaces any values already loaded. After
		/// this runs, IsAllTransparent is always false and TransparencyLevel is always 75.
		/// </summary>
		protected override void AfterReadXML()
		{
			IsAllTransparent = false;
			TransparencyLevel = 75;
		}
	}
}
