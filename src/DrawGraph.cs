using System;

namespace AnalPFData
{
  using System.Drawing;
  using cmmn;

  unsafe public partial class DrawGraph
  {
    // Fills Module1.gprob with the relative likelihood over the PSE rows and JND columns of the
    // ranges in the text boxes, and sums it into probPSE (over JND, for each PSE) and probJND (over
    // PSE, for each JND).
    private void calcGrid(out double minPSE, out double maxPSE, out double minJND, out double maxJND)
    {
      int i, j;
      double mx;
      CalcGProb cg;

      minPSE = double.Parse(textBoxMinPSE.Text);
      maxPSE = double.Parse(textBoxMaxPSE.Text);
      minJND = double.Parse(textBoxMinJND.Text);
      maxJND = double.Parse(textBoxMaxJND.Text);
      for (i = 0; i <= Module1.NPoints; i++) {
        cg = new CalcGProb();
        cg.Init(Module1.gprob, Module1.resp, Module1.st, i, Module1.NPoints, Module1.NTrials, minPSE, maxPSE, minJND, maxJND);
        cg.Calc();
        cg.Dispose();
      }
      mx = Module1.gprob[0][0];
      for (i = 0; i <= Module1.NPoints; i++) {
        for (j = 0; j <= Module1.NPoints; j++) if (mx < Module1.gprob[i][j]) mx = Module1.gprob[i][j];
      }
      for (i = 0; i <= Module1.NPoints; i++) {
        Module1.probPSE[i] = 0.0;
        Module1.probJND[i] = 0.0;
      }
      for (i = 0; i <= Module1.NPoints; i++) {
        for (j = 0; j <= Module1.NPoints; j++) {
          Module1.gprob[i][j] = Math.Exp(Module1.gprob[i][j] - mx);
          Module1.probPSE[i] += Module1.gprob[i][j];
          Module1.probJND[j] += Module1.gprob[i][j];
        }
      }
    }

    private int argMax(double *v)
    {
      int i, m = 0;
      for (i = 1; i <= Module1.NPoints; i++) if (v[m] < v[i]) m = i;
      return m;
    }

    // Clears the picture and draws axes whose x runs over the grid index 0..NPoints, labelled lo and hi
    // at its ends, and whose y runs over 0..1.
    private Graphics newGraph(double lo, double hi)
    {
      Graphics g = Graphics.FromImage(pictureBox1.Image);

      g.FillRectangle(Brushes.White, 0, 0, pw, ph);
      x0 = 40;
      xu = (pw - 80) / Module1.NPoints;
      y0 = ph - 40;
      yu = ph - 80;
      g.DrawLine(Pens.Black, xpos(0), ypos(0), xpos(Module1.NPoints), ypos(0));
      g.DrawLine(Pens.Black, xpos(0), ypos(0), xpos(0), ypos(1));
      g.DrawString(lo.ToString(), Font, Brushes.Black, xpos(0), ypos(0) + 4);
      g.DrawString(hi.ToString(), Font, Brushes.Black, xpos(Module1.NPoints) - 20, ypos(0) + 4);
      return g;
    }

    // Draws the distribution v over the grid from lo to hi, marks its largest point as the
    // estimate and writes the estimate and the range to the report.
    private void drawDist(double *v, double lo, double hi, string name)
    {
      int i, m;
      double est;
      Point[] pt = new Point[Module1.NPoints + 1];
      Graphics g = newGraph(lo, hi);

      m = argMax(v);
      for (i = 0; i <= Module1.NPoints; i++) pt[i] = new Point(xpos(i), ypos(v[i] / v[m]));
      g.DrawLines(Pens.Blue, pt);
      est = lo + m * (hi - lo) / Module1.NPoints;
      g.DrawLine(Pens.Red, xpos(m), ypos(0), xpos(m), ypos(1));
      g.DrawString(name + " = " + est.ToString(), Font, Brushes.Red, xpos(m), ypos(1) - 16);
      g.Dispose();
      fout.WriteLine(name + " = " + est.ToString() + " (" + lo.ToString() + " - " + hi.ToString() + ")");
      pictureBox1.Refresh();
    }

    private void calcPSE()
    {
      double minPSE, maxPSE, minJND, maxJND;

      calcGrid(out minPSE, out maxPSE, out minJND, out maxJND);
      drawDist(Module1.probPSE, minPSE, maxPSE, "PSE");
    }

    private void calcJND()
    {
      double minPSE, maxPSE, minJND, maxJND;

      calcGrid(out minPSE, out maxPSE, out minJND, out maxJND);
      drawDist(Module1.probJND, minJND, maxJND, "JND");
    }

    // Draws the trials, the kernel estimate of P(yes) with width kWidth, and the cumulative normal at
    // the estimated PSE and JND, over the level range minSt..maxSt.
    private void calcPF()
    {
      int i, k;
      double minPSE, maxPSE, minJND, maxJND, pse, jnd, x, w, sw, swr, dm;
      Point[] pk = new Point[Module1.NPoints + 1];
      Point[] pf = new Point[Module1.NPoints + 1];
      Graphics g;

      calcGrid(out minPSE, out maxPSE, out minJND, out maxJND);
      pse = minPSE + argMax(Module1.probPSE) * (maxPSE - minPSE) / Module1.NPoints;
      jnd = minJND + argMax(Module1.probJND) * (maxJND - minJND) / Module1.NPoints;
      Module1.kWidth = double.Parse(textBoxKWidth.Text);
      g = newGraph(Module1.minSt, Module1.maxSt);
      for (k = 0; k < Module1.NTrials; k++) {
        x = (Module1.st[k] - Module1.minSt) / (Module1.maxSt - Module1.minSt) * Module1.NPoints;
        g.FillEllipse(Brushes.Black, xpos(x) - 3, ypos(Module1.resp[k]) - 3, 6, 6);
      }
      for (i = 0; i <= Module1.NPoints; i++) {
        x = Module1.minSt + i * (Module1.maxSt - Module1.minSt) / Module1.NPoints;
        sw = 0.0;
        swr = 0.0;
        // The weights are taken relative to the nearest trial's, so that they cannot all underflow.
        dm = double.MaxValue;
        for (k = 0; k < Module1.NTrials; k++) dm = Math.Min(dm, (x - Module1.st[k]) * (x - Module1.st[k]));
        for (k = 0; k < Module1.NTrials; k++) {
          w = Math.Exp((dm - (x - Module1.st[k]) * (x - Module1.st[k])) / (2.0 * Module1.kWidth * Module1.kWidth));
          sw += w;
          swr += w * Module1.resp[k];
        }
        pk[i] = new Point(xpos(i), ypos(swr / sw));
        pf[i] = new Point(xpos(i), ypos(Module1.Phi((x - pse) / jnd)));
      }
      g.DrawLines(Pens.Blue, pk);
      g.DrawLines(Pens.Red, pf);
      g.Dispose();
      fout.WriteLine("k-width = " + Module1.kWidth.ToString());
      pictureBox1.Refresh();
    }
  }
}
