// Stand-in for the Unity engine: Rect (screen rectangles).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float _x, _y, _w, _h;

        public Rect(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }

        public float x { get => _x; set => _x = value; }
        public float y { get => _y; set => _y = value; }
        public float width { get => _w; set => _w = value; }
        public float height { get => _h; set => _h = value; }

        // Inside when xMin <= p.x < xMax and yMin <= p.y < yMax (a negative size counts from the other edge).
        public bool Contains(Vector3 p)
        {
            float x0 = System.Math.Min(_x, _x + _w), x1 = System.Math.Max(_x, _x + _w);
            float y0 = System.Math.Min(_y, _y + _h), y1 = System.Math.Max(_y, _y + _h);
            return p.x >= x0 && p.x < x1 && p.y >= y0 && p.y < y1;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _w, _h);
    }
}
