/*
 * Collects OpenGL capability limits and version numbers, and assembles shader programs from vertex
 * and fragment source. Version parsing also accepts any string getter, so it can run without a
 * live GL object. Shader assembly compiles each stage and checks its log for compatibility
 * warnings. It then creates a program of the requested type and attaches both shaders.
 */
using System.Linq;
using System.Text;
using System;
using System.Globalization;

namespace ObservatoryLib {
    public static class IGLShaderExtensions {
        public static GLLimits IdentifyLimitations(this IGL gl) {
            var maxSideLen = gl.GetInteger(ParamNameEnum.MaxRenderBufferSize);
            var dimTest = gl.GetIntegers(ParamNameEnum.MaxViewportDims, 2);
            var vertCount = gl.GetInteger(ParamNameEnum.MaxVertexAttribs);
            var maxTexSize = gl.GetInteger(ParamNameEnum.MaxTextureSize);
            var size2Range = gl.GetIntegers(ParamNameEnum.PointSizeRange, 2);
            // Defaults to the range 0 to 1 when the static flag turns off the aliased point size
            // query.
            var alias2Range = new int[] { 0, 1 };
            if (GLLimits.QueryAliasedPointSizeRange) {
                alias2Range = gl.GetIntegers(ParamNameEnum.AliasedPointSizeRange, 2);
            }


            var lim = new GLLimits(maxSideLen, new IntPair(dimTest[0], dimTest[1]), vertCount, 
                maxTexSize,
                new IntPair(size2Range[0], size2Range[1]),
                new IntPair(alias2Range[0], alias2Range[1])
                );
            return lim;

        }

        public static GLVersion CheckWarnVersionsStatic(this IGL gl) {
            return CheckWarnVersionsStatic(gl.GetString);
        }

        public static GLVersion CheckWarnVersionsStatic(Func<StringEnum, string> getString) {
            ObsLogger.RenderLogger.Info("checking GL versions", "wgl2");
            var glVal = -1d;
            var slVal = -1d;
            var glStr = getString(StringEnum.GLVersion);
            ObsLogger.RenderLogger.Info("version GL is " + glStr, "wgl2");

            // A version string that mentions WebGL, in any letter case, skips parsing and reports
            // 99 for both values with the web flag set.
            if (glStr.ToLower().Contains("webgl")) {
                return new GLVersion(99, 99, true);
            }

            // The string is split on dots and spaces, and the first two pieces are joined as
            // major.minor, so "4.5.0 Core" parses to 4.5. Invariant culture keeps the dot as the
            // decimal separator under any locale.
            var glParts = glStr.Split(new char[] { '.' , ' ' }).ToArray();
            if (!double.TryParse(glParts[0] + "." + glParts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out glVal)) {
                // A failed parse leaves glVal at 0 and the shading language value at -1.
                return new GLVersion(glVal, slVal, false);
            }
            ObsLogger.RenderLogger.Info("version GL value is " + glVal.ToString(), "wgl2");
            if (glVal < 2) {
                return new GLVersion(glVal, slVal, false);
            }
            var slStr = getString(StringEnum.SLVersion);
            ObsLogger.RenderLogger.Info("version SL is " + slStr, "wgl2");

            var slParts = slStr.Split(new char[] { '.', ' ' }).ToArray();
            if (!double.TryParse(slParts[0] + "." + slParts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out slVal)) {
                // -2 marks a shading language string that was read but would not parse.
                slVal = -2;
            }
             ObsLogger.RenderLogger.Info("version SL value is " + slVal.ToString(), "wgl2");
            return new GLVersion(glVal,slVal,false);
        }

        /// <summary>
        /// Both sources are picked by gl.IsWeb, and the two compile logs come back joined by a bar,
        /// vertex log first.
        /// </summary>
        public static ObsGLProgramId CreateShaderProgram(this IGLShader gl, VaoType type, ShaderSource src, out string log) {
            var vertSource = src.VertexSource(gl.IsWeb);
            var vertShaderId = gl.CompileShader(ShaderTypeEnum.Vertex, vertSource);
            var vertLog = gl.GetShaderLog(vertShaderId);
            gl.WarnCompatibility(vertLog, vertSource);


            var fragSource = src.FragmentSource(gl.IsWeb);
            var fragShaderId = gl.CompileShader(ShaderTypeEnum.Fragment, fragSource);
            var fragLog = gl.GetShaderLog(fragShaderId);
            gl.WarnCompatibility(fragLog, fragSource);

            log = vertLog + "|" + fragLog;

            var programId = gl.CreateShaderProgram(type);
            gl.AttachShader(programId, vertShaderId);
            gl.AttachShader(programId, fragShaderId);
            
            return programId;
        }

    }

   


}
