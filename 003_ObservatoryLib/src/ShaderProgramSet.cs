/*
 * Holds one program per VaoType, plus the color-map texture ids. The indexer picks the program for
 * a VAO type. Each Uniform* method forwards its value through ForEachShader to every program
 * present. Each program only queues the value and sends it at its own next UseProgram, and only if
 * it has a location for it; otherwise the value is dropped.
 */
namespace ObservatoryLib
{
    using System;
    using ObservatoryLib.Drawing;

	/// <summary>
	/// A container for the set of ShaderPrograms used for world, screen and text rendering.
	/// </summary>
	public class ShaderProgramSet
	{
		/// <summary>
		/// Basic point shader.
		/// </summary>
		public PrimitiveShaderProgram WorldPrim;
		/// <summary>
		/// Texture shader.
		/// </summary>
		public ImageShaderProgram WorldImage;
        /// <summary>
        /// Texture, but with the red channel treated as an index.
        /// </summary>
        public ValueImageShaderProgram WorldValueImage;
        /// <summary>
        /// Point shader, but for drawn on screen.
        /// </summary>
        public PrimScreenShaderProgram ScreenPrim;
        /// <summary>
        /// Image shader, but for drawn on screen.
        /// </summary>
        public ImageScreenShaderProgram ScreenImage;
		/// <summary>
		/// Text shader.
		/// </summary>
		public CharShaderProgram Char;
        /// <summary>
        /// May be null; CreateAllShaders passes null, and ForEachShader then skips it.
        /// </summary>
        public MultiSamplerShaderProgram MultiSampler;
		/// <summary>
		/// The constructor does not assign either color-map texture id; they keep their default
		/// values until a caller sets them.
		/// </summary>
		public ObsTextureId ColorMapTextureId;
        public ObsTextureId ColorMapTextureIdForValueImages;

        /// <summary>
        /// Creates a new instance of this class with the given shaders.
        /// </summary>
        public ShaderProgramSet(PrimitiveShaderProgram primitive,
            ImageShaderProgram image,
            ValueImageShaderProgram valueImage,
            ImageScreenShaderProgram imageScreen,
            CharShaderProgram character,
            PrimScreenShaderProgram primScreen,
            MultiSamplerShaderProgram multiSampler)
		{
			WorldPrim = primitive;
			WorldImage = image;
            WorldValueImage = valueImage;
			ScreenImage = imageScreen;
			Char = character;
            ScreenPrim = primScreen;
            MultiSampler = multiSampler;
		}

		/// <summary>
		/// Maps a VaoType to its program; VaoType.MultiSampler returns null when no multi-sampler
		/// was given, and any type without a case throws.
		/// </summary>
		public ShaderProgram this[VaoType type]
		{
			get
			{
                switch(type)
                {
                    case VaoType.WorldPrim: return  WorldPrim;
                    case VaoType.WorldImage: return  WorldImage;
                    case VaoType.WorldValueImage: return  WorldValueImage;
                    case VaoType.ScreenPrim: return  ScreenPrim;
                    case VaoType.ScreenImage: return ScreenImage;
                    case VaoType.Char: return  Char;
                    case VaoType.MultiSampler: return MultiSampler;
                    default: throw new Exception("impossible shaderprogram type = " + type.ToString());
                }
			}
		}

        /// <summary>
        /// Visits the six fixed programs in field order, and then the multi-sampler only if it is
        /// present.
        /// </summary>
        private void ForEachShader(Action<ShaderProgram> a)
        {
            a((ShaderProgram)WorldPrim);
            a((ShaderProgram)WorldImage);
            a((ShaderProgram)WorldValueImage);
            a((ShaderProgram)ScreenPrim);
            a((ShaderProgram)ScreenImage);
            a((ShaderProgram)Char);
            if (MultiSampler != null)
            {
                a((ShaderProgram)MultiSampler);
            }
        }

        /// <summary>
        /// Queued on every program; each one combines the flag with the multi-sample factor passed
        /// to its UseProgram.
        /// </summary>
        public void UniformClickPick(bool clickPick)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformClickPick(clickPick);
            });
        }

        public void UniformColors(ColorMap map)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformColors(map);
            });
        }

        public void UniformColorMinMax(Interval cmm)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformColorMinMax(cmm);
            });
        }

        public void UniformScreenFrac(RectangularArea area)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformScreenFrac(area);
            });
        }

        public void UniformViewport(Size size)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformViewport(size);
            });
        }

        public void UniformConversions(ConversionParameters c)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformConversions(c);
            });
        }

        public void UniformModelView(Matrix4 mv)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformModelView(mv);
            });
        }

        public void UniformProjection(Matrix4 pj)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UniformProjection(pj);
            });
        }

        /// <summary>
        /// Forwarded to UpdateUniformMaxPointSize; only WorldPrim and ScreenPrim have a "mps"
        /// location, so only they send it.
        /// </summary>
        public void UniformMaxPointSize(int mps)
        {
            ForEachShader(delegate (ShaderProgram s) {
                s.UpdateUniformMaxPointSize(mps);
            });
        }
    }


    
}
