using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AnalPFData;
using cmmn;
using Xunit;

public unsafe class AnalPFDataTests
{
  static object Field(object o, string name)
  {
    return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
  }

  [Fact]
  public void SeekStrSkipsRunsOfSeparators()
  {
    Form1 f = new Form1();
    MethodInfo seek = typeof(Form1).GetMethod("SeekStr", BindingFlags.NonPublic | BindingFlags.Instance);
    string line = "t1 ,\t 35,,1";

    Assert.Equal("35", seek.Invoke(f, new object[] { line, 1 }));
    Assert.Equal("1", seek.Invoke(f, new object[] { line, 2 }));
    Assert.Equal("", seek.Invoke(f, new object[] { line, 3 }));
    // Full-width spaces (shift-jis 0x8140, read as U+3000) separate too.
    Assert.Equal("35", seek.Invoke(f, new object[] { "t1\u300035\u30001", 1 }));
    f.Dispose();
  }

  [Fact]
  public void GoWritesTheDataAndCancelLeavesGoEnabled()
  {
    // A timer answers each dialog that GO opens as a user would, first with Cancel, then with the
    // names set below. The folder is new, as Mono's file dialog can hang in one that holds images.
    string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    string data = Path.Combine(dir, "data.txt"), report = Path.Combine(dir, "report.txt");
    File.WriteAllText(data, "Subject A\n/ label level response\nt1 10 0\n\nt2 20 1\n/ end\n");
    Form1 f = new Form1();
    Button go = (Button)Field(f, "buttonGO");
    bool ok = false;
    Timer t = new Timer();
    t.Interval = 100;
    t.Tick += (s, e) => { foreach (Form d in Application.OpenForms) if (d.Modal) { ((Button)(ok ? d.AcceptButton : d.CancelButton)).PerformClick(); break; } };
    f.Show();
    ((FileDialog)Field(f, "openFileDialog1")).FileName = data;
    ((FileDialog)Field(f, "saveFileDialog1")).FileName = report;
    t.Start();
    go.PerformClick();
    Assert.True(go.Enabled);

    // The empty line among the data lines is passed over.
    ok = true;
    go.PerformClick();
    f.Close();
    t.Stop();
    string[] lines = File.ReadAllLines(report);
    Directory.Delete(dir, true);

    Assert.Equal(2, Module1.NTrials);
    Assert.Equal("     t2     20      1", lines[4]);
    Assert.StartsWith("PSE = ", lines[5]);
  }

  [Fact]
  public void DrawGraphEstimatesPseAndJnd()
  {
    // Levels 10..60, four trials each, with 0, 1, 1, 3, 4, 4 yes answers. Maximising the
    // likelihood numerically gives PSE 32.17 and JND 10.29; the likelihood summed over the PSE
    // rows of the default grid peaks at the JND column 0.001 + 45 * 0.24999 = 11.25. The PSE grid
    // point 32 lies within one step (0.5) of 32.17.
    int[] yes = { 0, 1, 1, 3, 4, 4 };
    int i;
    Module1.NTrials = 24;
    Module1.st = (double *)Module1.@new(24 * sizeof(double));
    Module1.resp = (int *)Module1.@new(24 * sizeof(int));
    for (i = 0; i < 24; i++) {
      Module1.st[i] = 10 * (i / 4 + 1);
      Module1.resp[i] = i % 4 < yes[i / 4] ? 1 : 0;
    }
    MemoryStream ms = new MemoryStream();
    StreamWriter w = new StreamWriter(ms);
    DrawGraph dg = new DrawGraph();
    dg.Show();
    dg.Calc(w);

    Assert.Equal("10", ((TextBox)Field(dg, "textBoxMinPSE")).Text);
    Assert.Equal("60", ((TextBox)Field(dg, "textBoxMaxPSE")).Text);
    Assert.Equal("0.001", ((TextBox)Field(dg, "textBoxMinJND")).Text);
    Assert.Equal("25", ((TextBox)Field(dg, "textBoxMaxJND")).Text);
    Assert.Equal("1", ((TextBox)Field(dg, "textBoxKWidth")).Text);
    ((Button)Field(dg, "buttonJND")).PerformClick();
    ((Button)Field(dg, "buttonPF")).PerformClick();
    w.Flush();
    string[] report = System.Text.Encoding.UTF8.GetString(ms.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

    Assert.Contains("PSE = 32 (10 - 60)", report);
    Assert.Contains("JND = 11.25055 (0.001 - 25)", report);
    Assert.Contains("k-width = 1", report);
    Bitmap bmp = (Bitmap)((PictureBox)Field(dg, "pictureBox1")).Image;
    int dark = 0;
    for (i = 0; i < bmp.Width * bmp.Height; i++) if (bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() != Color.White.ToArgb()) dark++;
    Assert.True(dark > 0);
    dg.Close();
  }

  [Fact]
  public void CalcGProbRowSumsLogLikelihoods()
  {
    // PSE 0 with spreads 1 and 2: a yes at level 0 (log 0.5), a no at level 1 (log(1 - Phi(1/s)))
    // and a yes at level -100, where Phi is 0 and myLog gives -750.
    double *row = stackalloc double[2];
    double *lev = stackalloc double[3];
    int *resp = stackalloc int[3];
    lev[0] = 0.0; lev[1] = 1.0; lev[2] = -100.0;
    resp[0] = 1; resp[1] = 0; resp[2] = 1;
    CalcGProb c = new CalcGProb();
    c.Init(&row, resp, lev, 0, 1, 3, 0.0, 2.0, 1.0, 2.0);
    c.Calc();
    c.Dispose();

    Assert.Equal(-752.5341688, row[0], 1e-6);
    Assert.Equal(-751.8690589, row[1], 1e-6);
  }
}
