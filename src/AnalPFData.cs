/*
 * Reads trials, each a label, a stimulus value and an integer response, from a text file, and
 * scores cumulative-style response curves against them over a grid of centre and spread values.
 * Form1 reads the input twice, counting data lines and then parsing them into the shared Module1
 * arrays, writes the data to a report, and opens DrawGraph. DrawGraph.Calc allocates the shared
 * grid and per-axis arrays, fills a white bitmap, sets default search ranges from the stimulus
 * span and starts calcPSE. CalcGProb computes one row of such a grid: the log-likelihood of every
 * trial for one PSE across every spread.
 */
using System;

namespace cmmn
{
  /// <summary>
  /// Holds its own copies of the responses and stimuli but only a borrowed pointer to the grid, so
  /// Init must run before Calc, and FreeArrays releases only the two copies.
  /// </summary>
  unsafe internal class CalcGProb : System.IDisposable  
  {
    /// <summary>
    /// Calc writes gprob[i][0] through gprob[i][NPoints], so row i must hold NPoints + 1 doubles.
    /// </summary>
    public double **gprob;
    public int *resp;
    public double *st;
    /// <summary>
    /// Row index, which also fixes the PSE at minPSE + i * (maxPSE - minPSE) / NPoints.
    /// </summary>
    public int i;
    public int NPoints;
    public int n;
    public double minPSE;
    public double maxPSE;
    public double minSGM;
    public double maxSGM;
    /// <summary>
    /// After Calc this holds the total for the last column, j = NPoints.
    /// </summary>
    public double sum;

    public CalcGProb() {
    }

    private void OnDispose() {
      FreeArrays();
    }

    private void OnFinalize() {
      FreeArrays();
    }

    public void FreeArrays() {
      if (resp != null) Module1.delete(resp);
      if (st != null) Module1.delete(st);
    }

    public void Init(double **vgprob, int *vresp, double *vst, int vi, int vNPoints, int vn, double vminPSE, double vmaxPSE, double vminSGM, double vmaxSGM) {
      int c, e;

      i = vi;
      NPoints = vNPoints;
      n = vn;

      gprob = vgprob;

      // A count above the limit, or a negative n that becomes large as uint, asks for (uint)-1
      // bytes instead of a wrapped-around product.
      resp = (int *)Module1.@new((uint)((uint)(n) <= 1073741823u ? ((n)*sizeof(int)) : -1));
      for (e = 0; e < n; e++) resp[e] = vresp[e];
      st = (double *)Module1.@new((uint)((uint)(n) <= 536870911u ? ((n)*sizeof(double)) : -1));
      for (c = 0; c < n; c++) st[c] = vst[c];

      minPSE = vminPSE;
      maxPSE = vmaxPSE;
      minSGM = vminSGM;
      maxSGM = vmaxSGM;
    }

    public void Calc() {
      int j, k;
      double pse, sgm, p;

      // Row i: the log-likelihood of the n trials for PSE i and each spread j of the grid.
      pse = minPSE + i * (maxPSE - minPSE) / NPoints;
      // Both ends are included. For example, minSGM 0.001, maxSGM 50 and NPoints 100 give column
      // 50 a spread of 0.001 + 50 * 49.999 / 100 = 25.0005.
      for (j = 0; j <= NPoints; j++) {
        sgm = minSGM + j * (maxSGM - minSGM) / NPoints;
        sum = 0.0;
        for (k = 0; k < n; k++) {
          // Only a response of exactly 1 scores p; any other value scores 1 - p, so responses are
          // treated as two-valued.
          p = Module1.Phi((st[k] - pse) / sgm);
          sum += myLog(resp[k] == 1 ? p : 1.0 - p);
        }
        gprob[i][j] = sum;
      }
    }

    public double myLog(double x) {
      double w;
      // Zero or negative input scores -750 instead of negative infinity, so one impossible trial
      // lowers the sum but leaves it finite and comparable.
      if (x <= 0.0) w = -750.0; else w = Math.Log(x);
      return w;
    }
    #region IDisposable メンバ
    /// <summary>
    /// Both paths end in FreeArrays.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        OnDispose();
      } else {
        OnFinalize();
      }
    }

    public void Dispose() {
      // このコードは変更しないでください。クリーンアップ コードを Dispose(bool disposing) に入力します。
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
namespace AnalPFData
{
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;
  using cmmn;

  unsafe public partial class DrawGraph : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox textBoxMinPSE;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox textBoxMaxPSE;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox textBoxMinJND;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox textBoxMaxJND;
    private System.Windows.Forms.Button buttonPSE;
    private System.Windows.Forms.Button buttonJND;
    private System.Windows.Forms.Button buttonPF;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox textBoxKWidth;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    /// <summary>
    /// 必要なデザイナ変数です。
    /// </summary>
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Report writer handed in by Form1; Form1 closes it, not this form.
    /// </summary>
    public StreamWriter fout;
    /// <summary>
    /// Pixel width and height of the graph bitmap, set in Calc.
    /// </summary>
    public int pw, ph;
    /// <summary>
    /// Plot origin in pixels and pixels per data unit, used by xpos and ypos.
    /// </summary>
    private int x0, y0, xu, yu;

    public DrawGraph()
    {
      //
      // Windows フォーム デザイナ サポートに必要です。
      //
      InitializeComponent();
    }

    private void disposeComponents() {
      if (components != null)
      {
        components.Dispose();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        try {
          disposeComponents();
        } finally {
          base.Dispose(true);
        }
      } else {
        base.Dispose(false);
      }
    }

    #region Windows フォーム デザイナで生成されたコード
    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.textBoxMinPSE = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.textBoxMaxPSE = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.textBoxMinJND = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.textBoxMaxJND = new System.Windows.Forms.TextBox();
      this.buttonPSE = new System.Windows.Forms.Button();
      this.buttonJND = new System.Windows.Forms.Button();
      this.buttonPF = new System.Windows.Forms.Button();
      this.buttonSave = new System.Windows.Forms.Button();
      this.buttonClose = new System.Windows.Forms.Button();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.label5 = new System.Windows.Forms.Label();
      this.textBoxKWidth = new System.Windows.Forms.TextBox();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(2, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(70, 12);
      this.label1.TabIndex = 0;
      this.label1.Text = "Min (PSE) = ";
      // 
      // textBoxMinPSE
      // 
      this.textBoxMinPSE.Location = new System.Drawing.Point(4, 15);
      this.textBoxMinPSE.Name = "textBoxMinPSE";
      this.textBoxMinPSE.Size = new System.Drawing.Size(68, 19);
      this.textBoxMinPSE.TabIndex = 1;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(2, 48);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(73, 12);
      this.label2.TabIndex = 2;
      this.label2.Text = "Max (PSE) = ";
      // 
      // textBoxMaxPSE
      // 
      this.textBoxMaxPSE.Location = new System.Drawing.Point(4, 63);
      this.textBoxMaxPSE.Name = "textBoxMaxPSE";
      this.textBoxMaxPSE.Size = new System.Drawing.Size(68, 19);
      this.textBoxMaxPSE.TabIndex = 3;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(2, 143);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(72, 12);
      this.label3.TabIndex = 4;
      this.label3.Text = "Min (JND) = ";
      // 
      // textBoxMinJND
      // 
      this.textBoxMinJND.Location = new System.Drawing.Point(1, 158);
      this.textBoxMinJND.Name = "textBoxMinJND";
      this.textBoxMinJND.Size = new System.Drawing.Size(68, 19);
      this.textBoxMinJND.TabIndex = 5;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(2, 191);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(75, 12);
      this.label4.TabIndex = 6;
      this.label4.Text = "Max (JND) = ";
      // 
      // textBoxMaxJND
      // 
      this.textBoxMaxJND.Location = new System.Drawing.Point(-1, 206);
      this.textBoxMaxJND.Name = "textBoxMaxJND";
      this.textBoxMaxJND.Size = new System.Drawing.Size(68, 19);
      this.textBoxMaxJND.TabIndex = 7;
      // 
      // buttonPSE
      // 
      this.buttonPSE.Location = new System.Drawing.Point(1, 88);
      this.buttonPSE.Name = "buttonPSE";
      this.buttonPSE.Size = new System.Drawing.Size(75, 23);
      this.buttonPSE.TabIndex = 8;
      this.buttonPSE.Text = "PSE";
      this.buttonPSE.UseVisualStyleBackColor = true;
      this.buttonPSE.Click += new System.EventHandler(this.buttonPSE_Click);
      // 
      // buttonJND
      // 
      this.buttonJND.Location = new System.Drawing.Point(1, 231);
      this.buttonJND.Name = "buttonJND";
      this.buttonJND.Size = new System.Drawing.Size(75, 23);
      this.buttonJND.TabIndex = 9;
      this.buttonJND.Text = "JND";
      this.buttonJND.UseVisualStyleBackColor = true;
      this.buttonJND.Click += new System.EventHandler(this.buttonJND_Click);
      // 
      // buttonPF
      // 
      this.buttonPF.Location = new System.Drawing.Point(1, 320);
      this.buttonPF.Name = "buttonPF";
      this.buttonPF.Size = new System.Drawing.Size(75, 23);
      this.buttonPF.TabIndex = 10;
      this.buttonPF.Text = "PF";
      this.buttonPF.UseVisualStyleBackColor = true;
      this.buttonPF.Click += new System.EventHandler(this.buttonPF_Click);
      // 
      // buttonSave
      // 
      this.buttonSave.Location = new System.Drawing.Point(0, 369);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(75, 23);
      this.buttonSave.TabIndex = 11;
      this.buttonSave.Text = "Save";
      this.buttonSave.UseVisualStyleBackColor = true;
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // 
      // buttonClose
      // 
      this.buttonClose.Location = new System.Drawing.Point(0, 418);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 12;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // pictureBox1
      // 
      this.pictureBox1.Location = new System.Drawing.Point(158, 65);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(219, 299);
      this.pictureBox1.TabIndex = 13;
      this.pictureBox1.TabStop = false;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(12, 280);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(58, 12);
      this.label5.TabIndex = 14;
      this.label5.Text = "k-width = ";
      // 
      // textBoxKWidth
      // 
      this.textBoxKWidth.Location = new System.Drawing.Point(4, 295);
      this.textBoxKWidth.Name = "textBoxKWidth";
      this.textBoxKWidth.Size = new System.Drawing.Size(71, 19);
      this.textBoxKWidth.TabIndex = 15;
      // 
      // DrawGraph
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(460, 465);
      this.Controls.Add(this.textBoxKWidth);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.buttonSave);
      this.Controls.Add(this.buttonPF);
      this.Controls.Add(this.buttonJND);
      this.Controls.Add(this.buttonPSE);
      this.Controls.Add(this.textBoxMaxJND);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.textBoxMinJND);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.textBoxMaxPSE);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.textBoxMinPSE);
      this.Controls.Add(this.label1);
      this.Name = "DrawGraph";
      this.Text = "DrawGraph";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
    private void buttonClose_Click(object sender, System.EventArgs e)
    {
      Close();
      // Exiting also closes the main form, whose FormClosing handler closes the report writer.
      Application.Exit();
    }

    private double myLog(double x)
    {
      double w;
      if (x <= 0.0) w = -750.0; else w = Math.Log(x);
      return w;
    }

    /// <summary>
    /// For example, x0 = 50 and xu = 10 map x = 3 to pixel 80.
    /// </summary>
    private int xpos(double x) {
      return (int)(x0 + x * xu);
    }

    /// <summary>
    /// Screen y grows downward, so values are subtracted: y0 = 400, yu = 20 and y = 0.5 give pixel
    /// 390.
    /// </summary>
    private int ypos(double y) {
      return (int)(y0 - y * yu);
    }

    public void Calc(StreamWriter vfout)
    {
      int i, j;
      Graphics g;
      Brush bshWht;

      fout = vfout;

      // Rows and columns run from 0 to NPoints inclusive, hence NPoints + 1 entries each.
      Module1.gprob = (double **)Module1.@new((uint)((uint)(Module1.NPoints + 1) <= 1073741823u ? (((Module1.NPoints + 1))*sizeof(double *)) : -1));
      for (j = 0; j <= Module1.NPoints; j++) {
        Module1.gprob[j] = (double *)Module1.@new((uint)((uint)(Module1.NPoints + 1) <= 536870911u ? (((Module1.NPoints + 1))*sizeof(double)) : -1));
      }
      Module1.probPSE = (double *)Module1.@new((uint)((uint)(Module1.NPoints + 1) <= 536870911u ? (((Module1.NPoints + 1))*sizeof(double)) : -1));
      Module1.probJND = (double *)Module1.@new((uint)((uint)(Module1.NPoints + 1) <= 536870911u ? (((Module1.NPoints + 1))*sizeof(double)) : -1));

      // Maximizing first means the ClientSize read below is the maximized size.
      this.WindowState = FormWindowState.Maximized;
      this.Update();

      // The picture box fills everything right of the button column and the full client height.
      pictureBox1.Left = buttonPSE.Left + buttonPSE.Width;
      pictureBox1.Top = 0;
      pictureBox1.Width = this.ClientSize.Width - buttonPSE.Left - buttonPSE.Width;
      pw = pictureBox1.Width;
      pictureBox1.Height = this.ClientSize.Height;
      ph = pictureBox1.Height;

      pictureBox1.Image = new Bitmap(pw, ph);
      g = Graphics.FromImage(pictureBox1.Image);

      bshWht = new SolidBrush(Color.White);
      g.FillRectangle(bshWht, 0, 0, pw, ph);
      bshWht.Dispose();
      g.Dispose();

      // Reads st[0], so at least one trial is required.
      Module1.maxSt = Module1.st[0];
      Module1.minSt = Module1.maxSt;
      for (i = 1; i < Module1.NTrials; i++) {
        if (Module1.minSt > Module1.st[i]) Module1.minSt = Module1.st[i];
        if (Module1.maxSt < Module1.st[i]) Module1.maxSt = Module1.st[i];
      }
      textBoxMinPSE.Text = Module1.minSt.ToString();
      textBoxMaxPSE.Text = Module1.maxSt.ToString();
      textBoxMinJND.Text = 0.001.ToString();
      // For stimuli spanning 0 to 100, the defaults are PSE 0 to 100, JND 0.001 to 50, and k-width
      // 100 / 50 = 2.
      textBoxMaxJND.Text = ((Module1.maxSt - Module1.minSt) / 2.0).ToString();

      Module1.kWidth = (Module1.maxSt - Module1.minSt) / 50.0;
      textBoxKWidth.Text = Module1.kWidth.ToString();

      calcPSE();
    }

    private void buttonPSE_Click(object sender, System.EventArgs e)
    {
      calcPSE();
    }

    private void buttonJND_Click(object sender, System.EventArgs e)
    {
      calcJND();
    }

    private void buttonSave_Click(object sender, System.EventArgs e) {
      saveFileDialog1.Filter="Bitmap (*.bmp)|*.bmp";
      saveFileDialog1.Title="画像保存用ファイルの名前";
      // Cancelling leaves the image unsaved and shows no message.
      if (saveFileDialog1.ShowDialog()==DialogResult.Cancel) return;
      pictureBox1.Image.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
      MessageBox.Show(saveFileDialog1.FileName + " was saved.");
    }

    private void buttonPF_Click(object sender, System.EventArgs e)
    {
      calcPF();
    }

  }
}
namespace AnalPFData
{
  using System.IO;
  using System.Windows.Forms;

  public class Form1 : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button buttonGO;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    /// <summary>
    /// 必要なデザイナ変数です。
    /// </summary>
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Input reader; it is already closed after each pass, and Form1_FormClosing closes it again.
    /// </summary>
    private StreamReader fin;
    /// <summary>
    /// Report writer, shared with DrawGraph and closed only when this form closes.
    /// </summary>
    private StreamWriter fout;
    private DrawGraph graph;

    public Form1()
    {
      //
      // Windows フォーム デザイナ サポートに必要です。
      //
      InitializeComponent();
    }

    private void disposeComponents() {
      if (components != null)
      {
        components.Dispose();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        try {
          disposeComponents();
        } finally {
          base.Dispose(true);
        }
      } else {
        base.Dispose(false);
      }
    }

    #region Windows フォーム デザイナで生成されたコード
    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonGO = new System.Windows.Forms.Button();
      this.buttonClose = new System.Windows.Forms.Button();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      this.SuspendLayout();
      // 
      // buttonGO
      // 
      this.buttonGO.Location = new System.Drawing.Point(52, 102);
      this.buttonGO.Name = "buttonGO";
      this.buttonGO.Size = new System.Drawing.Size(75, 23);
      this.buttonGO.TabIndex = 0;
      this.buttonGO.Text = "GO";
      this.buttonGO.UseVisualStyleBackColor = true;
      this.buttonGO.Click += new System.EventHandler(this.buttonGO_Click);
      // 
      // buttonClose
      // 
      this.buttonClose.Location = new System.Drawing.Point(169, 102);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 1;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // openFileDialog1
      // 
      this.openFileDialog1.FileName = "openFileDialog1";
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 263);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.buttonGO);
      this.Name = "Form1";
      this.Text = "Taro Yamada, 2010.4";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
      this.ResumeLayout(false);

    }
    #endregion
    /// <summary>
    /// Returns the pos-th non-empty token (from 0), or an empty string when there are fewer. For
    /// "a1,  2.5\t1", separators give "a1", "", "", "2.5", "1", so pos 1 skips the empty pieces and
    /// returns "2.5".
    /// </summary>
    private string SeekStr(string str, int pos)
    {
      char[] ch;
      string[] tokens;
      string ans;

      ans = "";
      ch = new char[5];
      ch[0] = ' ';
      ch[1] = '\t';
      ch[2] = ',';
      ch[3] = '\u3000';
      ch[4] = '/';
      tokens = str.Split(ch);
      int num = tokens.Length;
      int j = -1;
      int i = 0;
      do {
      if (tokens[i].Length > 0) j++;
      i++;
      } while (!(j == pos || i >= num));
      if (j == pos) ans = tokens[i - 1];
      return ans;
    }

    private void buttonClose_Click(object sender, System.EventArgs e)
    {
      Close();
    }

    unsafe private void buttonGO_Click(object sender, System.EventArgs e)
    {
      bool flg;
      int i;
      string str, str2;
      string[] labels;
      string s;
      int j;
      string s2;

      // GO is re-enabled only when a dialog is cancelled; after a full run it stays disabled.
      buttonGO.Enabled=false;

      openFileDialog1.Filter="Text File (*.txt)|*.txt";
      if (openFileDialog1.ShowDialog()==DialogResult.Cancel) { buttonGO.Enabled=true; return; }
      saveFileDialog1.Filter="Text File (*.txt)|*.txt";
      if (saveFileDialog1.ShowDialog()==DialogResult.Cancel) { buttonGO.Enabled=true; return; }

      fin = new StreamReader(openFileDialog1.FileName, System.Text.Encoding.GetEncoding("shift-jis"));
      fout= new StreamWriter(saveFileDialog1.FileName, false, System.Text.Encoding.GetEncoding("shift-jis"));

      // The input must contain a line starting with '/' before the data and another after it;
      // everything up to the first such line is skipped.
      flg = true;
      do {
        s = fin.ReadLine();
        if (s.Length > 0 && s[0] == '/') flg = false;
      } while (flg);

      Module1.NTrials = 0;
      // This first pass only counts data lines so the arrays can be sized before the second pass
      // parses them; empty lines are passed over in both passes.
      flg = true;
      do {
        s2 = fin.ReadLine();
        if (s2.Length == 0) continue;
        if (s2[0] == '/') flg = false;
        else Module1.NTrials++;
      } while (flg);
      fin.Close();

      // Both arrays are sized from the count just taken and filled in the second pass.
      Module1.st = (double *)Module1.@new((uint)((uint)(Module1.NTrials) <= 536870911u ? ((Module1.NTrials)*sizeof(double)) : -1));
      Module1.resp = (int *)Module1.@new((uint)((uint)(Module1.NTrials) <= 1073741823u ? ((Module1.NTrials)*sizeof(int)) : -1));
      labels = new string[Module1.NTrials];

      // Reopened from the start, so the header must be skipped again before parsing.
      fin = new StreamReader(openFileDialog1.FileName,System.Text.Encoding.GetEncoding("shift-jis"));

      flg = true;
      do {
        str = fin.ReadLine();
        if (str.Length > 0 && str[0] == '/') flg = false;
      } while (flg);
      for (i = 0; i < Module1.NTrials; i++) {
        do { str2 = fin.ReadLine(); } while (str2.Length == 0);
        // Tokens 0, 1 and 2 are the label, the stimulus and the response; double.Parse and
        // int.Parse use the current culture and throw on a malformed line.
        labels[i] = SeekStr(str2, 0);Module1.st[i] = double.Parse(SeekStr(str2, 1));Module1.resp[i] = int.Parse(SeekStr(str2, 2));
      }
      fin.Close();

      fout.WriteLine("Data file = " + openFileDialog1.FileName);
      fout.WriteLine();
      fout.WriteLine("Data...");
      for (i = 0; i < Module1.NTrials; i++) {
        j = Module1.resp[i];s2 = Module1.st[i].ToString();
        // Each field is right-aligned in a column seven characters wide; longer values are not
        // cut.
        fout.WriteLine(labels[i].PadLeft(7) + s2.PadLeft(7) + j.ToString().PadLeft(7));
      }

      graph = new AnalPFData.DrawGraph();
      graph.Show();
      // Passes the report writer on, so DrawGraph can write to it while this form still owns it.
      graph.Calc(fout);
    }

    /// <summary>
    /// The saved message appears whenever a report writer was opened.
    /// </summary>
    private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
      if (fin!=null) fin.Close();
      if (fout!=null) {
        fout.Close();
        MessageBox.Show(saveFileDialog1.FileName + " was saved.");
      }
    }
  }
}
