/*
 * Drives the window shown while an upgrade runs. Both the cancel command and the upgrade service's
 * UpgradeCompleted event close the view through RequestClose. IsCloseByUser tells OnClosing which
 * of the two caused the close, and only a user close interrupts the upgrade. OnClosing also
 * unsubscribes from the event, so the shared service no longer holds this object.
 */
using log4net;
using QTSAKlient2.Models;
using QTSAKlient2.Utils;
using QTSAKlient2.Views.Others;
using System.Reflection;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels.Others
{
	public class UpgradingBoxViewModel : BaseViewModel
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public QTSAKlient2.Utils.AppVersion.ChangedEventHandler RequestClose;

		#region Contructor

		public UpgradingBoxViewModel(UpgradingBoxView viewUpgradingBox)
		{
			RequestClose += viewUpgradingBox.Close;
			CommandCancelUpdate = new CommandGeneric(CancelUpdate);
			Manager.Instance.UpgradeService.UpgradeCompleted += OnUpgradeComplete;
			// True by default, so every close not caused by completion, including the cancel
			// command, counts as a user interrupt.
			IsCloseByUser = true;
		}

		#endregion

		#region Properties

		public bool IsCloseByUser { get; set; }

		public ICommand CommandCancelUpdate { get; set; }

		#endregion

		#region Commands

		public void CancelUpdate()
		{
			RequestClose();
		}

		public void OnClosing()
		{
			if (IsCloseByUser)
			{
				log.Debug("Closing (interrupt) upgrade by user.");
				Manager.Instance.UpgradeService.InterruptUpgrading();
			}
			else
				log.Debug("Closing UpgradingBox by UpgradeCompleted event.");
			RemoveAllEventSubscription();
		}

		#endregion

		#region OtherMethods

		private void OnUpgradeComplete()
		{
			// Set before RequestClose, so OnClosing sees the completion case if it runs during
			// this close.
			IsCloseByUser = false;
			RequestClose();
		}

		private void RemoveAllEventSubscription()
		{
			Manager.Instance.UpgradeService.UpgradeCompleted -= OnUpgradeComplete;
		}

		#endregion
	}
}
