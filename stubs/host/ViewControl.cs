// Stand-in for the host's base of plug-in views.
using System.Windows.Controls;

namespace Finkit.ManicTime.Client.Main.Views
{
	public class ViewControl : UserControl
	{
	}
}
