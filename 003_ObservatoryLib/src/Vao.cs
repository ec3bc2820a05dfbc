/*
 * Vao records a vertex array object's format, GL id and buffer ids. VaoRenderInstructions pairs a
 * primitive type with the element slots a draw should cover.
 */
using System;

namespace ObservatoryLib
{
    public class Vao
    {
        public VaoType Format;
        public int VaoId;
        public ObsBufferId ElementBuffer;
        public ObsBufferId[] ArrayBuffers;

        public Vao(VaoType format, int vaoId, ObsBufferId element, ObsBufferId[] arrays)
        {
            Format = format;
            VaoId = vaoId;
            ElementBuffer = element;
            ArrayBuffers = arrays;
        }
    }

    public class VaoRenderInstructions
    {
        public PrimType Prim;
        public Slot[] Slots;

        public VaoRenderInstructions(PrimType prim)
        {
            Prim = prim;
        }

        /// <summary>
        /// A null Slots returns false. An empty array returns true. Otherwise the result is true
        /// only when no slot has a positive length, so slots (0,0) and (6,0) count as empty while
        /// (0,6) does not.
        /// </summary>
        public bool IsEmpty()
        {
            if (Slots == null)
                return false;
            
            if (Slots.Length == 0)
                return true;

            return !Array.Exists(Slots, i => i.Length > 0);
        }
    }
}
