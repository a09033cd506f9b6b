using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Snake.Tests
{
	/// <summary>
	/// The window on port 11000, as the program opens it; needs a display (xvfb-run).
	/// </summary>
	public class MainFormTests
	{
		private class Window : MainForm
		{
			public void Press(Keys key)
			{
				Message message = new Message();
				ProcessCmdKey(ref message, key);
			}

			/// <summary>
			/// Pumps the window until the colour of the board cell (x, y) is or is not black.
			/// </summary>
			public bool WaitForCell(int x, int y, bool black)
			{
				Stopwatch watch = Stopwatch.StartNew();
				while (watch.ElapsedMilliseconds < 10000)
				{
					Application.DoEvents();
					using (Bitmap bitmap = new Bitmap(ClientSize.Width, ClientSize.Height))
					{
						DrawToBitmap(bitmap, new Rectangle(Point.Empty, ClientSize));
						if ((bitmap.GetPixel(10 + 10 * x + 8, 40 + 10 * y + 1).ToArgb() == Color.Black.ToArgb()) == black)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		[Fact]
		public void HostJoinsAndTheSnakeRunsAfterEnter()
		{
			using (Window window = new Window())
			{
				window.Show();
				window.Controls.OfType<TextBox>().First().Text = "Anna";
				window.Controls.OfType<Button>().First(b => b.Text == "Host").PerformClick();
				Assert.True(window.WaitForCell(5, 5, true));
				window.Press(Keys.Enter);
				Assert.True(window.WaitForCell(5, 5, false));
			}
		}
	}
}
