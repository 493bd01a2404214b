/*
 * Abstraction for minimizing the application window, bound to WindowController in MainInstaller.
 */
namespace Interfaces.Native
{
    public interface IWindowController
    {
        void Minimize();
    }
}
