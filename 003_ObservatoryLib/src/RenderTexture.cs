namespace ObservatoryLib
{
	/// <summary>
	/// A numeric image that can be displayed in a Rendering
	/// </summary>
	public abstract class RenderTexture : IRenderTexture
	{
		/// <summary>
		/// Implementations set this once Init has buffered the texture, and RenderAt checks it to
		/// initialize lazily.
		/// </summary>
		public bool Initialized;
		public abstract int Width { get; }
		public abstract int Height { get; }

		// Call this at the start of RenderAt methods.
		public abstract void Init(IRenderer renderer);

		public abstract void RenderAt(Vao vao, IRenderer renderer, int index);

		// This form adds every range of 6 elements in the list to the diagram at once.
		public abstract void RenderAt(Vao vao, IRenderer renderer, System.Collections.Generic.List<int> indices);

		public ObsTextureId TextureId { get; protected set; }

		public bool RenderingSupportsNPOT
		{
			get { return _RenderingSupportsNPOT; }

			protected set
			{
				_RenderingSupportsNPOT = value;
			}
		}

		/// <summary>
		/// Assumed true until a renderer reports otherwise during Init.
		/// </summary>
		private bool _RenderingSupportsNPOT = true;

		protected RenderTexture() { }

		/// <summary>
		/// Static, so this single lock serializes Init and rendering across every texture instance.
		/// </summary>
		protected static object _Baton = new object();
	}
}
