using System;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// An action offered on items in the console: how it is started (its target), its image and
	/// window size, and whether it applies to the selected items.
	/// </summary>
	[Serializable]
	public abstract class ItemAction : Item, IItemAction
	{
		private ItemActionTarget m_targetType = ItemActionTarget.NewWindow;
		private string m_actionImageUrl = string.Empty;
		private WindowSizeEnum m_windowSize = WindowSizeEnum.Unspecified;
		private readonly GuidCollection m_appliesToClasses = new GuidCollection();

		public virtual ItemActionTarget TargetType
		{
			get { return m_targetType; }
			set { m_targetType = value; }
		}

		public virtual string ActionImageUrl
		{
			get { return m_actionImageUrl; }
			set { m_actionImageUrl = value ?? string.Empty; }
		}

		/// <summary>
		/// Data handed back with a callback action; none by default.
		/// </summary>
		public virtual string CallbackData
		{
			get { return string.Empty; }
		}

		public virtual bool Enabled
		{
			get { return true; }
		}

		public virtual WindowSizeEnum WindowSize
		{
			get { return m_windowSize; }
			set { m_windowSize = value; }
		}

		/// <summary>
		/// The item classes the action is offered on; empty for any.
		/// </summary>
		public virtual GuidCollection AppliesToClasses
		{
			get { return m_appliesToClasses; }
		}

		public abstract bool DoesItemActionApply(GuidCollection itemGuids);

		public abstract bool DoesItemActionApply(Guid itemGuid);

		public abstract string GetItemActionUrl(GuidCollection itemGuids);

		public abstract string GetItemActionUrl(Guid itemGuid);
	}
}
