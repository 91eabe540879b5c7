// Заглушка: пустой значок трея вместо значка программы, которого нет.
using System.Drawing;

namespace Lantevan.Lss.UI.Properties
{
	public static class Resources
	{
		public static Icon LocalSignService => Icon.FromHandle(new Bitmap(16, 16).GetHicon());
	}
}
