/*
 * Callback taking the content start, the display size and the window location, each as a Vector2d.
 */
namespace ObservatoryLib;

public delegate void SetScrollWindow(Vector2d contentStart, Vector2d displaySize, Vector2d windowLocation);
