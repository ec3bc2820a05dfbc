/*
 * Holds one world-space point (location, colour, size, visibility, pick colour and stencil) and
 * turns it into seven small float arrays for a shared point buffer. Each setter ignores a value
 * equal to the current one; otherwise it stores the value and raises that property's invalid flag.
 * GetArray copies a property into its cached array only while the flag is raised, then clears the
 * flag, and it returns the same array instance every time. All flags start raised, so the first
 * GetArray for each index fills the array even when the constructor set a value equal to the
 * field's default.
 */
using System;

namespace ObservatoryLib
{
    public class SingleWorldPointSerializer : RegularVaoSerializerBase
    {
        private Vector3d _Location;
        private GLColor _Color;
        private float _PointSize;
        private bool _IsVisible;
        private PickId _Click;
        private Stencil _Stencil;

        private bool _LocInvalid = true;
        private bool _ColInvalid = true;
        private bool _PsInvalid = true;
        private bool _VsInvalid = true;
        private bool _ClickInvalid = true;
        private bool _StencilInvalid = true;

        /// <summary>
        /// Reused buffers: GetArray returns these same instances, so a caller holding one sees it
        /// change on the next refill.
        /// </summary>
        private float[] _Pos = new float[3];
        private float[] _Colors = new float[4];
        private float[] _ClickArray = new float[3];
        private float[] _Ps = new float[1];
        private float[] _Viz = new float[1];
        private float[] _Stn = new float[4];

        public Vector3d Location {
            get { return _Location; }
            set {
                // Equal values return early, so an unchanged location does not force a refill.
                if ( _Location.Equals ( value ) )
                    return;

                _Location = value;
                _LocInvalid = true;
            }
        }
        public GLColor Color
        {
            get { return _Color; }
            set
            {
                if ( _Color.Equals ( value ) )
                    return;

                _Color = value;
                _ColInvalid = true;
            }
        }
        public float PointSize
        {
            get { return _PointSize; }
            set
            {
                if ( _PointSize == value )
                    return;

                _PointSize = value;
                _PsInvalid = true;
            }
        }
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if ( _IsVisible == value )
                    return;

                _IsVisible = value;
                _VsInvalid = true;
            }
        }
        public PickId Click
        {
            get { return _Click; }
            set
            {
                if ( _Click == value )
                    return;

                _Click = value;
                _ClickInvalid = true;
            }
        }
        public Stencil Stencil
        {
            get { return _Stencil; }
            set
            {
                if ( _Stencil.Equals ( value ) )
                    return;

                _Stencil = value;
                _StencilInvalid = true;
            }
        }

        /// <summary>
        /// Gives the base the pick id's Name as item id, seven arrays and a single-element pattern.
        /// Example: isVisible false matches _IsVisible's default, so the setter returns early, but
        /// _VsInvalid is already true and the first GetArray(4) still writes 0.
        /// </summary>
        public SingleWorldPointSerializer(PickId click, Vertex3 point, double pointSize, bool isVisible, Stencil stencil):base(click.Name, 7, new uint[] { 0 })
        {
            Click = click;
            Location = new Vector3d(point.Location.X, point.Location.Y, point.Location.Z);
            Color = point.Color;
            // The size is narrowed from double to float once here.
            PointSize = (float)pointSize;
            IsVisible = isVisible;
            Stencil = stencil;
        }

        public override uint[] Elements()
        {
            lock (_Baton)
            {
                return _ElementPattern;
            }
        }

        /// <summary>
        /// Marks array i refreshed exactly when the base's _AllArrays slot i is null. The same
        /// _RefreshedArrays instance is rewritten and returned on each call.
        /// </summary>
        public override bool[] RefreshedArrays()
        {
            for(var i = 0; i < _NumArrays; i++)
            {
                if (_AllArrays[i] == null)
                {
                    _RefreshedArrays[i] = true;
                }
                else
                {
                    _RefreshedArrays[i] = false;
                }
            }
            return _RefreshedArrays;
        }

        public override float[] GetArray(int index)
        {
            switch(index)
            {
                // Indices 0 and 6 both return the position array; whichever is read first
                // refreshes it, and the other gets the already updated array.
                case 0:
                case 6:
                    if ( _LocInvalid )
                    {
                        _Pos[0] = (float) _Location.X;
                        _Pos[1] = (float) _Location.Y;
                        _Pos[2] = (float) _Location.Z;
                        _LocInvalid = false;
                    }
                    return _Pos;
                case 1:
                    if ( _ColInvalid )
                    {
                        _Colors[0] = _Color.R;
                        _Colors[1] = _Color.G;
                        _Colors[2] = _Color.B;
                        _Colors[3] = _Color.A;
                        _ColInvalid = false;
                    }
                    return _Colors;
                case 2:
                    if ( _ClickInvalid )
                    {
                        // Only the first three components of the pick colour are kept.
                        var pickColor = Click.Color.ToVector4();
                        _ClickArray[0] = pickColor.X;
                        _ClickArray[1] = pickColor.Y;
                        _ClickArray[2] = pickColor.Z;
                        _ClickInvalid = false;
                    }
                    return _ClickArray;
                case 3:
                    if ( _PsInvalid )
                    {
                        _Ps[0] = _PointSize;
                        _PsInvalid = false;
                    }
                    return _Ps;
                case 4:
                    if ( _VsInvalid )
                    {
                        // 1 for visible, 0 for hidden.
                        _Viz[0] = IsVisible ? 1 : 0;
                        _VsInvalid = false;
                    }
                    return _Viz;
                case 5:
                    if ( _StencilInvalid )
                    {
                        // The first four stencil components are copied.
                        var s = Stencil.Components();
                        _Stn[0] = s[0];
                        _Stn[1] = s[1];
                        _Stn[2] = s[2];
                        _Stn[3] = s[3];
                        _StencilInvalid = false;
                    }
                    return _Stn;
                default: throw new ArgumentOutOfRangeException("Array Index");
            }
        }

        public override PrimType Prim => PrimType.Points;
        public override VaoType Vao => VaoType.WorldPrim;

        public override string ToString()
        {
            return base.ToString ();
        }
    }
}
