/*
 * Contract for components that can be shown and hidden, implemented by MonoVisibilityStateScale.
 */
namespace Interfaces
{
    public interface IVisibilityState
    {
        void Show();
        void Hide();
    }
}
