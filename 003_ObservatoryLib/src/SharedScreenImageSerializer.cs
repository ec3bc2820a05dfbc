/*
 * Draws ScreenImageSerializer items grouped by texture, with one call per distinct texture over
 * the buffer indices of the items that use it. Afterwards it deletes textures that stopped being
 * drawn.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SharedScreenImageSerializer : SharedItemSerializer<ScreenImageSerializer>
    {
        private HashSet<ObsTextureId> _LastIds = new HashSet<ObsTextureId>();

        /// <summary>
        /// The strides 8, 8, 12, 4, 16 are four times the per-vertex float counts 2, 2, 3, 1, 4 of
        /// ScreenImageSerializer's five arrays.
        /// </summary>
        public SharedScreenImageSerializer(): base(new List<uint> { 0, 1, 2, 0, 2, 3 }, 4, 8, 8, 12, 4, 16)
        {
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            // Also reached from RenderAll with both locks already held; C# locks are reentrant, so
            // taking them again does not block.
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    var ids = new HashSet<ObsTextureId>();
                    foreach (var t in _Items.Select(i => i.Value.Texture).Distinct().ToList())
                    {
                        var indices = _Items.Where(i => i.Value.Texture == t).Select(i => GetIndexOfItem(i.Key)).ToList();
                        t.RenderScreen(_Vao, renderer, indices);
                        ids.Add(t.TextureId);
                    }
                    // Texture ids drawn last time but not this time are deleted, skipping nulls.
                    // Example: last {A, B} and now {B} deletes A, and {B} becomes the new last
                    // set.
                    foreach (var item in _LastIds.Except(ids).ToArray())
                    {
                        if (item != null)
                        {
                            renderer.DeleteTexture(item);
                        }
                    }
                    _LastIds = ids;
                }
            }
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    // Draws one item with its own texture at its buffer index; this path does not
                    // update _LastIds.
                    _Items[id].Texture.RenderAt(_Vao, renderer, GetIndexOfItem(id));
                }
            }
        }
    }
}
