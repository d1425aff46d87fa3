// Stand-in for the package Microsoft.Toolkit.Wpf.UI.XamlHost, which is not served here: the host of
// UWP XAML content in WPF (XAML Islands). There is no UWP XAML runtime behind this stand-in, so a
// host cannot be made, as on a Windows without XAML Islands.
using System;
using System.Windows;

namespace Microsoft.Toolkit.Wpf.UI.XamlHost
{
    public class WindowsXamlHost : FrameworkElement
    {
        public WindowsXamlHost()
        {
            throw new PlatformNotSupportedException("Windows XAML hosting (XAML Islands) is not available.");
        }
    }
}
