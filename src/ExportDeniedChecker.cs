using PELTELOR.ElreVia.Core;
namespace PELTELOR.ElreVia.DocExport
{
	/// <summary>
	/// Monitors the number of consecutive export denials based on <see cref="DenialCounter"/>.
	/// Asks the user if the export is to be discontinued.
	/// </summary>
	internal class ExportDeniedChecker
	{
		private bool _bAlreadyAsked = false;
		private bool _bAbortConfirmed = false;

		internal bool IsExportDenied {
			get{ return DenialCounter > 0; }
		}

		/// <summary>
		/// Returns true if the user has already confirmed the abort. Throws
		/// CancelledByUserException when the user answers No, which is also the default answer.
		/// </summary>
		internal bool AskToAbort() {
			// after a certain number of cycles the question is to pop up again.
			if (this._bAlreadyAsked && DenialCounter % 15 == 0) {
				this._bAlreadyAsked = false;
			}

			// Prompts only once per window. Counters 0, 15, 30 and so on reopen the window, so
			// with counts 1 to 20 the user is asked at 1 and again at 15.
			if (this._bAlreadyAsked == false) {
				this._bAlreadyAsked = true;
				if (APEnvironment.MessageService.Prompt(
				Resources.DocExportAccessDenied,
				PromptChoice.YesNo,
				PromptResult.No,
				"ExportLibDoc_AccessDenied") == PromptResult.No) {
					// Set before throwing, so later calls within the same window return true
					// without prompting.
					AbortConfirmedByUser = true;
					throw new CancelledByUserException();
				}
			}
			return AbortConfirmedByUser;
		}

		internal bool AbortConfirmedByUser {
			get { return this._bAbortConfirmed; }
			private set { this._bAbortConfirmed = value; }
		}

		internal long DenialCounter { get; set; }
	}
}
