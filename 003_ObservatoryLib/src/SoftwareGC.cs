/*
 * Keeps in memory the buffers, vertex-array bindings and images that a GPU context would hold,
 * keyed by ids from three separate generators. Gen methods hand out ids, Bind methods store or
 * replace data under an id, and Get methods index the dictionaries directly, so reading an unbound
 * id throws KeyNotFoundException. Delete methods hand the id back to its generator and drop its
 * data.
 */
using ObservatoryLib.Drawing;
using System.Collections.Generic;

namespace ObservatoryLib
{
	public class SoftwareGC
	{
		IdGenerator _BufferIds = new IdGenerator(0);
		IdGenerator _VaoIds = new IdGenerator(0);
		IdGenerator _TextureIds = new IdGenerator(0);

		/// <summary>
		/// Element and array data share the buffer id space, so one id can hold both kinds, and
		/// DeleteBuffer removes both.
		/// </summary>
		Dictionary<ObsBufferId, uint[]> _ElementsById = new Dictionary<ObsBufferId, uint[]>();
		Dictionary<ObsBufferId, float[]> _ArraysById = new Dictionary<ObsBufferId, float[]>();
		Dictionary<int, VaoBinding> _VaosById = new Dictionary<int, VaoBinding>();
		Dictionary<ObsTextureId, Bitmap> _BitmapsById = new Dictionary<ObsTextureId, Bitmap>();
		Dictionary<ObsTextureId, FloatImageSpec> _FloatImagesById = new Dictionary<ObsTextureId, FloatImageSpec>();

		public uint[] GetElements(ObsBufferId bufferId)
		{
			return _ElementsById[bufferId];
		}

		public float[] GetArrays(ObsBufferId bufferId)
		{
			return _ArraysById[bufferId];
		}

		public VaoBinding GetVaoBinding(int vaoId)
		{
			return _VaosById[vaoId];
		}

		public Bitmap GetBitmap(ObsTextureId textureId)
		{
			return _BitmapsById[textureId];
		}

		public FloatImageSpec GetFloatImage(ObsTextureId textureId)
		{
			return _FloatImagesById[textureId];
		}

		#region buffers

		public ObsBufferId GenBuffer()
		{
			return new ObsBufferId((uint)_BufferIds.Next());
		}

		public void BindBufferElements(ObsBufferId id, uint[] elements)
		{
			// Binding an id again replaces its data instead of throwing on a duplicate key.
			if(_ElementsById.ContainsKey(id)) _ElementsById[id] = elements;
			else _ElementsById.Add(id, elements);
		}

		public void BindBufferArray(ObsBufferId id, float[] values)
		{
			if(_ArraysById.ContainsKey(id)) _ArraysById[id] = values;
			else _ArraysById.Add(id, values);
		}

		public void DeleteBuffer(ObsBufferId id)
		{
			// Hands the id back to its generator, then drops both kinds of data stored under it.
			_BufferIds.UnUse((int)id.Value);
			_ElementsById.Remove(id);
			_ArraysById.Remove(id);
		}

		#endregion

		#region VAOs

		public int GenVertexArray()
		{
			return _VaoIds.Next();
		}

		public void BindVertexArray(int id, VaoType type, List<ObsBufferId> bufferIds, ObsBufferId elementId)
		{
			// The buffer list is stored as given, not copied.
			var binding = new VaoBinding(type, bufferIds, elementId);

			if(_VaosById.ContainsKey(id)) _VaosById[id] = binding;
			else _VaosById.Add(id, binding);
		}

		public void DeleteVertexArray(int id)
		{
			_VaoIds.UnUse(id);
			_VaosById.Remove(id);
		}

		#endregion

		#region Textures

		public ObsTextureId GenTexture()
		{
			return new ObsTextureId((uint)_TextureIds.Next());
		}

		public void BindImage(ObsTextureId id, Bitmap image)
		{
			if(_BitmapsById.ContainsKey(id)) _BitmapsById[id] = image;
			else _BitmapsById.Add(id, image);
		}

		/// <summary>
		/// Values and stride are packed into one FloatImageSpec that is stored under the id.
		/// </summary>
		public void BindFloatImage(ObsTextureId id, float[] values, int stride)
		{
			var spec = new FloatImageSpec(values, stride);

			if(_FloatImagesById.ContainsKey(id)) _FloatImagesById[id] = spec;
			else _FloatImagesById.Add(id, spec);
		}

		public void DeleteTexture(ObsTextureId id)
		{
			_TextureIds.UnUse((int) id.Value);
			_BitmapsById.Remove(id);
			_FloatImagesById.Remove(id);
		}

		#endregion

		#region other

		public void FreeGpuResources(bool deleteAll = false)
		{
			// Without deleteAll nothing is released; with it, all three generators and all five
			// stores are reset together, so earlier ids no longer map to any data.
			if(!deleteAll) return;

			_BufferIds.Clear();
			_VaoIds.Clear();
			_TextureIds.Clear();

			_ElementsById.Clear();
			_ArraysById.Clear();
			_VaosById.Clear();
			_BitmapsById.Clear();
			_FloatImagesById.Clear();
		}

		#endregion
	}
}
