/*
 * Captures the rendered frame either to a file or into a Bitmap callback, with an option to wait.
 * Capture can be switched on or off with EnableDisable.
 */
using ObservatoryLib.Drawing;

using System;

namespace ObservatoryLib;

public interface IScreenShotSaver
{
    void SaveScreenShot(string filename, bool wait);

    void ObtainScreenShot(bool wait, Action<Bitmap> callback);

    void EnableDisable(bool enable);

    void FrameIsNowReadable();
}
