/*
 * Supplies renderers and can create one, optionally bound to a control. Creations are announced
 * through a callback subscription and an event.
 */
using System;

namespace ObservatoryLib;

public interface IRendererFactory
{
    void SubscribeForCreation(Action<IRenderer> setRenderer);

    IRenderer GetRenderer();

    IRenderer CreateRenderer(IGLControl control= null);

    event Action<IRenderer> RendererCreated;
}
