using System.Windows;

// WPF finds the controls' default styles (the code editor's) in this assembly's themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
