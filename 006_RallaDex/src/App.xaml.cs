using System.Collections.Concurrent;
using System.Windows;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
