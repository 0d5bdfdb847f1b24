/*
 * Drives the View and Help menus through the real window. The two save tests build two splines on
 * a sample volume in slot 0, point its directory at the test's temporary folder, then read back
 * what was written. The text files are expected to be named after each spline, with curve1 for the
 * unnamed one. The help test puts a fake xdg-open script first on PATH and checks which file the
 * program hands to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class ViewMenuTests : UiTest
	{
		/// <summary>
		/// Spline 0 runs from (1, 1) to (2, 2) and is named Jaw. Spline 1 is unnamed and dashed, so
		/// the saved files can be checked for both names and dash styles.
		/// </summary>
		void TwoSplines()
		{
			Show(Sample(40, 30, 2), 0);
			main.volumeData[0].directory = dir;
			View.spline[0].addControlPoint(new Point2D(1, 1));
			View.spline[0].addControlPoint(new Point2D(2, 2));
			View.spline[1].addControlPoint(new Point2D(3, 1));
			View.spline[1].addControlPoint(new Point2D(3, 2));
			View.splineName[0] = "Jaw";
			View.isDashedSpline[1] = true;
		}

		[Fact]
		public void SaveSplinesAsTxtWritesOneFileOfHundredPointsPerSpline()
		{
			TwoSplines();
			// The answer is queued before the click because the menu item does not return until
			// its modal window is closed.
			Ui.Answer(Ui.Close(DialogResult.OK));
			Menu("View", "Save splines as txt-file");
			Assert.Equal(new[] { "Jaw.txt", "curve1.txt" },
				Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			string[] lines = File.ReadAllLines(Path.Combine(dir, "Jaw.txt"));
			Assert.Equal(100, lines.Length);
			// The first and last of the 100 samples equal the two control points, so both ends of
			// the spline are written.
			Assert.Equal("1.000 1.000", lines[0]);
			Assert.Equal("2.000 2.000", lines[99]);
		}

		[Fact]
		public void SaveSplinesAsSvgWritesOnePolylinePerSpline()
		{
			TwoSplines();
			string file = Path.Combine(dir, "splines.svg");
			Ui.Answer(f =>
			{
				// The file name box is the ComboBox whose exact type is ComboBox and whose text is
				// empty; the type check leaves out other boxes in the dialog derived from
				// ComboBox.
				f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = file;
				f.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
			});
			Menu("View", "Save splines as svg-file");
			var doc = new XmlDocument();
			doc.Load(file);
			XmlNodeList lines = doc.GetElementsByTagName("polyline");
			Assert.Equal(2, lines.Count);
			Assert.Equal(100, ((XmlElement) lines[0]).GetAttribute("points").Split(',').Length);
			Assert.StartsWith("37.800 37.800,", ((XmlElement) lines[0]).GetAttribute("points"));
			// Only the dashed spline 1 carries stroke-dasharray. GetAttribute returns an empty
			// string when the attribute is absent.
			Assert.Equal("", ((XmlElement) lines[0]).GetAttribute("stroke-dasharray"));
			Assert.NotEqual("", ((XmlElement) lines[1]).GetAttribute("stroke-dasharray"));
		}

		[Fact]
		public void HintsHandsHelpHtmlShippedBesideTheProgramToTheBrowser()
		{
			string opened = Path.Combine(dir, "opened.txt");
			string browser = Path.Combine(dir, "xdg-open");
			// The script writes its arguments to opened.txt. Putting dir first on PATH makes it be
			// found before any system xdg-open.
			File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > '" + opened + "'\n");
			Process.Start("chmod", "+x " + browser).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
			var texts = new List<string>();
			Ui.Answer(Ui.Message(texts));
			try
			{
				Menu("Help", "Hints");
				// The script runs in another process, so this waits up to 100 × 50 ms = 5 s for
				// its output.
				for (int i = 0; i < 100 && !File.Exists(opened); i++)
					Thread.Sleep(50);
				Ui.Pump();
				Assert.Empty(texts);
				Assert.EndsWith("help.html", File.ReadAllText(opened).Trim());
				// The relative path reads help.html from the current directory.
				Assert.Contains("Ctrl+Left", File.ReadAllText("help.html"));
			}
			finally
			{
				// PATH is restored even if an assertion fails, since all tests share the process
				// environment.
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}
	}
}
