/*
 * Defines the actions offered on a threat report risk: each supplies visibility, an icon, a title
 * string and a command, which none of these classes sets.
 */
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3.ThreatReport
{
	public abstract class RiskAction : NotifyPropertyChanged
	{
		public abstract bool IsVisible { get; }
		public abstract object Icon { get; }
		public abstract string Title { get; }
		/// <summary>
		/// Enablement never varies; availability is controlled only through IsVisible.
		/// </summary>
		public bool IsEnabled => true;
		public ICommand Command { get; set; }
	}

	class RiskCopyAction : RiskAction
	{
		public override bool IsVisible => true;
		public override object Icon => _Icon;
		public override string Title => "CopyFiles_LT";
		/// <summary>
		/// Created once per action and returned on every Icon read.
		/// </summary>
		object _Icon = new IconCopy();
	}

	class RiskRemoveAction : RiskAction
	{
		/// <summary>
		/// Evaluated on each read, so it follows AppUi's current same-session result.
		/// </summary>
		public override bool IsVisible => AppUi.Current.IsSameSession();
		public override object Icon => _Icon;
		public override string Title => "Remove_LT";
		object _Icon = new IconRemove();
	}

	class RiskInsightAction : RiskAction
	{
		public override bool IsVisible => true;
		public override object Icon => _Icon;
		public override string Title => "Insight_LT";
		object _Icon = new IconInsight();
	}
}
