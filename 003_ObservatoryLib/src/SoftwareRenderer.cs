/*
 * Implements the renderer by drawing in immediate mode through an IGLImmediate channel, with a
 * SoftwareGC holding the vertex arrays, element lists and images that the buffering methods store.
 * RenderVao dispatches on the VAO format to the world, screen, image or character path. Each path
 * reads the arrays back, loads world or identity matrices, and emits one vertex per active element
 * between Begin and End. UpdateCameraState and UpdateConversionParameters must run before world
 * geometry is drawn, because the world matrices come from the camera and each vertex is scaled by
 * the conversion factors. ResetForNewFrame switches click-picking on or off; while it is on, flat
 * pick colours take the place of display colours and textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	public class SoftwareRenderer : IRenderer
	{
		#region Fields

		public void Finish(){}
		/// <summary>
		/// Static, so every instance shares it through GlobalLock; it guards construction,
		/// buffering and pixel reads.
		/// </summary>
		static object _OpenGLLock = new object();
		public static Color BackgroundColor = Colors.White;
		IGLControl _Control;
		IGLImmediate _GL;

		bool _ClickPicking = false;
		ColorMap _ColorMap = null;
		/// <summary>
		/// Range last given to BufferColorMap, used by GetColor; NaN makes the first BufferColorMap
		/// comparison always differ.
		/// </summary>
		float _ColorMinB = float.NaN; //for defered buffering
		float _ColorMaxB = float.NaN;
		public ObsTextureId ColorMapTextureId { get; private set; }

		/// <summary>
		/// Every float-image texture id is registered here with a null bitmap, and each entry is
		/// reset to null whenever the colour map or its range changes.
		/// </summary>
		Dictionary<ObsTextureId, Bitmap> _FloatImages = new Dictionary<ObsTextureId, Bitmap>();
		

		bool _BlendFunctionsSent = false;

		CameraState _Camera = null;
		ConversionParameters _Conversion;
		CharBitmapSource CharSource = new CharBitmapSource();

		/// <summary>
		/// Filled by BufferVao; RenderVao looks up prim VAOs here, so a prim VAO must be buffered
		/// before it is rendered or the lookup throws.
		/// </summary>
		public Dictionary<Vao, int> VaoElementLengths = new Dictionary<Vao, int>();
		/// <summary>
		/// Starts at -1, which SanitizePointSize can never return (its minimum is 2), so the first
		/// sized draw always sends the size.
		/// </summary>
		float _LastPointSize = -1;
		float _LastLineWidth = -1;
		/// <summary>
		/// Set false after the character atlas is uploaded on the first non-picking character draw.
		/// </summary>
		bool _NeverBufferedChars = true;

		/// <summary>
		/// Factor and offset per axis from UpdateConversionParameters; GlVertex3 maps each world
		/// coordinate c to c*f+o.
		/// </summary>
		float xf, xo, yf, yo, zf, zo;

		#endregion

		#region SubPlots

		public void SetActiveSubPlot(Name name, Color? clear = null) { }

		#endregion

		#region Buffering

		public object GlobalLock { get { return _OpenGLLock; } }
		public IGLControl Control { get { return _Control; } }

		/// <summary>
		/// Number of array buffers CreateVao allocates for each type; the render paths index these
		/// buffers by position, such as array 7 for character scissor boxes. Types not listed
		/// throw.
		/// </summary>
		static int NumVertexAttributes(VaoType type)
		{
			switch(type)
			{
				case VaoType.Char: return 8;
				case VaoType.MultiSampler: return 1;
				case VaoType.ScreenImage: return 5;
				case VaoType.ScreenPrim: return 7;
				case VaoType.WorldImage: return 5;
				case VaoType.WorldPrim: return 7;
				case VaoType.WorldValueImage: return 5;
				default: throw new Exception("impossible SW render NVA " + type);
			}
		}

		/// <summary>
		/// Allocates a VAO id, one array buffer per attribute plus one element buffer, and
		/// registers the binding; for example, WorldPrim gets 7 array buffers and 1 element buffer.
		/// </summary>
		public Vao CreateVao(VaoType type)
		{
			int nv = _MyGC.GenVertexArray();
			int nva = NumVertexAttributes(type);

			var bufs = new List<ObsBufferId>();
			for(int i = 0; i < nva; i++) bufs.Add(_MyGC.GenBuffer());
			
			var elBuf = _MyGC.GenBuffer();

			_MyGC.BindVertexArray(nv, type, bufs, elBuf);

			return new Vao(type, nv, elBuf, bufs.ToArray());
		}

		SoftwareGC _MyGC = new SoftwareGC();

		void BufferArray(Vao vao, int index, float[] data)
		{
			// A null entry leaves that attribute's previously buffered data in place.
			if(data == null) return;

			// ToArray stores a copy, so later changes to the caller's array do not reach the
			// stored data.
			_MyGC.BindBufferArray(vao.ArrayBuffers[index], data.ToArray());
		}

		void BufferElements(Vao vao, uint[] elements)
		{
			_MyGC.BindBufferElements(vao.ElementBuffer, elements);
		}

		#endregion

		#region Rendering
		public SoftwareRenderer(IGLControl control)
		{
			lock(GlobalLock)
			{
				var gc = control.GLChannel;
				// Only an immediate-mode channel is accepted; otherwise construction throws before
				// any state is set.
				if(!(gc is IGLImmediate)) throw new NotSupportedException("There appears to be no supported GL channel of any kind on this platform.");
				_GL = gc as IGLImmediate;

				SetAndInitControl(control);
			}
		}

		/// <summary>
		/// Makes the control current and sets the default state of depth test, point size 5, line
		/// width 2 and blending; it takes no lock itself.
		/// </summary>
		public void SetAndInitControl(IGLControl control)
		{
			_Control = control;
			_Control.MakeCurrent();
			_GL.ClearColor(BackgroundColor);

			_GL.Enable(EnableEnum.DepthTest);
			
			// These defaults are not recorded in the last-size fields, which stay -1, so the first
			// sized draw sends its size again.
			_GL.PointSize(5);
			_GL.LineWidth(2);
			EnableTransparency();

		}

		public void ResetForNewFrame(bool clickPick)
		{
			PrintErrorIfAny("resetframe before");
			
			if(!_Control.IsCurrent) _Control.MakeCurrent();

			// While picking, clearing to the miss colour makes empty pixels read back as a miss;
			// otherwise the background colour is used with zero alpha.
			var prepColor = clickPick ? PickId.Miss.Color : Color.FromArgb(0, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
			_GL.ClearColor(prepColor);
			_GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth);

			if (clickPick)
			{
				PrintErrorIfAny("resetframe b");
				// Smoothing blends point edges, which would change the exact colours ReadPixel
				// maps to ids, so it is only turned on for display frames.
				_GL.Disable(EnableEnum.PointSmooth);
				PrintErrorIfAny("resetframe c");
			}
			else
			{
				PrintErrorIfAny("resetframe e");
				_GL.Enable(EnableEnum.PointSmooth);
				PrintErrorIfAny("resetframe f");
			}

			_ClickPicking = clickPick;
			PrintErrorIfAny("resetframe");
		}

		private void PrintErrorIfAny(string s)
		{
		}

		public void BufferColorMap(ColorMap map, Interval minMax)
		{
			double min = minMax.Min;
			double max = minMax.Max;

			// The map is compared by reference and the range after casting to float; for example,
			// a first call always passes this test because NaN never equals a number.
			if(!ReferenceEquals(_ColorMap, map)
				|| _ColorMinB != (float)min
				|| _ColorMaxB != (float)max)
			{
				// The keys are copied to a list first, so the entries can be assigned while
				// looping.
				var floatImages = _FloatImages.Keys.ToList();
				foreach(var k in floatImages)
				{
					_FloatImages[k] = null;
				}
			}

			_ColorMap = map;
			_ColorMinB = (float)min;
			_ColorMaxB = (float)max;

		}

		public void SwapBuffers()
		{
			PrintErrorIfAny("swap buffers start");
			_Control.SwapBuffers();
			PrintErrorIfAny("swap buffers");
		}

		public void ToggleDepthTest(bool enable)
		{
			PrintErrorIfAny("toggle depth BEFORE");
			if (enable) _GL.Enable(EnableEnum.DepthTest);
			else _GL.Disable(EnableEnum.DepthTest);
			PrintErrorIfAny("toggle depth");
		}

		/// <summary>
		/// Entry i of data goes to attribute buffer i, so data must not have more entries than the
		/// VAO has buffers. The element count is recorded for RenderVao.
		/// </summary>
		public void BufferVao(Vao vao, float[][] data, uint[] elements)
		{
			lock(GlobalLock)
			{
				for(int i = 0; i < data.Length; i++)
				{
					BufferArray(vao, i, data[i]);
				}
				BufferElements(vao, elements);
				VaoElementLengths[vao] = elements.Length;
			}
		}

		public void RenderVao(Vao vao, GlConditions conditions, VaoRenderInstructions instructions)
		{
			// Empty instructions draw nothing.
			if(instructions.IsEmpty()) return;

			// World prims take their depth-test flag from the conditions, while screen prims
			// always draw without it. Image and character VAOs use the first texture in the
			// conditions. Any other format, such as MultiSampler or WorldValueImage, is only
			// logged.
			if(vao.Format == VaoType.WorldPrim) RenderWorld(vao.VaoId, vao.ElementBuffer, VaoElementLengths[vao], instructions.Prim, conditions.Flags[EnableEnum.DepthTest]);
			else if(vao.Format == VaoType.ScreenPrim) RenderScreen(vao.VaoId, vao.ElementBuffer, VaoElementLengths[vao], instructions.Prim);
			else if(vao.Format == VaoType.ScreenImage || vao.Format == VaoType.WorldImage)
			{
				bool isScreen = vao.Format == VaoType.ScreenImage;
				RenderImage(conditions.Textures[0], vao.VaoId, isScreen, instructions.Slots);
			}
			else if(vao.Format == VaoType.Char)
			{
				RenderAllChars(conditions.Textures[0], vao.VaoId, vao.ElementBuffer);
			}
			else OConsole.WriteLine("DONT KNOW HOW TO RENDER VAO TYPE: " + vao.Format);
		}

		/// <summary>
		/// The array layout follows from use: 0 holds pixel xy positions, 1 rgba colours, 2 rgb
		/// pick colours, 3 sizes, 4 active flags, and 6 a point that is compared with the first
		/// point of array 0. The length argument is not read.
		/// </summary>
		private void RenderScreen(int vaoId, ObsBufferId elementId, int length, PrimType prim)
        {
			SetCameraForScreen();
			var vaoBinding = _MyGC.GetVaoBinding(vaoId);
			var elements = _MyGC.GetElements(elementId);
			var arrays = vaoBinding.BufferIds.Select(i => _MyGC.GetArrays(i)).ToList();

			if(arrays == null || arrays[0] == null)
            {
				OConsole.WriteLine("sdflkvjnsdflvkjnsfv");
            }

			// With no positions nothing is drawn, though the screen matrices are already loaded.
			if(arrays[0].Length == 0) return;

			PrintErrorIfAny("rscr before");

			// With depth testing off, screen geometry cannot be hidden by world depth values.
			_GL.Disable(EnableEnum.DepthTest);
			
			_GL.Enable(EnableEnum.Blend);

			PrintErrorIfAny("rscr");

			if(prim == PrimType.Points)
			{
				// The first vertex's size sets the point size for the whole batch; for example,
				// 5.7 becomes 5. The size is sent only when it changes.
				var ps =  SanitizePointSize(arrays[3][0]);
				if(ps != _LastPointSize)
				{
					_GL.PointSize(ps);
					_LastPointSize = ps;
				}
			}
			// If array 6's first point differs from array 0's, the batch is drawn as lines whose
			// width is twice the absolute size, clamped; for example, size 3 gives width 6 and
			// size 5 gives 10, clamped to 8.
			if(arrays[6][0] != arrays[0][0] || arrays[6][1] != arrays[0][1]) // decouople
			{
				prim = PrimType.Lines;
				var ps = SanitizePointSize((float)(2.0 * Math.Abs(arrays[3][0])));
				if(ps != _LastLineWidth)
				{
					_GL.LineWidth(ps);
					_LastLineWidth = ps;
				}
			}

			_GL.Begin(prim);

			// n counts vertices, so elements at or past n and vertices whose active value is 0 are
			// skipped rather than indexed.
			var n = arrays[0].Length/2;
			foreach(var w in elements)
			{
				var i = (int)w;
				if (i >= n || arrays[4][i] == 0) continue;	// not active
			
				// Picking uses the opaque rgb pick colour, so ReadPixel can map the pixel back to
				// an id.
				if (_ClickPicking) GLColor3(arrays[2], i);
				else GLColor4(arrays[1], i);

				GlVertex2(arrays[0], i);
			}

			_GL.End();
		}

		/// <summary>
		/// Works like RenderScreen with xyz positions and world matrices, and uses depth testing
		/// only when the caller asks for it.
		/// </summary>
		private void RenderWorld(int vaoId, ObsBufferId elementId, int length, PrimType prim, bool depthTest)
		{
			SetCameraForWorld();
			var vaoBinding = _MyGC.GetVaoBinding(vaoId);
			var elements = _MyGC.GetElements(elementId);
			var arrays = vaoBinding.BufferIds.Select(i => _MyGC.GetArrays(i)).ToList();

			if(arrays[0].Length == 0) return;

			PrintErrorIfAny("rworld before");

			// World geometry is depth-tested as its conditions say (an ordered layer's is not),
			// while screen geometry is always drawn over it.
			ToggleDepthTest(depthTest);

			_GL.Enable(EnableEnum.Blend);

			PrintErrorIfAny("rworld");

			if(prim == PrimType.Points)
			{
				var ps = SanitizePointSize(arrays[3][0]);
				if(ps != _LastPointSize)
				{
					_GL.PointSize(ps);
					_LastPointSize = ps;
				}
			}
			// Here the switch to lines compares all three coordinates of the first point.
			if(arrays[6][0] != arrays[0][0] || arrays[6][1] != arrays[0][1] || arrays[6][2] != arrays[0][2]) // decouple
			{
				prim = PrimType.Lines;
				var ps = SanitizePointSize((float)(2.0 * Math.Abs(arrays[3][0])));
				if(ps != _LastLineWidth)
				{
					_GL.LineWidth(ps);
					_LastLineWidth = ps;
				}
			}

			_GL.Begin(prim);

			// Three floats per vertex, so n is a third of the position array's length.
			var n = arrays[0].Length/3;
			foreach(var w in elements)
			{
				var i = (int)w;
				if (i >= n || arrays[4][i] == 0) continue;	// not active
			
				if (_ClickPicking) GLColor3(arrays[2], i);
				else GLColor4(arrays[1], i);

				GlVertex3(arrays[0], i);
			}

			_GL.End();
		}

		/// <summary>
		/// Clamps to the range 2 to 8 and floors values in between; for example, 1.5 gives 2, 3.9
		/// gives 3 and 9 gives 8.
		/// </summary>
		static float SanitizePointSize(float ps)
		{
			if(ps <= 2) return 2;
			if(ps >= 8) return 8;
			return (float)Math.Floor(ps);
		}

		/// <summary>
		/// Blending is enabled on every call, but the blend functions are sent only once per
		/// instance.
		/// </summary>
		void EnableTransparency()
		{
			PrintErrorIfAny("transp before");
			_GL.Enable(EnableEnum.Blend);
			PrintErrorIfAny("transp");
			
			if (!_BlendFunctionsSent)
			{
				_GL.SetBlendFunctions();
				_BlendFunctionsSent = true;
			}
		}

		/// <summary>
		/// Reads three floats starting at ordinal*3 and draws them with alpha 1. The range check
		/// only logs a message, and the indexing after it still throws when out of range.
		/// </summary>
		void GLColor3(float[] rgbrgb, int ordinal)
		{
			if(rgbrgb.Length < ordinal*3+3)
            {
				OConsole.WriteLine("about to go out of range...");
            }
			int i = ordinal*3;
			float r = rgbrgb[i++], g = rgbrgb[i++], b = rgbrgb[i++];
			_GL.Color4(r, g, b, 1f);
		}

		void GLColor4(float[] rgbargba, int ordinal)
		{
			if(rgbargba.Length < ordinal * 4 + 4)
            {
				OConsole.WriteLine("about to go out of range...");
            }
			int i = ordinal*4;
			float r = rgbargba[i++], g = rgbargba[i++], b = rgbargba[i++], a = rgbargba[i++];
			// A NaN red marks a value-coded colour, which ColorNumeric resolves from the green and
			// blue slots.
			if(float.IsNaN(r))
			{
				_GL.Color4(ColorNumeric(g, b));
			}
			else _GL.Color4(r, g, b, a);
		}

		/// <summary>
		/// Green 1, 2 and 3 select the map's positive-infinity, negative-infinity and NaN colours;
		/// any other green maps blue through the colour map.
		/// </summary>
		Color ColorNumeric(float g, float b)
        {
			if(g == 1) return _ColorMap.PosInfColor;
			else if(g == 2) return _ColorMap.NegInfColor;
			else if(g == 3) return _ColorMap.NaNColor;
			else return GetColor(b);
		}

		/// <summary>
		/// Normalizes the value against the buffered range; for example, with range 0 to 10, the
		/// value 2.5 gives 0.25.
		/// </summary>
		Color GetColor(float value)
		{
			float scl = (value - _ColorMinB)/(_ColorMaxB - _ColorMinB);
			return _ColorMap.GetColor(scl);
		}

		void GlVertex3(float[] xyzxyz, int ordinal)
		{
			if(xyzxyz.Length < ordinal * 3 + 3)
			{
				OConsole.WriteLine("about to go out of range...");
			}
			int i = ordinal*3;
			// World coordinates are scaled by the conversion factors before the camera matrices
			// apply.
			float x = xyzxyz[i++]*xf + xo, y = xyzxyz[i++]*yf + yo, z = xyzxyz[i]*zf + zo;
			_GL.Vertex3(x, y, z);
			
		}

		void GlVertex2(float[] xyxy, int ordinal)
		{
			if(xyxy.Length < ordinal * 2 + 2)
			{
				OConsole.WriteLine("about to go out of range...");
			}
			int i = ordinal*2;
			// Converts pixels to normalized device coordinates under the identity matrices, with y
			// flipped; for example, with an 800x600 viewport, x=200 gives -0.5 and y=150 gives
			// 0.5.
			float x = (float)(2.0 * xyxy[i++]/(float)_Camera.ViewPort.Width - 1), y = (float)(1.0 - 2.0 * xyxy[i]/_Camera.ViewPort.Height);
			_GL.Vertex2(x, y);
		}
		#endregion

		
		public void RenderVaoSubset(VaoType type, PrimType prim, int vaoId, int ordinalIndex, int numVertices)
		{
			OConsole.WriteLine("RenderVaoSubset is not supported in this compatibility mode.");
		}

		/// <summary>
		/// Used to be able to call subsequent calls to RenderVao
		/// </summary>
		public void BindTextureForVaoType(VaoType type)
		{
			// nothing to do, unused in the GL2 thing since we use immediate mode
		}

		/// <summary>
		/// Buffers creation of texture - does not cause an immediate buffering
		/// </summary>
		public ObsTextureId BufferBitmapImage(Bitmap image, bool allowInterp)
		{
			// The id comes from the GL upload, not from SoftwareGC's texture generator, and the
			// bitmap is also kept in SoftwareGC under that id.
			var textureId = Renderer.BufferImageStatic(_GL, image, allowInterp);
			_MyGC.BindImage(textureId, image);
			return textureId;
		}

		/// <summary>
		/// Each slot selects a range of the element list. Array 0 holds positions, 1 holds uv
		/// pairs, 2 holds pick colours and 3 holds active flags, and inactive vertices are skipped.
		/// </summary>
		public void RenderImage(ObsTextureId textureId, int vao, bool isScreenLevel, Slot[] slots)
		{
			if (isScreenLevel) SetCameraForScreen();
			else SetCameraForWorld();

			PrintErrorIfAny("rimage before");
			var vaoBinding = _MyGC.GetVaoBinding(vao);
			var arrays = vaoBinding.BufferIds.Select(i => _MyGC.GetArrays(i)).ToList();
			var elements = _MyGC.GetElements(vaoBinding.ElementId);


			// Picking draws untextured pick colours; otherwise the texture is bound and the colour
			// set to white, so texels are drawn untinted.
			if(_ClickPicking)
			{
				_GL.Disable(EnableEnum.Texture2d);
			}
			else
			{
				_GL.Enable(EnableEnum.Texture2d);
				_GL.BindTexture2d(textureId);
				_GL.Color3(Colors.White);
			}

			_GL.Begin(PrimType.Tris);
			foreach(var slot in slots)
			{
				for(int j = slot.Start; j < slot.Start + slot.Length; j++)
				{
					int i = (int)elements[j];
					if (arrays[3][i] == 0) continue;
					float u = arrays[1][i*2], vt = arrays[1][i*2 + 1];

					if (_ClickPicking) GLColor3(arrays[2], i);
					_GL.TexCoord2(u, vt);
					if (isScreenLevel) GlVertex2(arrays[0], i);
					else GlVertex3(arrays[0], i);
				}
			}
			_GL.End();
			// Texturing is turned off afterwards, so later prim draws are not textured.
			_GL.Disable(EnableEnum.Texture2d);
			PrintErrorIfAny("Render image");
		}

		public ObsTextureId BufferFloatImage(FloatImageSpec image)
		{
			// The id comes from the GL channel. The values are stored in SoftwareGC and the id's
			// cached bitmap entry is reset to null.
			var textureId = _GL.GenTexture();

			_MyGC.BindFloatImage(textureId, image.Values, image.Stride);
			if(_FloatImages.ContainsKey(textureId)) _FloatImages[textureId] = null;
			else _FloatImages.Add(textureId, null);

			return textureId;
		}

		void UpdateFloatImageIfNeeded(FloatImageSpec im)
		{
			// this should be called wihtin a dispay callback
		}

		/// <summary>
		/// Each index names a quad of four consecutive vertices; for example, index 2 uses vertices
		/// 8 to 11 and uv floats from 16 onward.
		/// </summary>
		public void RenderFloatImage(ObsTextureId textureId, int vao, List<int> indices)
		{
			SetCameraForWorld();
			var arrays = _MyGC.GetVaoBinding(vao).BufferIds.Select(i => _MyGC.GetArrays(i)).ToList();

			var fim = _MyGC.GetFloatImage(textureId);

			UpdateFloatImageIfNeeded(fim);

			if(_ClickPicking)
			{
				_GL.Disable(EnableEnum.Texture2d);
			}
			else
			{
				_GL.Enable(EnableEnum.Texture2d);
				_GL.BindTexture2d(textureId);
				_GL.Color3(Colors.White);
			}

			_GL.BeginQuads();

			foreach(var index in indices)
			{
				var i = index*4;
				int k = i*2;

				for(int j = 0; j < 4; j++)
				{
					// The uv pair is read before the active check, so k stays aligned with the
					// vertex even when that vertex is skipped.
					float u = arrays[1][k++], v = arrays[1][k++];
					if (arrays[3][i + j] == 0) continue;

					// The pick colour comes from the quad's first vertex, so all four corners
					// share one id.
					if (_ClickPicking) GLColor3(arrays[2], i);
					_GL.TexCoord2(u, v);
					GlVertex3(arrays[0], i + j);
				}
			}
			
			_GL.End();
			_GL.Disable(EnableEnum.Texture2d);
			PrintErrorIfAny("Render float image");
		}

		public void RenderChar(ObsTextureId textureId, int vaoId, int index)
		{
			
			OConsole.WriteLine("RenderChar (single) is not supported in this compatibility mode.");
		}

		/// <summary>
		/// Draws in two passes over the element list, where each group of three consecutive entries
		/// forms a triangle. The first pass marks triangles that have a vertex outside that
		/// vertex's scissor box; the second draws the active vertices of unmarked triangles.
		/// </summary>
		public void RenderAllChars(ObsTextureId textureId, int vaoId, ObsBufferId elementId)
		{
			SetCameraForScreen();
			var vaoBinding = _MyGC.GetVaoBinding(vaoId);
			var arrays = vaoBinding.BufferIds.Select(i => _MyGC.GetArrays(i)).ToList();
			var elements = _MyGC.GetElements(vaoBinding.ElementId);

			if(arrays[0].Length == 0) return;

			if(_ClickPicking)
			{
				_GL.Disable(EnableEnum.Texture2d);
			}
			else
			{
				_GL.Enable(EnableEnum.Texture2d);
				if(_NeverBufferedChars)
				{
					// The atlas is uploaded once and the returned id is discarded; drawing binds
					// the textureId that was passed in.
					Renderer.BufferImageStatic(_GL, CharSource.SourceBitmap, true);
					_NeverBufferedChars = false;
				}

				_GL.BindTexture2d(textureId);
				_GL.Color3(Colors.White);
			}

			_GL.Begin(PrimType.Tris);
			// One flag for each group of three consecutive element entries.
			bool[] triangleOutsideScissor = new bool[elements.Length/3];

			// Array 7 holds four floats per vertex (minX, maxX, minY, maxY), and all four at -1
			// means the vertex has no scissor box.
			for(int j = 0; j < elements.Length; j++)
			{
				var i = (int)elements[j];
				int k = 4*i;

				float minX = arrays[7][k++];
				float maxX = arrays[7][k++];
				float minY = arrays[7][k++];
				float maxY = arrays[7][k++];

				// is is a valid scissor
				if(minX != -1 || maxY != -1 || maxX != -1 || minY != -1)
				{
					var p2x = arrays[0][2*i];
					var p2y = arrays[0][2*i+1];

					if(p2x < minX || p2x > maxX || p2y < minY || p2y > maxY)
					{
						triangleOutsideScissor[j/3] = true;
					}
				}
			}

			// Array 5 holds the active flags, array 1 the uv pairs and array 6 the pick colours.
			for(int j = 0; j < elements.Length; j++)
			{
				// if one vertex is outside scissor make sure they all are
				if(triangleOutsideScissor[j/3]) continue;

				var i = (int)elements[j];

				if(arrays[5][i] == 0) continue;	// if it is not active



				float u = arrays[1][i*2], v = arrays[1][i*2 + 1];

				if(_ClickPicking) GLColor3(arrays[6], i);
				else
				{
					// just apparently needed to control the repeat for hte lower left corner
					_GL.TexCoord2(u, v);
				}

				GlVertex2(arrays[0], i);
			}

			_GL.End();

			_GL.Disable(EnableEnum.Texture2d);
			PrintErrorIfAny("Render all chars");
			
		}

		public float ReadDepthAtPixel(int x, int y)
		{
			return _GL.ReadDepth(x, y);
		}

		/// <summary>
		/// The read colour is mapped to a PickId, which is meaningful only after a picking frame.
		/// </summary>
		public PickId ReadPixel(int x, int y)
		{
			return PickId.IdentifyColor(_GL.ReadPixel(x, y));
		}

		public Bitmap ReadPixels()
		{
			return ReadPixels(0, 0, _Control.Width, _Control.Height);
		}

		public Bitmap ReadPixels(int x, int y, int width, int height)
		{
			// Takes the shared lock and makes the control current before reading.
			lock(GlobalLock)
			{
				if(!_Control.IsCurrent) _Control.MakeCurrent();

				return _GL.ReadPixels(x, y, width, height);
			}
		}

		#region GPU Id handling

		public ObsBufferId GenBuffer()
		{
			return _MyGC.GenBuffer();
		}

		public void DeleteBuffer(ObsBufferId id)
		{
			_MyGC.DeleteBuffer(id);
		}

		public int GenVertexArray()
		{
			return _MyGC.GenVertexArray();
		}

		public void DeleteVertexArray(int id)
		{
			_MyGC.DeleteVertexArray(id);
		}

		public ObsTextureId GenTexture()
		{
			return _MyGC.GenTexture();
		}

		public void DeleteTexture(ObsTextureId id)
		{
			_MyGC.DeleteTexture(id);
		}

		#endregion

		public void FreeGpuResources(bool deleteAll = false)
		{
			_MyGC.FreeGpuResources(deleteAll);
		}

		#region Camera and conversion

		/// <summary>
		/// Returns early when world matrices are already loaded; otherwise it loads the camera's
		/// projection and model-view matrices, so _Camera must already be set.
		/// </summary>
		void SetCameraForWorld()
		{
			if(_CameraLastSetForWorld.HasValue && _CameraLastSetForWorld.Value) return;
			_CameraLastSetForWorld = true;

			// actually should always get used for world

			var projMatrix = _Camera.ProjectionMatrix().ToMatrix4();
			var mvMatrix = _Camera.ModelViewMatrix().ToMatrix4();

			_GL.LoadProjMatrix(projMatrix);
			_GL.LoadModelViewMatrix(mvMatrix);
		}

		/// <summary>
		/// Loads identity matrices so that GlVertex2's normalized coordinates go straight to the
		/// screen.
		/// </summary>
		void SetCameraForScreen()
		{
			if(_CameraLastSetForWorld.HasValue && !_CameraLastSetForWorld.Value) return;
			_CameraLastSetForWorld = false;

			// actually just be vanilla to look like the GPU renderes

			var projMatrix = Matrix4.Identity;
			var mvMatrix = Matrix4.Identity;

			_GL.LoadProjMatrix(projMatrix);
			_GL.LoadModelViewMatrix(mvMatrix);
		}

		/// <summary>
		/// Null means the loaded matrices are unknown, true means world matrices are loaded and
		/// false means identity matrices are loaded.
		/// </summary>
		bool? _CameraLastSetForWorld = null;

		// should be deprecated

		public void UpdateVantageState(CameraState camera, ConversionParameters c)
		{
			UpdateCameraState(camera);
			UpdateConversionParameters(c);
		}

		/// <summary>
		/// Resetting the flag to null forces the new camera's matrices to load, even if world
		/// matrices were loaded before.
		/// </summary>
		public void UpdateCameraState(CameraState state)
		{
			_GL.Viewport(0, 0, state.ViewPort.Width, state.ViewPort.Height);
			_Camera = state;
			_CameraLastSetForWorld = null;
			SetCameraForWorld();
		}

		/// <summary>
		/// Factors and offsets are narrowed to float and used by GlVertex3 for every world vertex.
		/// </summary>
		public void UpdateConversionParameters(ConversionParameters parameters)
		{
			_Conversion = parameters;
			xf = (float)_Conversion.X.Factor;
			xo = (float)_Conversion.X.Offset;
			yf = (float)_Conversion.Y.Factor;
			yo = (float)_Conversion.Y.Offset;
			zf = (float)_Conversion.Z.Factor;
			zo = (float)_Conversion.Z.Offset;
		}

		#endregion
	}
}
