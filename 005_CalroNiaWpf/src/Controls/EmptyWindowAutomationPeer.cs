/*
 * Reports its owner to UI Automation as a Window with a fixed name and no children, so automation
 * clients see no elements inside it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace CalroNia.Wpf.Controls
{
	public class EmptyWindowAutomationPeer : FrameworkElementAutomationPeer
	{
		public EmptyWindowAutomationPeer(FrameworkElement owner)
			: base(owner)
		{
		}

		protected override string GetNameCore()
		{
			return nameof(EmptyWindowAutomationPeer);
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Window;
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			return new List<AutomationPeer>();
		}
	}
}
