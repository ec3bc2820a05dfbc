/*
 * Uploads a float image to the renderer as a texture and draws quads from a vertex array using it
 * together with the renderer's color map texture. RenderAt initializes the texture on first use,
 * under the lock that every RenderTexture instance shares.
 */
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
	public class FloatTexture : RenderTexture
	{
		public float[] Payload { get; private set; }
		public int Stride { get; private set; }

		private GlConditions _Conditions;
		private VaoRenderInstructions _Instructions;

		public override int Width { get { return Stride / 4; } }
		public override int Height { get { return Payload.Length / Stride; } }

		public FloatTexture(double[] glValues, int width)
		{
			Payload = GlTexColor.Serialize(glValues);
			// Each pixel takes four floats, so a width of 10 gives a stride of 40, and Height is
			// then Payload.Length / 40.
			Stride = 4 * width;
		}

		public override void Init(IRenderer renderer)
		{
			lock (_Baton)
			{
				TextureId = renderer.BufferFloatImage(new FloatImageSpec(Payload, Stride));
				RenderingSupportsNPOT = renderer.Control.GLChannel.SupportsNPOT;

				_Conditions = new GlConditions(true, true, TextureId, renderer.ColorMapTextureId);
				_Instructions = new VaoRenderInstructions(PrimType.Tris);

				Initialized = true;
			}
		}

		public override void RenderAt(Vao vao, IRenderer renderer, int index)
		{
			RenderAt(vao, renderer, index.Lone());
		}

		public override void RenderAt(Vao vao, IRenderer renderer, System.Collections.Generic.List<int> indices)
		{
			lock (_Baton)
			{

				if (indices.Count == 0) return;

				if (!Initialized) Init(renderer);

				var slots = new System.Collections.Generic.List<Slot>();

				// Each index selects six consecutive vertex-array elements, so index 3 draws
				// elements 18 to 23.
				foreach (var index in indices) slots.Add(new Slot(index * 6, 6));

				_Instructions.Slots = slots.ToArray();

				renderer.RenderVao(vao, _Conditions, _Instructions);
			}
		}
	}
}
