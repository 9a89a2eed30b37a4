using System.Windows;

namespace CYLARA
{
    public partial class App : Application
    {
    }
}
