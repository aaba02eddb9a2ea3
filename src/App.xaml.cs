using System.Windows;

namespace McSkin3D
{
    public partial class App : Application
    {
    }
}
