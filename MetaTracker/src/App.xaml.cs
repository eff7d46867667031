using System.Windows;

namespace MetaTracker {
	
	public partial class App : Application {
	}
}
