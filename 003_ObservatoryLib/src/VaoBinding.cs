/*
 * Records a VAO's type, its array buffer ids and its element buffer id, as SoftwareGC stores them.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public struct VaoBinding
    {
        public VaoType Type;
        public List<ObsBufferId> BufferIds;
        public ObsBufferId ElementId;

        public VaoBinding(VaoType type, List<ObsBufferId> bufferIds, ObsBufferId elementId)
        {
            Type = type;
            BufferIds = bufferIds;
            ElementId = elementId;
        }
    }
}
