/*
 * Code-behind for the app's Shell, building its XAML-declared layout on construction.
 */
namespace Zentatec
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
