/*
 * Reports an object's grid coordinates as two virtual properties, measured on the ground plane as
 * perpendicular distances from the two axis lines of an assigned GridCreator. Both distances are
 * multiplied by a scale and given a unit suffix. A static helper also converts UTM easting and
 * northing to latitude and longitude in degrees.
 */
using System;
using UnityEngine;

public class GridLocation : MonoBehaviour, IVirtualProperty
{
    public string Units = "m";
    public float Scale = 1;
    public string Conversion = "";

    public GridCreator GC = null;

    /// <summary>
    /// Because the direction is a unit vector, the cross product's magnitude equals the
    /// perpendicular distance from the point to the infinite line through the ray origin.
    /// </summary>
    static float DistanceToLine(Ray r, Vector3 point)
    {
        return Vector3.Cross(r.direction, point - r.origin).magnitude;
    }

    public string XAxisName = "Grid X";
    public string YAxisName = "Grid Y";

    public static void ToLatLon(double utmX, double utmY, string utmZone, bool NHemisphere, out double latitude, out double longitude)
    {
        bool isNorthHemisphere = NHemisphere;

        var diflat = -0.00066286966871111111111111111111111111;
        var diflon = -0.0003868060578;

        // The zone number is the zone string without its last character, e.g. "55H" gives 55,
        // which sets s = 55 × 6 − 183 = 147 degrees added to the longitude.
        var zone = int.Parse(utmZone.Remove(utmZone.Length - 1));
        var c_sa = 6378137.000000;
        var c_sb = 6356752.314245;
        var e2 = Math.Pow((Math.Pow(c_sa, 2) - Math.Pow(c_sb, 2)), 0.5) / c_sb;
        var e2cuadrada = Math.Pow(e2, 2);
        var c = Math.Pow(c_sa, 2) / c_sb;
        var x = utmX - 500000;
        // Outside the northern hemisphere the northing is reduced by 10000000 before the series is
        // applied.
        var y = isNorthHemisphere ? utmY : utmY - 10000000;

        var s = ((zone * 6.0) - 183.0);
        var lat = y / (c_sa * 0.9996);
        var v = (c / Math.Pow(1 + (e2cuadrada * Math.Pow(Math.Cos(lat), 2)), 0.5)) * 0.9996;
        var a = x / v;
        var a1 = Math.Sin(2 * lat);
        var a2 = a1 * Math.Pow((Math.Cos(lat)), 2);
        var j2 = lat + (a1 / 2.0);
        var j4 = ((3 * j2) + a2) / 4.0;
        var j6 = ((5 * j4) + Math.Pow(a2 * (Math.Cos(lat)), 2)) / 3.0;
        var alfa = (3.0 / 4.0) * e2cuadrada;
        var beta = (5.0 / 3.0) * Math.Pow(alfa, 2);
        var gamma = (35.0 / 27.0) * Math.Pow(alfa, 3);
        var bm = 0.9996 * c * (lat - alfa * j2 + beta * j4 - gamma * j6);
        var b = (y - bm) / v;
        var epsi = ((e2cuadrada * Math.Pow(a, 2)) / 2.0) * Math.Pow((Math.Cos(lat)), 2);
        var eps = a * (1 - (epsi / 3.0));
        
        var nab = (b * (1 - epsi)) + lat;
        var senoheps = (Math.Exp(eps) - Math.Exp(-eps)) / 2.0;
        var delt = Math.Atan(senoheps / (Math.Cos(nab)));
        var tao = Math.Atan(Math.Cos(delt) * Math.Tan(nab));
        
        longitude = ((delt * (180.0 / Math.PI)) + s) + diflon;
        latitude = ((lat + (1 + e2cuadrada * Math.Pow(Math.Cos(lat), 2) - (3.0 / 2.0) * e2cuadrada * Math.Sin(lat) * Math.Cos(lat) * (tao - lat)) * (tao - lat)) * (180.0 / Math.PI)) + diflat;
    }

    public VProp[] GetVProperty(GameObject G, int ID) {
        VProp[] R = new VProp[2];
        R[0] = new VProp();
        R[0].Name = XAxisName;

        R[1] = new VProp();
        R[1].Name = YAxisName;

        // GC must be assigned first; the corner and axis points use their x and y as world x and
        // z, and all heights are dropped to 0.
        float DistanceToX = DistanceToLine(new Ray(new Vector3(GC.Corner.x, 0, GC.Corner.y),
            (new Vector3(GC.XAxisPoint.x, 0, GC.XAxisPoint.y) - new Vector3(GC.Corner.x, 0, GC.Corner.y)).normalized), new Vector3(G.transform.position.x, 0, G.transform.position.z));

        float DistanceToY = DistanceToLine(new Ray(new Vector3(GC.Corner.x, 0, GC.Corner.y),
            (new Vector3(GC.YAxisPoint.x, 0, GC.YAxisPoint.y) - new Vector3(GC.Corner.x, 0, GC.Corner.y)).normalized), new Vector3(G.transform.position.x, 0, G.transform.position.z));

        Debug.Log("Distance Between X-Axis Line & " + G.transform.name + " = " + DistanceToX);

        // Corner (0,0), X-axis point (10,0) and an object at x 3, z 4 give DistanceToX 4 and
        // DistanceToY 3, so with Scale 1 the values read "4.0m" and "3.0m"; N1 formatting follows
        // the current culture.
        R[0].Value = (DistanceToX * Scale).ToString("N1") + Units;
        R[1].Value = (DistanceToY * Scale).ToString("N1") + Units;

        return R;
    }
}
