namespace ObservatoryLib
{
    using System.Collections.Generic;

    /// <summary>
    /// Keeps track of the current state of GL so that VAOs can be issued 
    /// with GlConditions and have those conditions be met only when necessary.
    /// Call EnsureState(cond) when a VAO is about to be rendered, and
    /// GL state will be mutated, if necessary, before the render call.
    /// </summary>
    public class GLState
    {
        /// <summary>
        /// The conditions under which VAOs are currently being rendered.
        /// </summary>
        public GlConditions Conditions = new GlConditions(false, false);
        /// <summary>
        /// Cache of element counts keyed by VAO, kept alongside the state.
        /// </summary>
        public Dictionary<Vao, int> VaoElementLengths = new Dictionary<Vao, int>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GLState() { }

        /// <summary>
        /// Updates the texture at the given index.
        /// </summary>
        /// <param name="tex">The texture.</param>
        /// <param name="n">The index of it.</param>
        /// <param name="gl">The GlInterface instance.</param>
        public void UpdateTextureN(ObsTextureId tex, int n, IGL gl)
        {
            // A null texture leaves the unit and the recorded state unchanged.
            if (tex == null)
                return;

            gl.ActiveTexture(n);
            gl.BindTexture2d(tex);
            // The recorded state is updated after binding; the bind is issued every time, even if
            // the texture is already current.
            Conditions.Textures[n] = tex;
        }

        /// <summary>
        /// Global switch; when true, blend functions are sent once, the first time blending is
        /// enabled.
        /// </summary>
        public static bool SetBlendAndAddFuncs = true;
        private bool _BlendFunctionsSent = false;

        /// <summary>
        /// Enables or disables a given flag (eg DepthTest) and issues the corresponding
        /// GL state mutations if necessary.
        /// </summary>
        /// <param name="flag">The flag to enable or disable.</param>
        /// <param name="enable">Whether or not to enable this flag.</param>
        /// <param name="gl">The GlInterface instance.</param>
        private void UpdateFlag(EnableEnum flag, bool enable, IGL gl)
        {
            // NONE is not a real GL flag and is never sent.
            if (flag == EnableEnum.NONE)
                return;

            // If this flag is not already in this state, set it correctly
            if (!Conditions.Flags.ContainsKey(flag) || Conditions.Flags[flag] != enable)
            {
                if (enable)
                {
                    gl.Enable(flag);
                    // Blend functions are set once per GLState and then assumed unchanged.
                    if (flag == EnableEnum.Blend && SetBlendAndAddFuncs && !_BlendFunctionsSent)
                    {
                        gl.SetBlendFunctions();
                        _BlendFunctionsSent = true;
                    }
                }
                else
                    gl.Disable(flag);
                // The flag is recorded only after the GL call, so the cache mirrors what was last
                // sent.
                Conditions.Flags[flag] = enable;
            }
        }

        /// <summary>
        /// Uses flags and textures information to set the GL client
        /// back-end's state to a given GlConditions valye.
        /// </summary>
        /// <param name="req">The requirements / state to attain.</param>
        /// <param name="gl">The GlInterface instance.</param>
        public void EnsureState(GlConditions req, IGL gl)
        {
            // Flags are applied before textures; each is skipped if the cache says it is already
            // set.
            foreach (var kvp in req.Flags)
            {
                UpdateFlag(kvp.Key, kvp.Value, gl);
            }
            foreach (var kvp in req.Textures)
            {
                UpdateTextureN(kvp.Value, kvp.Key, gl);
            }
        }
    }
}
