// Stand-in for the Extended WPF Toolkit, which the NuGet registry here does not serve: maps its
// XAML namespace to the two controls that the window uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
