/*
 * Window shapes, BoxCar or Gauss, with BoxCar = 0 as the default.
 */
namespace ObservatoryLib;

public enum WindowType
{
    BoxCar,

    Gauss
}
