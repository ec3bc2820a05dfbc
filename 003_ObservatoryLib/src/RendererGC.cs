/*
 * Tracks the GPU buffers, vertex arrays and textures made for one renderer. Each is created at
 * once through IGL, but its release is put off until later. Each Gen method calls the GL and
 * records the id in an Existing list, while each Delete method only queues the id.
 * FreeGpuResources later releases the queued ids, or all tracked ids on request, in one batched GL
 * delete per kind. Every method holds the lock object given to the constructor, so code locking
 * the same object never runs alongside these list and GL operations.
 */
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib;

public class RendererGC
{
    /// <summary>
    /// Ids waiting for release; the GL buffers behind them stay live until the next
    /// FreeGpuResources pass.
    /// </summary>
    private List<ObsBufferId> _ToDeleteBuffers = [];
    /// <summary>
    /// Ids handed out by GenBuffer and not yet released; FreeGpuResources(true) uses this list to
    /// free all of them.
    /// </summary>
    private List<ObsBufferId> _ExistingBuffers = [];
    private List<ObsTextureId> _ToDeleteTextures = [];
    private List<ObsTextureId> _ExistingTextures = [];
    private List<int> _ToDeleteVertexArrays = [];
    private List<int> _ExistingVertexArrays = [];
    private int _ID;
    private IGL _GL;
    /// <summary>
    /// Locked by every public method, so other code that locks the same object is kept out while
    /// the lists or the GL are in use.
    /// </summary>
    private object _OpenGLLock;
    private ObsLogger _Logger = new();

    public RendererGC(int id, IGL gl, object baton)
    {
        _ID = id;
        _GL = gl;
        _OpenGLLock = baton;
        _Logger.Subscribe(ObsLogger.RenderLogger);
    }

    public ObsBufferId GenBuffer()
    {
        lock (_OpenGLLock)
        {
            var id = _GL.GenBuffer();
            _ExistingBuffers.Add(id);
            _Logger.Debug("Generated buffer: R" + _ID + ",B:" + id);
            return id;
        }
    }

    /// <summary>
    /// Only queues the id, and the same id may be queued more than once because FreeGpuResources
    /// merges duplicates into a single GL delete.
    /// </summary>
    public void DeleteBuffer(ObsBufferId id)
    {
        lock (_OpenGLLock)
        {
            {_Logger.Debug("Deleting buffer: R" + _ID + ",B:" + id);}
            _ToDeleteBuffers.Add(id);
        }
    }

    public int GenVertexArray()
    {
        lock (_OpenGLLock)
        {
            var id = _GL.GenVertexArray();
            _ExistingVertexArrays.Add(id);
            _Logger.Debug("Generated VAO: R" + _ID + ",A:" + id);
            return id;
        }
    }

    public void DeleteVertexArray(int id)
    {
        lock (_OpenGLLock)
        {
            _ToDeleteVertexArrays.Add(id);
            _Logger.Debug("Deleting VAO: R" + _ID + ",A:" + id);
        }
    }
    public ObsTextureId GenTexture()
    {
        lock (_OpenGLLock)
        {
            var id = _GL.GenTexture();
            _ExistingTextures.Add(id);
            _Logger.Debug("Generated Texture: R" + _ID + ",T:" + id);
            return id;
        }
    }
    public void DeleteTexture(ObsTextureId id)
    {
        lock (_OpenGLLock)
        {
            _ToDeleteTextures.Add(id);
            _Logger.Debug("Deleting Texture: R" + _ID + ",T:" + id);
        }
    }
    /// <summary>
    /// With deleteAll false only queued ids are released; with true, queued and existing ids are
    /// merged. For example, a buffer queue [3,3] and existing [3,5] give the set {3,5} and one
    /// DeleteBuffers(2, ...) call. Queued ids that were never recorded as existing are deleted too,
    /// and List.Remove leaves the existing list unchanged for them.
    /// </summary>
    public void FreeGpuResources(bool deleteAll = false)
    {
        lock (_OpenGLLock)
        {
            var buffers = _ToDeleteBuffers.ToHashSet();
            if (deleteAll)
                buffers = buffers.Concat(_ExistingBuffers).ToHashSet();
            // The GL delete is skipped when nothing is pending, so no zero-length call is made.
            if (buffers.Count > 0)
                _GL.DeleteBuffers(buffers.Count, buffers.ToArray());

            // RemoveAll drops every match, so an id queued twice leaves no copy behind for the
            // next pass.
            foreach (var id in buffers)
            {
                _ToDeleteBuffers.RemoveAll(x => EqualityComparer<ObsBufferId>.Default.Equals(x, id));
                _ExistingBuffers.Remove(id);
            }

            var vao = _ToDeleteVertexArrays.ToHashSet();
            if (deleteAll)
                vao = vao.Concat(_ExistingVertexArrays).ToHashSet();
            if (vao.Count > 0)
                _GL.DeleteVertexArrays(vao.Count, vao.ToArray());

            foreach (var id in vao)
            {
                _ToDeleteVertexArrays.RemoveAll(x => x == id);
                _ExistingVertexArrays.Remove(id);
            }
            var textures = _ToDeleteTextures.ToHashSet();
            if (deleteAll)
                textures = textures.Concat(_ExistingTextures).ToHashSet();
            if (textures.Count > 0)
                _GL.DeleteTextures(textures.Count, textures.ToArray());

            foreach (var id in textures)
            {
                _ToDeleteTextures.RemoveAll(x => EqualityComparer<ObsTextureId>.Default.Equals(x, id));
                _ExistingTextures.Remove(id);
            }
        }
    }
}
