/*
 * Shows a small fixed-size dialog holding a progress bar and a count label, driven through three
 * public fields. A caller sets MinValue and MaxValue, then calls InitialValueSet. It then updates
 * PresentValue and calls PresentLocationSet and ShowCounter to move the bar and show the count.
 */
using System.Windows.Forms;

namespace Elbelor.Libs
{
	/// <summary>
	/// 進捗状況を表示するフォームです。
	/// </summary>
	public class frmProgressBar : Form
	{
		private ProgressBar progressBar1 = new ProgressBar();
		private Label label1 = new Label();

		//最小値
		public int MinValue = 0;
		//最大値
		public int MaxValue = 0;
		//現在値
		public int PresentValue = 0;

		public frmProgressBar()
		{
			Text = "Progress";
			ClientSize = new System.Drawing.Size(320, 70);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			progressBar1.SetBounds(10, 10, 300, 23);
			label1.SetBounds(10, 40, 300, 20);
			Controls.Add(progressBar1);
			Controls.Add(label1);
		}

		/// <summary>
		/// プログレスバーの範囲を設定し、最小値に戻します
		/// </summary>
		public void InitialValueSet()
		{
			progressBar1.Minimum = MinValue;
			progressBar1.Maximum = MaxValue;
			// ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// PresentValue must stay inside the range set here.
			progressBar1.Value = MinValue;
		}

		/// <summary>
		/// プログレスバーを現在値に移動します
		/// </summary>
		public void PresentLocationSet()
		{
			progressBar1.Value = PresentValue;
		}

		/// <summary>
		/// 件数(現在値 / 最大値)を表示します
		/// </summary>
		public void ShowCounter()
		{
			label1.Text = PresentValue + " / " + MaxValue;
			// Refresh repaints at once, so the count updates even while the caller's loop keeps
			// the UI thread busy.
			label1.Refresh();
		}
	}
}
