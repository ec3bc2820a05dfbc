/*
 * Creates one renderer on the first request and hands that same instance to every later caller or
 * subscriber. The first CreateRenderer call picks the OpenGL renderer when the control reports a
 * modern version and software rendering is not forced, and the software one otherwise. That first
 * call also notifies subscribers, while later calls only rebind the new control. All access runs
 * under a static lock shared by every factory.
 */
using System;

namespace ObservatoryLib {
    public class RendererFactory : IRendererFactory {
        public RendererFactory() {

        }

        // this is locked during the setRenderer function.
        public void SubscribeForCreation(Action<IRenderer> setRenderer) {

            // Subscribers arriving after creation are called at once, since the event fires only
            // in the creating call.
            lock (_Baton) {
                if (_Renderer == null) {
                    RendererCreated += setRenderer;
                }
                else {
                    setRenderer.Invoke(_Renderer);
                }
            }
            
        }

        public IRenderer GetRenderer() {
            lock (_Baton) {
                if (_Renderer == null) {
                    throw new Exception("The renderer is not yet available.  It will become available after it is created on  on a UI thread.");
                }
                else {
                    return _Renderer;
                }
            }
        }

        private IRenderer _Renderer = null;
        private static object _Baton = new object();

        public event Action<IRenderer> RendererCreated;
        public IRenderer CreateRenderer(IGLControl control) {
            lock (_Baton) {
                if (_Renderer == null) {
                    control.MakeCurrent();
                    if (control.Version.IsModern && !CompatibilityConfig.Get().ForceSWRender()) {
                        
                        _Renderer = new Renderer(control);
                        
                    }
                    else {
                        _Renderer = new SoftwareRenderer(control);
                    }

                    if(RendererCreated != null) {
                        RendererCreated.Invoke(_Renderer);
                    }
                }
                else {
                    if(control != null) {
                        _Renderer.SetAndInitControl(control);
                    }
                    
                }
                return _Renderer;
            }
        }
    }
}
