/*
 * Entry point: runs one MainForm on the UI thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Snake
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
