/*
 * Approximates sine and cosine from tables of N samples spaced F apart, correcting from the sample
 * just below the angle with a second-order Taylor step. Constructing an instance rebuilds the
 * shared static tables under a lock, so an instance must exist before Sin or Cos reads them.
 */
namespace ObservatoryLib;
using System;

public class TrigTable
{
    private const int N = 1000;
    public static double[] SIN;
    public static double[] COS;
    public static double[] THETA;
    public static double F;
    
    public TrigTable()
    {
      lock(_Baton)
      {
        var sin = new double[N];
        var cos = new double[N];
        var thetas = new double[N];
        
        F = .006289474781961547;
        for (int i = 0; i < N; ++i)
        {
            double theta = i * F;
            thetas[i]= theta;
            sin[i]= Math.Sin(theta);
            cos[i]= Math.Cos(theta);
        }
        THETA = thetas;
        SIN = sin;
        COS = cos;
      }
    }
    
    private static object _Baton = new object();

    private const double MATHPI2 = 2*Math.PI;
    
    public static long COUNTER = 0;
    public double Sin(double t)
    {
        bool isNeg;
        double dt;
        var index = Index(t, out isNeg, out dt);
        
        // Taylor step: sin(x+dt) ≈ sin x + cos x·dt − sin x·dt²/2, where dt lies from 0 up to F.
        double ret = SIN[index] + COS[index]*dt - SIN[index]*.5*dt*dt;
        if(isNeg) { ret *= -1; } // sin(-x) = -sin(x)
        return ret;
    }

    public double Cos(double t)
    {
      bool isNeg;
      double dt;
      var index = Index(t, out isNeg, out dt);
      
      // Cosine is even, so the sign flag from Index is not applied here.
      return COS[index] - SIN[index]*dt - COS[index]*.5*dt*dt;
    }
    
    private int Index(double t, out bool isNeg, out double dt)
    {
        COUNTER++;
        isNeg = t < 0;
        // The sign is dropped before the modulo, so the angle is folded into [0, 2π) and the index
        // is never negative.
        if(isNeg) { t *= -1; }
        t = t % MATHPI2;
        
        var base2 = t/F;
        int index = (int)base2;
        dt = (t-index*F);
        return index;
    }
}
