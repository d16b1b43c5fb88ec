// Stand-in for the XAML namespace of the Microsoft.Xaml.Behaviors.Wpf package: its types under xmlns "http://schemas.microsoft.com/xaml/behaviors".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
