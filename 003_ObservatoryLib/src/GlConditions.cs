namespace ObservatoryLib
{
    using System.Collections.Generic;

    /// <summary>
    /// This class stores the GL conditions that must be met for some resource
    /// to render.
    /// </summary>
    public class GlConditions
    {
        /// <summary>
        /// Integer position to texture ID pairs.
        /// </summary>
        public Dictionary<int, ObsTextureId> Textures = new Dictionary<int, ObsTextureId>();
        /// <summary>
        /// Flag enable and disable pairs.
        /// </summary>
        public Dictionary<EnableEnum, bool> Flags = new Dictionary<EnableEnum, bool>();

        /// <summary>
        /// Constructs a new instance with the conditions necessary to fulfill the needs of a VAO.
        /// </summary>
        /// <param name="depthTest">If depth testing should be enabled.</param>
        /// <param name="transparency">If transparency/blending should be enabled.</param>
        /// <param name="textures">An IEnumerable of textures starting with the one at 
        /// position zero and following serially.</param>
        public GlConditions(bool depthTest, bool transparency, params ObsTextureId[] textures)
        {
            // Add throws on a duplicate key, but each flag is added once per new instance.
            Flags.Add(EnableEnum.DepthTest, depthTest);
            Flags.Add(EnableEnum.Blend, transparency);

            // Texture slots are numbered from 0 in argument order, so the first texture goes to
            // unit 0.
            for (int i = 0; i < textures.Length; i++)
            {
                Textures.Add(i, textures[i]);
            }
        }
    }
}
