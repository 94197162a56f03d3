using System;
using System.Runtime.InteropServices;

/// <summary>
/// The program's globals: the data set, the level range, the kernel width and the likelihood grid,
/// with the unmanaged allocation that the other files use.
/// </summary>
unsafe static class Module1
{
  public static int NTrials;
  public static double *st;
  public static int *resp;
  public static double minSt, maxSt, kWidth;
  public static int NPoints = 100;
  public static double **gprob;
  public static double *probPSE;
  public static double *probJND;

  public static void *@new(uint size) {
    return (void *)Marshal.AllocHGlobal((IntPtr)size);
  }

  public static void delete(void *p) {
    Marshal.FreeHGlobal((IntPtr)p);
  }

  // The cumulative standard normal distribution (Abramowitz and Stegun 26.2.17, error below 7.5e-8).
  public static double Phi(double z) {
    double t = 1.0 / (1.0 + 0.2316419 * Math.Abs(z));
    double p = 0.3989422804014327 * Math.Exp(-z * z / 2.0) * t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
    return z > 0.0 ? 1.0 - p : p;
  }
}
