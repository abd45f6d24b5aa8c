/*
 * Holds the upgrade entries handed in by the caller for a view to bind to; the same collection
 * instance is kept.
 */
using QTSAKlient2.Models;
using System.Collections.ObjectModel;

namespace QTSAKlient2.ViewModels.Others
{
	public class UpgradeInfoViewModel : BaseViewModel
	{
		public UpgradeInfoViewModel(ObservableCollection<UpgradeEntry> upgradeInfo)
		{
			UpgradeInfo = upgradeInfo;
		}

		#region Properties

		public ObservableCollection<UpgradeEntry> UpgradeInfo { get; set; }

		#endregion
	}
}
