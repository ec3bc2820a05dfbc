/*
 * Callback type that receives one ClickPickFrameRequest and returns nothing.
 */
namespace ObservatoryLib;

public delegate void MouseRequest(ClickPickFrameRequest request);
