/*
 * Checks the freshly opened main window: it is visible, has the four top menus in order, and has
 * four volume slots in both the data array and the basis list.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Image3D.Tests
{
	public class StartTests : UiTest
	{
		[Fact]
		public void MainWindowOpensWithMenusAndFourVolumeSlots()
		{
			Assert.True(main.Visible);
			Assert.Equal(new[] { "File", "Volume", "View", "Help" },
				main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Equal(4, main.volumeData.Length);
			Assert.Equal(4, BasisList.Items.Count);
		}
	}
}
