/*
 * Lets XAML create an ISiIcon from an ISiIconKind, given either as the constructor argument or
 * through Kind, and passes both to the icon pack's shared helper to build the icon.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Windows.Markup;

namespace iSiMAN5.App.Controls.Icons
{
	[MarkupExtensionReturnType(typeof(ISiIcon))]
	public class ISiIconsExtension : BasePackIconExtension
	{
		public ISiIconsExtension()
		{
		}

		public ISiIconsExtension(ISiIconKind kind)
		{
			this.Kind = kind;
		}

		[ConstructorArgument("kind")]
		public ISiIconKind Kind { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
		    return PackIconExtensionHelper.GetPackIcon<ISiIcon, ISiIconKind>(this, this.Kind);
		}
	}
}
