/*
 * Platform window wrapper: maximize, minimize, restore, move, resize and retitle, with events for
 * moves and disposal. Placement calls take a wait flag defaulting to false, and AddSyncHost
 * attaches a GL control.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    public interface IObsWindow
    {
        event Action LocationChanged;
        
        event Action Disposing;

        void Maximize();

        void Minimize();

        void Restore();

        void SetLocation(int left, int top, bool wait = false);

        void SetLocationAndSize(Rectangle rectangle, bool wait = false);

        void SetSize(int width, int height, bool wait = false);

        void SetWindowTitle(string title);

        void Show2();

        void TryClose();

        Rectangle LocationAndSize();

        void AddSyncHost(IGLControl control);
    }
}
