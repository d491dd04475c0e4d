using System.Windows;

namespace QuaroTia.Installer;

public partial class App : Application;
