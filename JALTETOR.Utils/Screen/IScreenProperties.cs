/*
 * Tells whether the screen counts as small and notifies bindings when that changes.
 */
using System.ComponentModel;

namespace JALTETOR.Utils.Screen
{
    public interface IScreenProperties : INotifyPropertyChanged
    {
        bool IsSmallScreenSize { get; }
    }
}
