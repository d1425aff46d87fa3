/*
 * Tells WPF to take the default styles of this assembly's controls (the DefaultStyleKey set in
 * their static constructors) from Themes/Generic.xaml in this assembly.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
